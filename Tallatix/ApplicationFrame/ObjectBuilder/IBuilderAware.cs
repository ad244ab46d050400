namespace Tallatix.ApplicationFrame.ObjectBuilder
{
	/// <summary>
	/// An object the builder tells when it is built up and torn down.
	/// </summary>
	public interface IBuilderAware
	{
		void OnBuiltUp(string id);

		void OnTearingDown();
	}
}
