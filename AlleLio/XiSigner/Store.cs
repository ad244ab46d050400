namespace AlleLio.XiSigner
{
	/// <summary>
	/// Whose key protects data in DataProtector: the machine's (every user of the machine can
	/// decrypt) or the current user's.
	/// </summary>
	public enum Store
	{
		UseMachineStore = 0,
		UseUserStore = 1
	}
}
