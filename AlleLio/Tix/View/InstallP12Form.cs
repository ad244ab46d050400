/*
 * Prompts for the PIN of a PKCS#12 key. Enter triggers OK and Escape triggers Abbrechen through
 * AcceptButton and CancelButton, and the caller reads P12Pin after the dialog closes, because the
 * text box keeps its text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlleLio.Tix.View
{
	/// <summary>
	/// Asks for the password (PIN) of a PKCS#12 file before its key is installed. OK returns
	/// DialogResult.OK, Abbrechen DialogResult.Abort.
	/// </summary>
	public class InstallP12Form : Form
	{
		private Label i_PinLabel;
		private TextBox i_PinTextBox;
		private Button i_OkayButton;
		private Button i_AbortButton;

		public InstallP12Form()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The entered password; empty when none was entered.
		/// </summary>
		public string P12Pin
		{
			get { return i_PinTextBox.Text; }
		}

		private void InitializeComponent()
		{
			this.i_PinLabel = new Label();
			this.i_PinTextBox = new TextBox();
			this.i_OkayButton = new Button();
			this.i_AbortButton = new Button();
			this.SuspendLayout();
			// 
			// i_PinLabel
			// 
			this.i_PinLabel.Location = new Point(12, 12);
			this.i_PinLabel.Name = "i_PinLabel";
			this.i_PinLabel.Size = new Size(300, 18);
			this.i_PinLabel.Text = "Passwort des privaten Schlüssels (PKCS#12):";
			// 
			// i_PinTextBox
			// 
			this.i_PinTextBox.Location = new Point(12, 34);
			this.i_PinTextBox.Name = "i_PinTextBox";
			this.i_PinTextBox.PasswordChar = '*';
			this.i_PinTextBox.Size = new Size(300, 20);
			this.i_PinTextBox.TabIndex = 0;
			// 
			// i_OkayButton
			// 
			this.i_OkayButton.DialogResult = DialogResult.OK;
			this.i_OkayButton.Location = new Point(156, 66);
			this.i_OkayButton.Name = "i_OkayButton";
			this.i_OkayButton.Size = new Size(75, 23);
			this.i_OkayButton.TabIndex = 1;
			this.i_OkayButton.Text = "OK";
			// 
			// i_AbortButton
			// 
			this.i_AbortButton.DialogResult = DialogResult.Abort;
			this.i_AbortButton.Location = new Point(237, 66);
			this.i_AbortButton.Name = "i_AbortButton";
			this.i_AbortButton.Size = new Size(75, 23);
			this.i_AbortButton.TabIndex = 2;
			this.i_AbortButton.Text = "Abbrechen";
			// 
			// InstallP12Form
			// 
			this.AcceptButton = this.i_OkayButton;
			this.CancelButton = this.i_AbortButton;
			this.ClientSize = new Size(324, 100);
			this.Controls.Add(this.i_PinLabel);
			this.Controls.Add(this.i_PinTextBox);
			this.Controls.Add(this.i_OkayButton);
			this.Controls.Add(this.i_AbortButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InstallP12Form";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Privaten Schlüssel installieren";
			this.ResumeLayout(false);
		}
	}
}
