/*
 * Packs strings into one string where each entry ends in a NUL and an extra NUL ends the list, and
 * splits such a string back; for example {"a","bc"} becomes "a\0bc\0\0".
 */
using System;
using System.Collections;

namespace AlleLio.Base.Small
{
	/// <summary>
	/// contains static methods for converting string[] to multistring
	/// </summary>
	public class MultiString
	{
		/// <summary>
		/// Adds each entry to list and returns their count; it stops at the first empty entry, so
		/// input must end with that closing NUL.
		/// </summary>
		public static int Split(string multiString, IList list)
		{
			int offset;
			int retVal = 0;
			int start = 0;

			while (multiString[start] != (char)0)
			{
				offset = start;
				while (multiString[offset] != (char)0)
					offset++;
				list.Add(multiString.Substring(start, offset - start));
				retVal++;
				start = offset + 1;
			}
			return retVal;
		}
		
		public static string ToMultiString(string[] values)
		{
			if (values == null || values.Length == 0)
				return null;
			string multiString = String.Empty;
			foreach (string line in values)
			{
				multiString += line;
				multiString += '\0';
			}
			multiString += '\0';
			return multiString;
		}
	}
}
