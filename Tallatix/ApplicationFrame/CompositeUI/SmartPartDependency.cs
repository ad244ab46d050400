namespace Tallatix.ApplicationFrame.CompositeUI
{
	/// <summary>
	/// A value published by one smart part (smartPartId) for the smart parts that depend on it.
	/// </summary>
	public class SmartPartDependency
	{
		private string _smartPartId;
		private object _value;
		private SmartPartDependencies _dependencies;

		public SmartPartDependency(string smartPartId, object value)
		{
			_smartPartId = smartPartId;
			_value = value;
		}

		public object Value
		{
			get { return _value; }
		}

		/// <summary>
		/// The declared dependencies the value is judged by; set by the work item it is published in.
		/// </summary>
		internal SmartPartDependencies Dependencies
		{
			get { return _dependencies; }
			set { _dependencies = value; }
		}

		/// <summary>
		/// True when the smart part with the given id depends on the publishing smart part.
		/// </summary>
		public bool IsForSmartPartId(string smartPartId)
		{
			return _dependencies != null && _dependencies.DependsOn(smartPartId, _smartPartId);
		}
	}
}
