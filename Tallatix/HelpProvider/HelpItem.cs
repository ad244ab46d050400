using System;

namespace Tallatix.HelpProvider
{
    /// <summary>
    /// Detailed information about how to call an item in LX:HELP.
    /// </summary>
    [Serializable()]
    public class HelpItem
    {
        #region Private fields
        /// <summary>
        /// The file path is combined with the configured help directory by CallHelp, so it must
        /// stay relative.
        /// </summary>
        private string _filePath;
        /// <summary>
        /// Command and topic are passed unchanged to the help viewer as its command and data
        /// arguments.
        /// </summary>
        private int _command;
        private int _topic;
        #endregion

        #region Public Properties

        /// <summary>
        /// Path to the helpfile, relative to the help directory.
        /// </summary>
        public string FilePath
        {
            get { return this._filePath; }
            set { this._filePath = value; }
        }

        /// <summary>
        /// COMMAND-Value.
        /// </summary>
        public int Command
        {
            get { return this._command; }
            set { this._command = value; }
        }

        /// <summary>
        /// TOPIC-Value.
        /// </summary>
        public int Topic
        {
            get { return this._topic; }
            set { this._topic = value; }
        }

        #endregion
    }
}
