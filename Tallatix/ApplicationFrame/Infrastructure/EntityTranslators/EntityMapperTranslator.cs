using Tallatix.ApplicationFrame.Infrastructure.Services;
using System;

namespace Tallatix.ApplicationFrame.Infrastructure.EntityTranslators
{
    /// <summary>
    /// Two-way mapper for one business type and one service type. The target type chooses the
    /// direction.
    /// </summary>
    public abstract class EntityMapperTranslator<TBusinessEntity, TServiceEntity> : BaseTranslator        
    {
        public override bool CanTranslate(Type targetType, Type sourceType)
        {
            // Only the two exact types are accepted. Subclasses or interfaces of either do not
            // match.
            return (targetType == typeof(TBusinessEntity) && sourceType == typeof(TServiceEntity)) || 
                   (targetType == typeof(TServiceEntity) && sourceType == typeof(TBusinessEntity));
        }

        public override object Translate(IEntityTranslatorService service, Type targetType, object source)
        {
            // When both type parameters are the same type, the service-to-business direction
            // always wins.
            if (targetType == typeof(TBusinessEntity))
                return ServiceToBusiness(service, (TServiceEntity)source);
            else if (targetType == typeof(TServiceEntity))
                return BusinessToService(service, (TBusinessEntity)source);

            // Reached when the target type is neither of the two mapped types.
            throw new EntityTranslatorException();
        }

        /// <summary>
        /// When implemented in derived class, translates a business class instance into a service class instance.
        /// </summary>
        /// <param name="service">Collection of available translators</param>
        /// <param name="value">The business class instance</param>
        /// <returns>The service class instance</returns>
        protected abstract TServiceEntity BusinessToService(IEntityTranslatorService service, TBusinessEntity value);

        /// <summary>
        /// When implemented in derived class, translates a service class instance into a business class instance.
        /// </summary>
        /// <param name="service">Collection of available translators</param>
        /// <param name="value">The service class instance</param>
        /// <returns>The business class instance</returns>
        protected abstract TBusinessEntity ServiceToBusiness(IEntityTranslatorService service, TServiceEntity value);
    }
}
