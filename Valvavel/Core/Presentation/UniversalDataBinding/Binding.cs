/*
 * Wraps a source object that is fixed at construction and exposed read-only.
 */
namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	public class Binding : IBinding
	{
		private object _source;

		public Binding(object source)
		{
			_source = source;
		}

		public object Source
		{
			get { return _source; }
		}
	}
}
