using System;
using System.Diagnostics;
using System.Text;

namespace AlleLio
{
	/// <summary>
	/// Protokolliert Meldungen der Komponenten. Die Einträge gehen an System.Diagnostics.Trace
	/// mit dem Anwendungsnamen als Kategorie; wohin sie geschrieben werden, bestimmen die
	/// Listener der Anwendungskonfiguration (system.diagnostics).
	/// </summary>
	public static class EventLogger
	{
		/// <summary>
		/// Schreibt eine Information.
		/// </summary>
		public static void WriteInfo(string message)
		{
			Trace.TraceInformation(Format(message, null));
		}

		/// <summary>
		/// Schreibt eine Warnung.
		/// </summary>
		public static void WriteWarning(string message)
		{
			Trace.TraceWarning(Format(message, null));
		}

		/// <summary>
		/// Schreibt eine Warnung mit der auslösenden Ausnahme.
		/// </summary>
		public static void WriteWarning(string message, Exception ex)
		{
			Trace.TraceWarning(Format(message, ex));
		}

		/// <summary>
		/// Schreibt einen Fehler.
		/// </summary>
		public static void WriteError(string message)
		{
			Trace.TraceError(Format(message, null));
		}

		/// <summary>
		/// Schreibt einen Fehler mit der auslösenden Ausnahme.
		/// </summary>
		public static void WriteError(string message, Exception ex)
		{
			Trace.TraceError(Format(message, ex));
		}

		/// <summary>
		/// Gibt die Meldungen einer Ausnahme und aller inneren Ausnahmen als einen Text zurück.
		/// </summary>
		public static string GetErrorMessage(Exception ex)
		{
			StringBuilder sb = new StringBuilder();
			for (Exception e = ex; e != null; e = e.InnerException)
			{
				if (sb.ToString().Contains(e.Message))
					continue;
				if (sb.Length > 0)
					sb.Append(" ");
				sb.Append(e.Message);
			}
			return sb.ToString();
		}

		private static string Format(string message, Exception ex)
		{
			string text = AppManager.ApplicationName + ": " + message;
			if (ex != null)
				text += Environment.NewLine + ex.ToString();
			return text;
		}
	}
}
