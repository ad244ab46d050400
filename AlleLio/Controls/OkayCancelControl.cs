using System.Windows.Forms;

namespace AlleLio.Controls
{
	/// <summary>
	/// Base of the controls of a dialog that end with OK or Cancel: the derived control raises
	/// OkayClicked or CancelClicked and the form closes itself.
	/// </summary>
	public class OkayCancelControl : UserControl
	{
		public event Button_Click OkayClicked;
		public event Button_Click CancelClicked;

		public OkayCancelControl()
		{
		}

		protected void InvokeOkayClicked()
		{
			if (OkayClicked != null)
			{
				OkayClicked();
			}
		}

		protected void InvokeCancelClicked()
		{
			if (CancelClicked != null)
			{
				CancelClicked();
			}
		}
	}
}
