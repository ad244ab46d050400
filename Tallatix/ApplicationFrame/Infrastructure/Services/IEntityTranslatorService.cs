using System;

namespace Tallatix.ApplicationFrame.Infrastructure.Services
{
	/// <summary>
	/// The registry of entity translators; translates with the first one that can.
	/// </summary>
	public interface IEntityTranslatorService
	{
		void RegisterEntityTranslator(IEntityTranslator translator);

		object Translate(Type targetType, object source);

		TTarget Translate<TTarget>(object source);
	}
}
