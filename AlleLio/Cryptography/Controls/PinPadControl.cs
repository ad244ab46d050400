/*
 * Provides an on-screen digit pad and a masked text box for PIN entry. Digit buttons append their
 * digit to the text box, and keyboard typing goes into the same box. Each change raises
 * PinChanged, and pressing Return in the box raises EnterPressed. The Text property reads and
 * writes the box contents, so the owner sees exactly what was entered.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
namespace AlleLio.Cryptography.Controls
{
	/// <summary>
	/// Summary description for PinPadControl.
	/// </summary>
	public class PinPadControl : System.Windows.Forms.UserControl
	{
    private System.Windows.Forms.GroupBox groupBox1;
    /// <summary>
    /// Digit buttons are laid out 0 to 4 in the upper row and 5 to 9 below; each click appends its
    /// digit, so pressing 1 then 2 on an empty box gives "12".
    /// </summary>
    private System.Windows.Forms.Button i_9Button;
    private System.Windows.Forms.Button i_8Button;
    private System.Windows.Forms.Button i_7Button;
    private System.Windows.Forms.Button i_6Button;
    private System.Windows.Forms.Button i_5Button;
    private System.Windows.Forms.Button i_4Button;
    private System.Windows.Forms.Button i_3Button;
    private System.Windows.Forms.Button i_2Button;
    private System.Windows.Forms.Button i_1Button;
    private System.Windows.Forms.Button i_0Button;
    /// <summary>
    /// Masks each character with '*'; keyboard input is not limited to digits.
    /// </summary>
    private TextBox i_PinTextBox;
      /// <summary>
      /// Required Variables.
      /// </summary>
    private Label label1;
    private Container components = null;

		/// <summary>
		/// Both events are raised with this control as sender and null event arguments, so handlers
		/// must not read e.
		/// </summary>
		public event EventHandler EnterPressed;
		public event EventHandler PinChanged;
		/// <summary>
		/// Public Constructor
		/// </summary>
		public PinPadControl()
		{
			// This call is required by the Windows. Form Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any internal resources
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{

                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

	    #region Component Designer generated code
	    /// <summary>
	    /// Required method for Designer support - do not modify
	    /// the contents of this method with the code editor.
	    /// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.i_9Button = new System.Windows.Forms.Button();
			this.i_8Button = new System.Windows.Forms.Button();
			this.i_7Button = new System.Windows.Forms.Button();
			this.i_6Button = new System.Windows.Forms.Button();
			this.i_5Button = new System.Windows.Forms.Button();
			this.i_4Button = new System.Windows.Forms.Button();
			this.i_3Button = new System.Windows.Forms.Button();
			this.i_2Button = new System.Windows.Forms.Button();
			this.i_1Button = new System.Windows.Forms.Button();
			this.i_0Button = new System.Windows.Forms.Button();
			this.i_PinTextBox = new System.Windows.Forms.TextBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.i_9Button);
			this.groupBox1.Controls.Add(this.i_8Button);
			this.groupBox1.Controls.Add(this.i_7Button);
			this.groupBox1.Controls.Add(this.i_6Button);
			this.groupBox1.Controls.Add(this.i_5Button);
			this.groupBox1.Controls.Add(this.i_4Button);
			this.groupBox1.Controls.Add(this.i_3Button);
			this.groupBox1.Controls.Add(this.i_2Button);
			this.groupBox1.Controls.Add(this.i_1Button);
			this.groupBox1.Controls.Add(this.i_0Button);
			this.groupBox1.Controls.Add(this.i_PinTextBox);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(136, 136);
			this.groupBox1.TabIndex = 17;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Pin";
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(4, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(124, 28);
			this.label1.TabIndex = 16;
			this.label1.Text = "Geben Sie die Pin mit Maus oder Tastatur ein!";
			// 
			// i_9Button
			// 
			this.i_9Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_9Button.Location = new System.Drawing.Point(100, 68);
			this.i_9Button.Name = "i_9Button";
			this.i_9Button.Size = new System.Drawing.Size(24, 23);
			this.i_9Button.TabIndex = 11;
			this.i_9Button.Text = "9";
			this.i_9Button.Click += new System.EventHandler(this.i_9Button_Click);
			// 
			// i_8Button
			// 
			this.i_8Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_8Button.Location = new System.Drawing.Point(76, 68);
			this.i_8Button.Name = "i_8Button";
			this.i_8Button.Size = new System.Drawing.Size(24, 23);
			this.i_8Button.TabIndex = 10;
			this.i_8Button.Text = "8";
			this.i_8Button.Click += new System.EventHandler(this.i_8Button_Click);
			// 
			// i_7Button
			// 
			this.i_7Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_7Button.Location = new System.Drawing.Point(52, 68);
			this.i_7Button.Name = "i_7Button";
			this.i_7Button.Size = new System.Drawing.Size(24, 23);
			this.i_7Button.TabIndex = 9;
			this.i_7Button.Text = "7";
			this.i_7Button.Click += new System.EventHandler(this.i_7Button_Click);
			// 
			// i_6Button
			// 
			this.i_6Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_6Button.Location = new System.Drawing.Point(28, 68);
			this.i_6Button.Name = "i_6Button";
			this.i_6Button.Size = new System.Drawing.Size(24, 23);
			this.i_6Button.TabIndex = 8;
			this.i_6Button.Text = "6";
			this.i_6Button.Click += new System.EventHandler(this.i_6Button_Click);
			// 
			// i_5Button
			// 
			this.i_5Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_5Button.Location = new System.Drawing.Point(4, 68);
			this.i_5Button.Name = "i_5Button";
			this.i_5Button.Size = new System.Drawing.Size(24, 23);
			this.i_5Button.TabIndex = 7;
			this.i_5Button.Text = "5";
			this.i_5Button.Click += new System.EventHandler(this.i_5Button_Click);
			// 
			// i_4Button
			// 
			this.i_4Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_4Button.Location = new System.Drawing.Point(100, 44);
			this.i_4Button.Name = "i_4Button";
			this.i_4Button.Size = new System.Drawing.Size(24, 23);
			this.i_4Button.TabIndex = 6;
			this.i_4Button.Text = "4";
			this.i_4Button.Click += new System.EventHandler(this.i_4Button_Click);
			// 
			// i_3Button
			// 
			this.i_3Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_3Button.Location = new System.Drawing.Point(76, 44);
			this.i_3Button.Name = "i_3Button";
			this.i_3Button.Size = new System.Drawing.Size(24, 23);
			this.i_3Button.TabIndex = 5;
			this.i_3Button.Text = "3";
			this.i_3Button.Click += new System.EventHandler(this.i_3Button_Click);
			// 
			// i_2Button
			// 
			this.i_2Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_2Button.Location = new System.Drawing.Point(52, 44);
			this.i_2Button.Name = "i_2Button";
			this.i_2Button.Size = new System.Drawing.Size(24, 23);
			this.i_2Button.TabIndex = 4;
			this.i_2Button.Text = "2";
			this.i_2Button.Click += new System.EventHandler(this.i_2Button_Click);
			// 
			// i_1Button
			// 
			this.i_1Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_1Button.Location = new System.Drawing.Point(28, 44);
			this.i_1Button.Name = "i_1Button";
			this.i_1Button.Size = new System.Drawing.Size(24, 23);
			this.i_1Button.TabIndex = 3;
			this.i_1Button.Text = "1";
			this.i_1Button.Click += new System.EventHandler(this.i_1Button_Click);
			// 
			// i_0Button
			// 
			this.i_0Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_0Button.Location = new System.Drawing.Point(4, 44);
			this.i_0Button.Name = "i_0Button";
			this.i_0Button.Size = new System.Drawing.Size(24, 23);
			this.i_0Button.TabIndex = 2;
			this.i_0Button.Text = "0";
			this.i_0Button.Click += new System.EventHandler(this.i_0Button_Click);
			// 
			// i_PinTextBox
			// 
			this.i_PinTextBox.Location = new System.Drawing.Point(4, 92);
			this.i_PinTextBox.Name = "i_PinTextBox";
			this.i_PinTextBox.PasswordChar = '*';
			this.i_PinTextBox.Size = new System.Drawing.Size(120, 20);
			this.i_PinTextBox.TabIndex = 1;
			this.i_PinTextBox.Text = "";
			this.i_PinTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.i_PinTextBox_KeyDown);
			this.i_PinTextBox.TextChanged += new System.EventHandler(this.i_PinTextBox_TextChanged);
			// 
			// PinPadControl
			// 
			this.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.Controls.Add(this.groupBox1);
			this.Name = "PinPadControl";
			this.Size = new System.Drawing.Size(136, 136);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

        #region Properties

        /// <summary>
        /// Hides the control's own Text to expose the PIN box instead; assigning null clears the
        /// box.
        /// </summary>
        public string Text
        {
            get { return i_PinTextBox.Text; }
            set
            {
                if (value == null)
                {
                    i_PinTextBox.Text = string.Empty;
                }
                else
                {
                    i_PinTextBox.Text = value;
                }
            }
        }
		#endregion

        private void i_0Button_Click(object sender, EventArgs e)
        {
            // Appending through Text fires TextChanged, and so PinChanged, once per digit.
            i_PinTextBox.Text += "0";
        }

        private void i_1Button_Click(object sender, EventArgs e)
        {
            i_PinTextBox.Text += "1";
        }

        private void i_2Button_Click(object sender, EventArgs e)
        {
            i_PinTextBox.Text += "2";
        }

        private void i_3Button_Click(object sender, EventArgs e)
        {
            i_PinTextBox.Text += "3";
        }

        private void i_4Button_Click(object sender, EventArgs e)
        {
            i_PinTextBox.Text += "4";
        }

        private void i_5Button_Click(object sender, EventArgs e)
        {
            i_PinTextBox.Text += "5";
        }

        private void i_6Button_Click(object sender, EventArgs e)
        {
            i_PinTextBox.Text += "6";
        }

        private void i_7Button_Click(object sender, EventArgs e)
        {
            i_PinTextBox.Text += "7";
        }

        private void i_8Button_Click(object sender, EventArgs e)
        {
            i_PinTextBox.Text += "8";
        }

        private void i_9Button_Click(object sender, EventArgs e)
        {
            i_PinTextBox.Text += "9";
        }


        /// <summary>
        /// Only Return is acted on; every other key passes to the text box unchanged.
        /// </summary>
        private void i_PinTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || 
				e.KeyCode == Keys.Return)
            {
                if (EnterPressed != null)
                {
                    EnterPressed(this, null);
                }
            }
        }

        private void i_PinTextBox_TextChanged(object sender, EventArgs e)
        {
            // The null check skips raising the event when nobody has subscribed.
            if (PinChanged != null)
            {
                PinChanged(this, null);
            }
        }
	}
}
