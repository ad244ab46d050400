using System;

namespace Tallatix.ApplicationFrame.Infrastructure.Services
{
	/// <summary>
	/// Translates objects of one type into another.
	/// </summary>
	public interface IEntityTranslator
	{
		bool CanTranslate(Type targetType, Type sourceType);

		object Translate(IEntityTranslatorService service, Type targetType, object source);
	}
}
