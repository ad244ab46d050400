using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using AlleLio.Controls;
using AlleLio.Cryptography.Remote;

namespace AlleLio.Cryptography.Controls
{
	/// <summary>
	/// Content of the signature request dialog: the document to be signed on the left, the PIN
	/// entry with the signer's certificate on the right. OK and Cancel of the PIN entry are passed
	/// on; VerifyPinResponse is the PIN entry's encrypted answer.
	/// </summary>
	public class ViewerControl : OkayCancelControl
	{
		private Panel i_DocumentPanel;
		private Label i_DocumentLabel;
		private TextBox i_DocumentTextBox;
		private TextBox i_AttributesTextBox;
		private CardLimitsControl i_CardLimitsControl;
		private PinControl i_PinControl;

		public ViewerControl()
		{
			InitializeComponent();

			i_PinControl.OkayClicked += new Button_Click(InvokeOkayClicked);
			i_PinControl.CancelClicked += new Button_Click(InvokeCancelClicked);
		}

		/// <summary>
		/// Shows the document (as text when it is readable as UTF-8, otherwise as hex) and the
		/// signed attributes, and prepares the PIN entry for the session.
		/// </summary>
		internal void Initialize(PinSession session, string docName, string docType, byte[] data, TLVNode authenticatedAttributes, TLVNode typeParams)
		{
			i_DocumentLabel.Text = "Zu signierendes Dokument: " + docName + "  (" + docType + ")";
			i_DocumentTextBox.Text = GetDocumentText(data);
			if (authenticatedAttributes != null)
			{
				i_AttributesTextBox.Text = authenticatedAttributes.ValueRepresentationMultilineString.Replace("\n\r", "\r\n");
			}
			i_PinControl.Initialize(session);
		}

		public byte[] VerifyPinResponse
		{
			get
			{
				return i_PinControl.VerifyPinResponse;
			}
		}

		private static string GetDocumentText(byte[] data)
		{
			if (data == null)
			{
				return string.Empty;
			}
			string text = Encoding.UTF8.GetString(data);
			if (text.IndexOf('\0') < 0 && text.IndexOf('\uFFFD') < 0)
			{
				return text.Replace("\r\n", "\n").Replace("\n", "\r\n");
			}
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < data.Length; i += 16)
			{
				sb.Append(BitConverter.ToString(data, i, Math.Min(16, data.Length - i)).Replace("-", " ")).Append("\r\n");
			}
			return sb.ToString();
		}

		private void InitializeComponent()
		{
			this.i_DocumentPanel = new Panel();
			this.i_DocumentLabel = new Label();
			this.i_DocumentTextBox = new TextBox();
			this.i_AttributesTextBox = new TextBox();
			this.i_CardLimitsControl = new CardLimitsControl();
			this.i_PinControl = new PinControl();
			this.i_DocumentPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// i_DocumentLabel
			// 
			this.i_DocumentLabel.Dock = DockStyle.Top;
			this.i_DocumentLabel.Name = "i_DocumentLabel";
			this.i_DocumentLabel.Height = 20;
			// 
			// i_DocumentTextBox
			// 
			this.i_DocumentTextBox.Multiline = true;
			this.i_DocumentTextBox.Dock = DockStyle.Fill;
			this.i_DocumentTextBox.ReadOnly = true;
			this.i_DocumentTextBox.ScrollBars = ScrollBars.Vertical;
			this.i_DocumentTextBox.Name = "i_DocumentTextBox";
			// 
			// i_AttributesTextBox
			// 
			this.i_AttributesTextBox.Multiline = true;
			this.i_AttributesTextBox.Dock = DockStyle.Bottom;
			this.i_AttributesTextBox.Height = 90;
			this.i_AttributesTextBox.ReadOnly = true;
			this.i_AttributesTextBox.ScrollBars = ScrollBars.Vertical;
			this.i_AttributesTextBox.Name = "i_AttributesTextBox";
			// 
			// i_CardLimitsControl
			// 
			this.i_CardLimitsControl.Dock = DockStyle.Bottom;
			this.i_CardLimitsControl.Name = "i_CardLimitsControl";
			// 
			// i_DocumentPanel (a panel, not a group box: Mono gives a Fill text box in a group box
			// one line of height)
			// 
			this.i_DocumentPanel.Controls.Add(this.i_DocumentTextBox);
			this.i_DocumentPanel.Controls.Add(this.i_DocumentLabel);
			this.i_DocumentPanel.Controls.Add(this.i_AttributesTextBox);
			this.i_DocumentPanel.Controls.Add(this.i_CardLimitsControl);
			this.i_DocumentPanel.Dock = DockStyle.Fill;
			this.i_DocumentPanel.Name = "i_DocumentPanel";
			// 
			// i_PinControl
			// 
			this.i_PinControl.Dock = DockStyle.Right;
			this.i_PinControl.Name = "i_PinControl";
			this.i_PinControl.Size = new Size(436, 492);
			// 
			// ViewerControl
			// 
			this.BackColor = SystemColors.ControlLightLight;
			this.Controls.Add(this.i_DocumentPanel);
			this.Controls.Add(this.i_PinControl);
			this.Name = "ViewerControl";
			this.Size = new Size(792, 516);
			this.i_DocumentPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
