/*
 * Translates an object to a target type by asking the registered translators in registration
 * order. The first one that accepts the target type and the source's runtime type does the work,
 * and it receives this service as well.
 */
using System;
using System.Collections.Generic;
using Tallatix.ApplicationFrame.CompositeUI;

namespace Tallatix.ApplicationFrame.Infrastructure.Services
{
	[Service(typeof(IEntityTranslatorService))]
	public class EntityTranslatorService : IEntityTranslatorService
	{
		private readonly List<IEntityTranslator> _translators = new List<IEntityTranslator>();

		public void RegisterEntityTranslator(IEntityTranslator translator)
		{
			_translators.Add(translator);
		}

		public object Translate(Type targetType, object source)
		{
			foreach (IEntityTranslator translator in _translators)
			{
				if (translator.CanTranslate(targetType, source.GetType()))
					return translator.Translate(this, targetType, source);
			}
			// Reached when no translator matches, which includes an empty registry.
			throw new EntityTranslatorException("No translator from " + source.GetType().FullName + " to " + targetType.FullName);
		}

		public TTarget Translate<TTarget>(object source)
		{
			return (TTarget)Translate(typeof(TTarget), source);
		}
	}
}
