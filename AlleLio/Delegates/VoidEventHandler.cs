namespace AlleLio.Delegates
{
	/// <summary>
	/// A step without arguments and result, e.g. for SafeProcessor.Process.
	/// </summary>
	public delegate void VoidEventHandler();
}
