using System;
using System.Windows.Forms;

namespace Tallatix.Common.Exceptions.Presentation
{
    /// <summary>
    /// Error dialogs for the customer.
    /// </summary>
    public static class ExceptionDialogs
    {
        /// <summary>
        /// Shows the user text and code of a UserException with its message, or the message of
        /// any other exception.
        /// </summary>
        public static void ShowExceptionToCustomer(Exception exception)
        {
            string text = exception.Message;
            UserException userException = exception as UserException;
            if (userException != null)
                text = userException.UserText + Environment.NewLine + Environment.NewLine + "(" + userException.Code + ") " + userException.Message;
            MessageBox.Show(text, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
