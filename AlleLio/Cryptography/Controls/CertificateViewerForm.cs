/*
 * Window whose client area is filled by a certificate control; the certificate constructor hands
 * its certificate to that control once the designer layout has been built.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AlleLio.Cryptography;

namespace AlleLio.Cryptography.Controls
{
	public class CertificateViewerForm : System.Windows.Forms.Form
	{
		private CertificateControl i_CertificateControl;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Chaining to the parameterless constructor runs InitializeComponent first, so
		/// i_CertificateControl exists before Initialize is called on it.
		/// </summary>
		public CertificateViewerForm(Certificate certificate) : this()
		{
			i_CertificateControl.Initialize(certificate);
		}

		public CertificateViewerForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// InitializeComponent never assigns components, so it stays null here and this
				// check skips it.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (CertificateViewerForm));
			this.i_CertificateControl = new AlleLio.Cryptography.Controls.CertificateControl();
			this.SuspendLayout();
			//
			// i_CertificateControl
			//
			this.i_CertificateControl.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.i_CertificateControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.i_CertificateControl.Location = new System.Drawing.Point(0, 0);
			this.i_CertificateControl.Name = "i_CertificateControl";
			this.i_CertificateControl.Size = new System.Drawing.Size(424, 446);
			this.i_CertificateControl.TabIndex = 0;
			//
			// CertificateViewerForm
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.ClientSize = new System.Drawing.Size(424, 446);
			this.Controls.Add(this.i_CertificateControl);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "CertificateViewerForm";
			this.Text = "Zertifikat";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
