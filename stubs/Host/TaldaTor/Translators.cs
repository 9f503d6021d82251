// Stand-in for the host's TaldaTor.Shared.Translators library: the entity translator service and the two-way mapper base class.
using System;
using System.Collections;
using System.Collections.Generic;

namespace TaldaTor.Shared.Translators {
	/// <summary>Converts objects between a business type and a service type, in either direction.</summary>
	public interface IEntityTranslator {
		bool CanTranslate(Type targetType, Type sourceType);
		object Translate(IEntityTranslatorService service, Type targetType, object source);
	}

	public interface IEntityTranslatorService {
		void RegisterEntityTranslator(IEntityTranslator translator);
		T Translate<T>(object source);
	}

	/// <summary>Picks the first registered translator that can translate between the two types and calls it.
	/// A source already of the target type is returned as is; arrays are translated element by element.</summary>
	public class EntityTranslatorService : IEntityTranslatorService {
		private readonly List<IEntityTranslator> _translators = new List<IEntityTranslator>();

		public void RegisterEntityTranslator(IEntityTranslator translator) {
			if (translator == null) throw new ArgumentNullException(nameof(translator));
			_translators.Add(translator);
		}

		private IEntityTranslator Find(Type targetType, Type sourceType) => _translators.Find(t => t.CanTranslate(targetType, sourceType));

		public T Translate<T>(object source) => (T) Translate(typeof(T), source);

		private object Translate(Type targetType, object source) {
			if (source == null)
				return targetType.IsValueType && Nullable.GetUnderlyingType(targetType) == null ? Activator.CreateInstance(targetType) : null;
			if (targetType.IsInstanceOfType(source))
				return source;
			var sourceType = source.GetType();
			var translator = Find(targetType, sourceType);
			if (translator != null)
				return translator.Translate(this, targetType, source);
			if (targetType.IsArray && source is IEnumerable items && !(source is string)) {
				var elementType = targetType.GetElementType();
				var list = new List<object>();
				foreach (var item in items)
					list.Add(Translate(elementType, item));
				var array = Array.CreateInstance(elementType, list.Count);
				for (int i = 0; i < list.Count; i++)
					array.SetValue(list[i], i);
				return array;
			}
			throw new EntityTranslatorException($"No translator from {sourceType} to {targetType}.");
		}
	}

	public class EntityTranslatorException : Exception {
		public EntityTranslatorException() : base("The value cannot be translated.") { }
		public EntityTranslatorException(string message) : base(message) { }
	}

	/// <summary>Two-way translator between a business entity and a service entity: BusinessToOther one way,
	/// OtherToBusiness the other.</summary>
	public abstract class EntityMapperTranslator<TBusinessEntity, TServiceEntity> : IEntityTranslator {
		public virtual bool CanTranslate(Type targetType, Type sourceType) =>
			(typeof(TBusinessEntity).IsAssignableFrom(targetType) && typeof(TServiceEntity).IsAssignableFrom(sourceType))
			|| (targetType.IsAssignableFrom(typeof(TServiceEntity)) && typeof(TBusinessEntity).IsAssignableFrom(sourceType));

		public object Translate(IEntityTranslatorService service, Type targetType, object source) {
			if (source is TServiceEntity other && (typeof(TBusinessEntity).IsAssignableFrom(targetType) || targetType.IsAssignableFrom(typeof(TBusinessEntity))))
				return OtherToBusiness(service, other);
			return BusinessToOther(service, (TBusinessEntity) source);
		}

		protected abstract TServiceEntity BusinessToOther(IEntityTranslatorService service, TBusinessEntity value);
		protected abstract TBusinessEntity OtherToBusiness(IEntityTranslatorService service, TServiceEntity value);
	}
}
