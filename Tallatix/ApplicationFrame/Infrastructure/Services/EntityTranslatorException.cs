/*
 * Exception type for a failed entity translation, with or without a message.
 */
using System;

namespace Tallatix.ApplicationFrame.Infrastructure.Services
{
	public class EntityTranslatorException : Exception
	{
		public EntityTranslatorException()
		{
		}

		public EntityTranslatorException(string message)
			: base(message)
		{
		}
	}
}
