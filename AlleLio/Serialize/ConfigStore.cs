using System;

namespace AlleLio.Serialize
{
	/// <summary>
	/// Store of the client's saved settings. AccountClient keeps a field of this type but does not
	/// use it.
	/// </summary>
	public class ConfigStore
	{
	}
}
