/*
 * Base class for entity translators. The generic overloads turn their type arguments into Type
 * objects and pass them to abstract Type-based members.
 */
using Tallatix.ApplicationFrame.Infrastructure.Services;
using System;

namespace Tallatix.ApplicationFrame.Infrastructure.EntityTranslators
{
    public abstract class BaseTranslator : IEntityTranslator
    {
        /// <summary>
        /// The type arguments are given target first, then source, the same order as the Type
        /// overload.
        /// </summary>
        public bool CanTranslate<TTarget, TSource>()
        {
            return CanTranslate(typeof(TTarget), typeof(TSource));
        }

        public abstract bool CanTranslate(Type targetType, Type sourceType);

        public TTarget Translate<TTarget>(IEntityTranslatorService service, object source)
        {
            // The cast throws if the result is not a TTarget.
            return (TTarget)Translate(service, typeof(TTarget), source);
        }

        public abstract object Translate(IEntityTranslatorService service, Type targetType, object source);
    }
}
