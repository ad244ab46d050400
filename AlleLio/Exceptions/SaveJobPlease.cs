/*
 * Signals that a job should be saved instead of finished. It carries the wrapped exception, an XML
 * body, the action to run, an integer job state and a flag saying whether processing goes on. All
 * of these are set once in the constructor and read back through read-only properties.
 */
using System;

namespace AlleLio.Exceptions
{
	/// <summary>
	/// Exception will be thrown when user executes simulation action
	/// and wants to save job e.g. continue it later.
	/// </summary>
	[Serializable]
	public class SaveJobPlease : Exception 
	{
		private Exception	i_Ex;
		private string		i_BodyXml;
        private string      i_ActionToDo;
        private int         i_SavedJobState;
        private bool        i_ContinueProcessing;

		protected SaveJobPlease( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context ) {} 

		/// <summary>
		/// The message and inner exception are copied from ex, not ex itself, so ex must be
		/// non-null. The whole ex is kept in the Exception property.
		/// </summary>
		public SaveJobPlease( Exception ex, string bodyXml, string actionToDo, int savedJobState, bool continueProcessing ) : base( ex.Message, ex.InnerException ) 
		{
            // An empty action string is rejected too, with the same ArgumentNullException as null.
            if( actionToDo == null || actionToDo.Length == 0 ) 
            {
                throw new ArgumentNullException( "actionToDo" );
            }
            
            this.i_Ex = ex;
			this.i_BodyXml = bodyXml;
            this.i_ActionToDo = actionToDo;
            this.i_SavedJobState = savedJobState;
            this.i_ContinueProcessing = continueProcessing;
		}



		public string BodyXml { get { return this.i_BodyXml; } }
        public string ActionToDo { get { return this.i_ActionToDo; } }
		public Exception Exception { get { return this.i_Ex; } }
        public int SavedJobState { get { return this.i_SavedJobState; } }
        public bool ContinueProcessing { get { return this.i_ContinueProcessing; } }
		
	}
}
