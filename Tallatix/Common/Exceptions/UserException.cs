using System;

namespace Tallatix.Common.Exceptions
{
    /// <summary>
    /// An error to be shown to the user: a code for support and a text for the user, beside the
    /// technical message.
    /// </summary>
    public class UserException : Exception
    {
        private string _code;
        private string _userText;

        public UserException(string message, string code, string userText, Exception innerException)
            : base(message, innerException)
        {
            _code = code;
            _userText = userText;
        }

        public string Code
        {
            get { return _code; }
        }

        public string UserText
        {
            get { return _userText; }
        }
    }
}
