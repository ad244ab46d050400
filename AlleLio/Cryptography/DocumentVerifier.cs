/*
 * A dialog form that fills its client area with a ViewerControl and reports the user's choice as
 * its DialogResult. The caller passes session, document and attribute data through Initialize to
 * the control and shows the form. Afterwards the caller reads VerifyPinResponse, which is also
 * taken straight from the control.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AlleLio.Cryptography;
using AlleLio.Cryptography.Remote;
using AlleLio.Cryptography.Controls;

namespace AlleLio.Cryptography
{
	public class DocumentVerifier : System.Windows.Forms.Form
	{		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private ViewerControl i_ViewerControl;

		public DocumentVerifier()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Wiring has to follow InitializeComponent, because that is where i_ViewerControl is
			// created; before it the field is null.
			i_ViewerControl.OkayClicked += new Button_Click(this.i_ViewerControl_OkayClicked);
			i_ViewerControl.CancelClicked += new Button_Click(this.i_ViewerControl_CancelClicked);
		}

		private void i_ViewerControl_CancelClicked()
		{
			// Setting DialogResult before closing makes it the value a modal ShowDialog call
			// returns: Cancel here, OK in the okay handler.
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void i_ViewerControl_OkayClicked()
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		internal void Initialize (PinSession session, string docName, string docType, byte[] data, TLVNode authenticatedAttributes, TLVNode typeParams)
		{
			i_ViewerControl.Initialize(session, docName, docType, data, authenticatedAttributes, typeParams);
		}

		internal byte[] VerifyPinResponse
		{
			get
			{
				return i_ViewerControl.VerifyPinResponse;
			}
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
			
		/// <summary>
		/// Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentVerifier));
			this.i_ViewerControl = new AlleLio.Cryptography.Controls.ViewerControl();
			this.SuspendLayout();
			// 
			// i_ViewerControl
			// 
			this.i_ViewerControl.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.i_ViewerControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.i_ViewerControl.Location = new System.Drawing.Point(0, 0);
			this.i_ViewerControl.Name = "i_ViewerControl";
			this.i_ViewerControl.Size = new System.Drawing.Size(792, 516);
			this.i_ViewerControl.TabIndex = 0;
			// 
			// DocumentVerifier
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(792, 516);
			this.Controls.Add(this.i_ViewerControl);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DocumentVerifier";
			this.Text = "Signaturanfrage bearbeiten";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
