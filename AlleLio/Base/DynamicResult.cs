using System;

namespace AlleLio.Base
{
	/// <summary>
	/// Meldet die Änderung eines Ergebnisses.
	/// </summary>
	/// <param name="target">Was sich geändert hat (z.B. der Index eines Unterzeichners) oder null für alles.</param>
	public delegate void DynamicResultChanged(object target);

	/// <summary>
	/// Ein Ergebnis, das im Hintergrund entsteht: Beobachter erfahren über Changed von jeder
	/// Änderung, IsCompleted sagt, ob es fertig ist.
	/// </summary>
	public abstract class DynamicResult
	{
		private IAsyncResult i_AsyncResult;

		private bool i_IsCompleted;

		/// <summary>
		/// Wird bei jeder Änderung des Ergebnisses ausgelöst.
		/// </summary>
		public event DynamicResultChanged Changed;

		/// <summary>
		/// Verbindet das Ergebnis mit dem asynchronen Aufruf, der es berechnet.
		/// </summary>
		public void Initialize(IAsyncResult asyncResult)
		{
			i_AsyncResult = asyncResult;
		}

		/// <summary>
		/// True, wenn das Ergebnis vollständig ist.
		/// </summary>
		public bool IsCompleted
		{
			get { return i_IsCompleted; }
		}

		/// <summary>
		/// Markiert das Ergebnis als vollständig und meldet das.
		/// </summary>
		public void SetCompleted()
		{
			i_IsCompleted = true;
			SetChanged(null);
		}

		/// <summary>
		/// Meldet eine Änderung an alle Beobachter.
		/// </summary>
		protected void SetChanged(object target)
		{
			DynamicResultChanged changed = Changed;
			if (changed != null)
				changed(target);
		}

		/// <summary>
		/// Lässt alle Anzeigen des Ergebnisses neu zeichnen.
		/// </summary>
		public virtual void UpdateView()
		{
			SetChanged(null);
		}
	}
}
