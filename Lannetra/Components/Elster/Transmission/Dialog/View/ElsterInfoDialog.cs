using System.Windows.Forms;

namespace Lannetra.Components.Elster.Transmission.Dialog.View
{
    /// <summary>
    /// Shows the information the ELSTER server sent with its answers.
    /// </summary>
    public static class ElsterInfoDialog
    {
        public static void Show(string elsterInfo)
        {
            MessageBox.Show(elsterInfo, "ELSTER-Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
