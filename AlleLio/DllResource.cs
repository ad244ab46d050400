/*
 * Reads one string from the string table of a Windows DLL. Each GetValue loads the file as a data
 * file, asks LoadString for the id and frees the module again, so no handle is held between calls
 * and the file is opened anew each time.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace AlleLio
{
	/// <summary>
	/// Liest die Zeichenketten-Ressourcen (STRINGTABLE) einer Windows-DLL.
	/// </summary>
	public class DllResource
	{
		/// <summary>
		/// Loads the module for resource access only; its code is not run.
		/// </summary>
		private const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool FreeLibrary(IntPtr hModule);

		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);

		private readonly string i_FileName;

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="fileName">Pfad der DLL; Umgebungsvariablen wie %SystemRoot% werden aufgelöst.</param>
		public DllResource(string fileName)
		{
			if (fileName == null || fileName.Length == 0)
				throw new ArgumentNullException("fileName");
			// Expansion happens once here, so later changes to the environment do not affect the
			// stored path.
			i_FileName = Environment.ExpandEnvironmentVariables(fileName);
		}

		/// <summary>
		/// Gibt die Zeichenkette mit der Ressourcen-Id zurück.
		/// </summary>
		public string GetValue(int id)
		{
			IntPtr module = LoadLibraryEx(i_FileName, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
			if (module == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error(), "Die Dll " + i_FileName + " konnte nicht geladen werden.");
			try
			{
				StringBuilder buffer = new StringBuilder(1024);
				// LoadString writes at most Capacity - 1 characters plus the terminator, so a
				// longer resource comes back cut to 1023 characters.
				int length = LoadString(module, (uint)id, buffer, buffer.Capacity);
				if (length == 0)
					throw new Win32Exception(Marshal.GetLastWin32Error(), "Die Ressource " + id + " fehlt in der Dll " + i_FileName + ".");
				return buffer.ToString(0, length);
			}
			finally
			{
				FreeLibrary(module);
			}
		}
	}
}
