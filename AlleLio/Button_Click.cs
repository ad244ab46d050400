namespace AlleLio
{
	/// <summary>
	/// OK or Cancel of a dialog control (OkayCancelControl.OkayClicked, CancelClicked).
	/// </summary>
	public delegate void Button_Click();
}
