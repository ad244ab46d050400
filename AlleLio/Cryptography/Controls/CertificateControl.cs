/*
 * Fills a two-column list of field and value from a certificate. Initialize empties the list and
 * then adds one row per certificate property. Each value is read through a delegate that Add calls
 * inside a try block, so a failing property only affects its own row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlleLio.Cryptography;

namespace AlleLio.Cryptography.Controls
{
	/// <summary>
	/// Shows the fields of a certificate as a list of field and value.
	/// </summary>
	public class CertificateControl : UserControl
	{
		private ListView i_FieldsListView;
		private ColumnHeader i_FieldColumn;
		private ColumnHeader i_ValueColumn;

		public CertificateControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Replaces the shown fields by those of the certificate. A field the certificate cannot
		/// give is shown as "-".
		/// </summary>
		public void Initialize(Certificate certificate)
		{
			// Clearing comes first, so a null certificate leaves an empty list instead of the
			// previous rows.
			i_FieldsListView.Items.Clear();
			if (certificate == null)
			{
				return;
			}
			// Each value is wrapped in a delegate, so a property that throws, or a null
			// SubjectName, blanks only this row.
			Add("Inhaber", delegate { return certificate.SubjectName.ValueRepresentationString; }, certificate);
			Add("Aussteller", delegate { return certificate.IssuerName.ValueRepresentationString; }, certificate);
			Add("Seriennummer", delegate { return certificate.SerialNumber.ValueHexString; }, certificate);
			Add("Gültig ab", delegate { return certificate.ValidNotBefore.ToString("dd.MM.yyyy HH:mm:ss"); }, certificate);
			Add("Gültig bis", delegate { return certificate.ValidNotAfter.ToString("dd.MM.yyyy HH:mm:ss"); }, certificate);
			Add("Qualifiziertes Zertifikat", delegate { return certificate.QualifiedCertificateCompliance ? "ja" : "nein"; }, certificate);
			Add("Stammzertifikat", delegate { return certificate.IsRoot ? "ja" : "nein"; }, certificate);
			Add("OCSP-Adresse", delegate { return certificate.HttpOcspUrl; }, certificate);
		}

		private delegate string FieldValue();

		private void Add(string field, FieldValue value, Certificate certificate)
		{
			string text;
			try
			{
				text = value();
			}
			catch
			{
				// Every exception is swallowed here, and the row then shows the placeholder.
				text = null;
			}
			// An empty string is treated like null, so no row ever shows a blank value.
			if (text == null || text.Length == 0)
			{
				text = "-";
			}
			// Each row also carries the certificate it was read from.
			i_FieldsListView.Items.Add(new XiListViewItem(new string[] { field, text }, certificate));
		}

		private void InitializeComponent()
		{
			this.i_FieldsListView = new ListView();
			this.i_FieldColumn = new ColumnHeader();
			this.i_ValueColumn = new ColumnHeader();
			this.SuspendLayout();
			// 
			// i_FieldsListView
			// 
			this.i_FieldsListView.Columns.AddRange(new ColumnHeader[] { this.i_FieldColumn, this.i_ValueColumn });
			this.i_FieldsListView.Dock = DockStyle.Fill;
			this.i_FieldsListView.FullRowSelect = true;
			this.i_FieldsListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.i_FieldsListView.Name = "i_FieldsListView";
			this.i_FieldsListView.View = View.Details;
			// 
			// i_FieldColumn, i_ValueColumn
			// 
			this.i_FieldColumn.Text = "Feld";
			this.i_FieldColumn.Width = 140;
			this.i_ValueColumn.Text = "Wert";
			this.i_ValueColumn.Width = 600;
			// 
			// CertificateControl
			// 
			this.BackColor = SystemColors.ControlLightLight;
			this.Controls.Add(this.i_FieldsListView);
			this.Name = "CertificateControl";
			this.Size = new Size(428, 320);
			this.ResumeLayout(false);
		}
	}
}
