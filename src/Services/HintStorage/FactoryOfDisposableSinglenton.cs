/*
 * Hands out one shared, reference-counted instance of T per closed generic type. Get creates it on
 * first use and counts callers, and Release uncounts them and disposes the instance once the count
 * reaches zero, all under one lock. For example, two Get calls leave the count at 2; one Release
 * keeps the instance, the second disposes it, and the next Get builds a fresh one.
 */
using System;
using System.Threading;

namespace FTM.Research.Services.HintStorage
{
    public class FactoryOfDisposableSinglenton<T> where T : class, IDisposable, new()
    {
        private int _instanceCount;
        private T _itemInstance;
        private readonly object _lock = new object();

        private static readonly Lazy<FactoryOfDisposableSinglenton<T>> Instance =
            new Lazy<FactoryOfDisposableSinglenton<T>>(() => { return new FactoryOfDisposableSinglenton<T>(); }, LazyThreadSafetyMode.ExecutionAndPublication);

        private FactoryOfDisposableSinglenton()
        {
            _instanceCount = 0;
        }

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

        public static FactoryOfDisposableSinglenton<T> GetInstance()
        {
            return Instance.Value;
        }
    }
}
