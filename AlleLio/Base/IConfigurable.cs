namespace AlleLio.Base
{
	/// <summary>
	/// A part that takes its settings from an IConfig. Init stores the config; Initialized tells
	/// whether it was of the expected type.
	/// </summary>
	public interface IConfigurable
	{
		IConfig Config { get; }

		void Init(IConfig config);

		bool Initialized { get; }
	}
}
