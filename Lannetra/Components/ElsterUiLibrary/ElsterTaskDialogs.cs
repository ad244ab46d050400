using System;
using System.Windows.Forms;

namespace Lannetra.Components.ElsterUiLibrary
{
    /// <summary>
    /// The ELSTER notices, as message boxes.
    /// </summary>
    public static class ElsterTaskDialogs
    {
        private const string Caption = "ELSTER";

        public static void ShowNoCertificateStickDialog()
        {
            MessageBox.Show("Der ELSTER-Sicherheitsstick ist nicht erreichbar.\r\nBitte stecken Sie den Sicherheitsstick ein und starten Sie die Übertragung erneut.",
                            Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// OK means the user wants to set up the certificate now.
        /// </summary>
        public static DialogResult ShowNoCertificateDialog()
        {
            return MessageBox.Show("Das eingerichtete ELSTER-Zertifikat wurde nicht gefunden.\r\nMöchten Sie jetzt ein Zertifikat einrichten?",
                                   Caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
        }

        public static void ShowTaxCasePutToOutboxTaskDialog(IntPtr owner, string content, string title)
        {
            MessageBox.Show(owner == IntPtr.Zero ? null : NativeWindow.FromHandle(owner), content, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
