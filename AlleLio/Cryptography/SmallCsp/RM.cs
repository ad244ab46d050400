using System.Resources;
using System.Text;
using System.Reflection;
using System.Globalization;

namespace AlleLio.Cryptography.SmallCsp
{
	/// <summary>
	/// Resource Manager
	/// </summary>
	public class RM
	{
		private static ResourceManager i_RM;

		static RM()
		{
			i_RM = new ResourceManager("AlleLio.SmallCsp", Assembly.GetAssembly(typeof(RM)));
		}
        
        public static CultureInfo CI;
		
		/// <summary>
		/// Get the correct text depending on the currently active culture
		/// </summary>
		/// <param name="toTranslate">Anything</param>
		/// <returns>Whatever the text was set as in the corresponding XML file</returns>
		public static string Get(string toTranslate)
		{
			string ret = i_RM.GetString(toTranslate);
			if (ret != null)
			{
				return ret;
			}
			return toTranslate;
		}
	}
}
