using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Tallatix.BusinessComponents.Core.Objects
{
	/// <summary>
	/// The process-wide session: the kernel holds the fragment assemblies found in the fragments
	/// folder, the context is the named working context opened on that kernel.
	/// </summary>
	public sealed class SessionInstance : ISessionInstance
	{
		private static readonly SessionInstance _instance = new SessionInstance();

		private List<Assembly> _fragments;
		private string _context;

		private SessionInstance()
		{
		}

		/// <summary>
		/// The shared singleton.
		/// </summary>
		public static SessionInstance Instance
		{
			get { return _instance; }
		}

		public bool Initialized
		{
			get { return _fragments != null && _context != null; }
		}

		/// <summary>
		/// Loads every fragment assembly (*.dll) of the folder. A missing folder throws.
		/// </summary>
		public void InitKernel(string path)
		{
			if (!Directory.Exists(path))
				throw new DirectoryNotFoundException("Fragment folder not found: " + path);
			List<Assembly> fragments = new List<Assembly>();
			foreach (string file in Directory.GetFiles(path, "*.dll"))
				fragments.Add(Assembly.LoadFrom(file));
			_fragments = fragments;
		}

		/// <summary>
		/// Opens the named context on the loaded kernel.
		/// </summary>
		public void InitContext(string name)
		{
			if (_fragments == null)
				throw new InvalidOperationException("Kernel not initialized, context " + name + " cannot be opened");
			_context = name;
		}
	}
}
