using System;

namespace AlleLio
{
	/// <summary>
	/// Erzeugt Objekte zu einem Typ.
	/// </summary>
	public static class UniversalFactory
	{
		/// <summary>
		/// Erzeugt eine Instanz des Typs mit dessen parameterlosem Konstruktor.
		/// </summary>
		public static object CreateObject(Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");
			return Activator.CreateInstance(type);
		}
	}
}
