namespace Tallatix.BusinessComponents.Core.Objects
{
	/// <summary>
	/// The shared session: a kernel loaded from a fragments folder and a named context.
	/// </summary>
	public interface ISessionInstance
	{
		/// <summary>
		/// True once the kernel is loaded and a context is open.
		/// </summary>
		bool Initialized { get; }

		/// <summary>
		/// Loads the kernel from the fragments folder.
		/// </summary>
		void InitKernel(string path);

		/// <summary>
		/// Opens the named context; needs a loaded kernel.
		/// </summary>
		void InitContext(string name);
	}
}
