/*
 * Offers four mutually exclusive radio buttons, with a number box for the count and minutes
 * options. The choice is exposed through OperationsLeft and TimeLeft, which callers read together.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlleLio.Cryptography.Controls
{
	/// <summary>
	/// Chooses how long a PIN entry stays valid: for one signature, for a number of signatures,
	/// for a number of minutes, or without limit.
	/// </summary>
	public class VerificationPeriodControl : UserControl
	{
		private GroupBox i_GroupBox;
		private RadioButton i_OnceRadioButton;
		private RadioButton i_CountRadioButton;
		private RadioButton i_TimeRadioButton;
		private RadioButton i_UnlimitedRadioButton;
		private NumericUpDown i_CountUpDown;
		private NumericUpDown i_MinutesUpDown;

		public VerificationPeriodControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Number of signatures the PIN entry allows; -2 means limited by TimeLeft, -1 unlimited.
		/// </summary>
		public long OperationsLeft
		{
			get
			{
				// All buttons sit in one group box, so at most one is checked; the
				// single-signature option falls through to 1.
				if (i_CountRadioButton.Checked)
				{
					// The box is limited to 1 to 1000, so a count never collides with the -1 and
					// -2 markers.
					return (long)i_CountUpDown.Value;
				}
				if (i_TimeRadioButton.Checked)
				{
					return -2;
				}
				if (i_UnlimitedRadioButton.Checked)
				{
					return -1;
				}
				return 1;
			}
		}

		/// <summary>
		/// How long the PIN entry stays valid when it is limited by time; zero otherwise.
		/// </summary>
		public TimeSpan TimeLeft
		{
			get
			{
				if (i_TimeRadioButton.Checked)
				{
					// Example: the preset of 30 gives 30 minutes; the box allows 1 to 1440, at
					// most one day.
					return TimeSpan.FromMinutes((double)i_MinutesUpDown.Value);
				}
				return TimeSpan.Zero;
			}
		}

		private void i_RadioButton_CheckedChanged(object sender, EventArgs e)
		{
			// Runs on every radio button change, so only the box of the checked option can be
			// edited.
			i_CountUpDown.Enabled = i_CountRadioButton.Checked;
			i_MinutesUpDown.Enabled = i_TimeRadioButton.Checked;
		}

		private void InitializeComponent()
		{
			this.i_GroupBox = new GroupBox();
			this.i_OnceRadioButton = new RadioButton();
			this.i_CountRadioButton = new RadioButton();
			this.i_TimeRadioButton = new RadioButton();
			this.i_UnlimitedRadioButton = new RadioButton();
			this.i_CountUpDown = new NumericUpDown();
			this.i_MinutesUpDown = new NumericUpDown();
			this.i_GroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// i_OnceRadioButton
			// 
			this.i_OnceRadioButton.Checked = true;
			this.i_OnceRadioButton.Location = new Point(8, 14);
			this.i_OnceRadioButton.Name = "i_OnceRadioButton";
			this.i_OnceRadioButton.Size = new Size(150, 18);
			this.i_OnceRadioButton.Text = "Eine Signatur";
			this.i_OnceRadioButton.CheckedChanged += new EventHandler(this.i_RadioButton_CheckedChanged);
			// 
			// i_CountRadioButton, i_CountUpDown
			// 
			this.i_CountRadioButton.Location = new Point(8, 33);
			this.i_CountRadioButton.Name = "i_CountRadioButton";
			this.i_CountRadioButton.Size = new Size(100, 18);
			this.i_CountRadioButton.Text = "Signaturen:";
			this.i_CountRadioButton.CheckedChanged += new EventHandler(this.i_RadioButton_CheckedChanged);
			this.i_CountUpDown.Enabled = false;
			this.i_CountUpDown.Location = new Point(110, 32);
			this.i_CountUpDown.Minimum = 1;
			this.i_CountUpDown.Maximum = 1000;
			this.i_CountUpDown.Value = 10;
			this.i_CountUpDown.Name = "i_CountUpDown";
			this.i_CountUpDown.Size = new Size(55, 20);
			// 
			// i_TimeRadioButton, i_MinutesUpDown
			// 
			this.i_TimeRadioButton.Location = new Point(8, 53);
			this.i_TimeRadioButton.Name = "i_TimeRadioButton";
			this.i_TimeRadioButton.Size = new Size(100, 18);
			this.i_TimeRadioButton.Text = "Minuten:";
			this.i_TimeRadioButton.CheckedChanged += new EventHandler(this.i_RadioButton_CheckedChanged);
			this.i_MinutesUpDown.Enabled = false;
			this.i_MinutesUpDown.Location = new Point(110, 52);
			this.i_MinutesUpDown.Minimum = 1;
			this.i_MinutesUpDown.Maximum = 1440;
			this.i_MinutesUpDown.Value = 30;
			this.i_MinutesUpDown.Name = "i_MinutesUpDown";
			this.i_MinutesUpDown.Size = new Size(55, 20);
			// 
			// i_UnlimitedRadioButton
			// 
			this.i_UnlimitedRadioButton.Location = new Point(8, 73);
			this.i_UnlimitedRadioButton.Name = "i_UnlimitedRadioButton";
			this.i_UnlimitedRadioButton.Size = new Size(150, 18);
			this.i_UnlimitedRadioButton.Text = "Unbegrenzt";
			this.i_UnlimitedRadioButton.CheckedChanged += new EventHandler(this.i_RadioButton_CheckedChanged);
			// 
			// i_GroupBox
			// 
			this.i_GroupBox.Controls.Add(this.i_OnceRadioButton);
			this.i_GroupBox.Controls.Add(this.i_CountRadioButton);
			this.i_GroupBox.Controls.Add(this.i_CountUpDown);
			this.i_GroupBox.Controls.Add(this.i_TimeRadioButton);
			this.i_GroupBox.Controls.Add(this.i_MinutesUpDown);
			this.i_GroupBox.Controls.Add(this.i_UnlimitedRadioButton);
			this.i_GroupBox.Dock = DockStyle.Fill;
			this.i_GroupBox.Name = "i_GroupBox";
			this.i_GroupBox.Text = "Freischaltung für";
			// 
			// VerificationPeriodControl
			// 
			this.BackColor = SystemColors.ControlLightLight;
			this.Controls.Add(this.i_GroupBox);
			this.Name = "VerificationPeriodControl";
			this.Size = new Size(173, 96);
			this.i_GroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
