using System;
using System.Threading;

namespace FTM.Research.Services.HintStorage
{
    /// <summary>
    /// A class is a singleton factory.<br/>
    /// Singleton factories cache disposables, caches are released when reference count zero is reached.
    /// </summary>
    /// <typeparam name="T">A type of object is wrapped that makes a factory of singletons.</typeparam>
    public class FactoryOfDisposableSinglenton<T> where T : class, IDisposable, new()
    {
        #region Private

        private int _instanceCount;

        private T _itemInstance;

        private readonly object _lock = new object();

        private FactoryOfDisposableSinglenton()
        {
            _instanceCount = 0;
        }

        #endregion

        #region Methods

        /// <summary>
        /// A method returns a singleton instanse.
        /// </summary>
        /// <returns>A singleton instance.</returns>
        public T Get()
        {
            lock (_lock)
            {
                if (_itemInstance == null && _instanceCount == 0)
                {
                    _itemInstance = new T();
                }

                _instanceCount++;
            }

            return _itemInstance;
        }

        /// <summary>
        /// A method releases a singleton instance.
        /// </summary>
        public void Release()
        {
            lock (_lock)
            {
                _instanceCount--;

                if (_instanceCount == 0 && _itemInstance != null)
                {
                    _itemInstance.Dispose();
                    _itemInstance = null;
                }
            }
        }

        /// <summary>
        /// A static method returns an instance of the singleton factory.
        /// </summary>
        /// <returns>An instance of the singleton factory.</returns>
        public static FactoryOfDisposableSinglenton<T> GetInstance()
        {
            return Instance.Value;
        }

        #endregion

        #region Static variables

        private static readonly Lazy<FactoryOfDisposableSinglenton<T>> Instance =
            new Lazy<FactoryOfDisposableSinglenton<T>>(() => new FactoryOfDisposableSinglenton<T>(), LazyThreadSafetyMode.ExecutionAndPublication);

        #endregion

    }
}
