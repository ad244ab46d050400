using System;
using System.Threading;

namespace AlleLio.Processing
{
	/// <summary>
	/// Runs a step that may hang (a service start, a driver probe) with a time limit.
	/// </summary>
	public class SafeProcessor
	{
		private SafeProcessor()
		{
		}

		/// <summary>
		/// Runs the delegate on a background thread and waits at most milliseconds for it. An
		/// exception of the delegate is passed on; if it is still running then, TimeoutException
		/// is thrown and the thread is left to finish on its own.
		/// </summary>
		public static void Process(AlleLio.Delegates.VoidEventHandler handler, int milliseconds)
		{
			Exception error = null;
			Thread t = new Thread(delegate()
			{
				try
				{
					handler();
				}
				catch (Exception ex)
				{
					error = ex;
				}
			});
			t.IsBackground = true;
			t.Start();
			if (!t.Join(milliseconds))
			{
				throw new TimeoutException("Die Verarbeitung wurde nach " + milliseconds + " ms abgebrochen.");
			}
			if (error != null)
			{
				throw error;
			}
		}
	}
}
