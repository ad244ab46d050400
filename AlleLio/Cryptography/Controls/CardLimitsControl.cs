/*
 * A user control for choosing how often a document check runs: always, never, or at a percentage
 * typed into a text box. Each radio button's CheckedChanged handler calls UpdateControl, which
 * writes 100 or 0 into the box and enables the box only for the random choice. The Validating
 * handler rejects text that is not a number from 0 to 100, and RandomTestPercentage reads the box
 * back as a double.
 */
namespace AlleLio.Cryptography.Controls
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	using AlleLio.Certificates;
	using AlleLio.Cryptography.CardCommands;
	using AlleLio.Cryptography.CSP;
	using AlleLio.Cryptography.Native;


	public class CardLimitsControl : System.Windows.Forms.UserControl
  {
    private System.ComponentModel.Container components = null;
    private System.Windows.Forms.TextBox i_RandomTestTextBox;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.RadioButton i_AllwaysRadioButton;
    private System.Windows.Forms.RadioButton i_NeverRadioButton;
    private System.Windows.Forms.RadioButton i_RandomRadioButton;
    private System.Windows.Forms.Label label1;

    public CardLimitsControl()
		{
      InitializeComponent();
		}

    /// <summary>
    /// Clean up any resources being used.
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


    #region Vom Komponenten-Designer generierter Code
    /// <summary> 
    /// Erforderliche Methode für die Designerunterstützung.
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent()
    {
      this.i_RandomTestTextBox = new System.Windows.Forms.TextBox();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.label1 = new System.Windows.Forms.Label();
      this.i_RandomRadioButton = new System.Windows.Forms.RadioButton();
      this.i_NeverRadioButton = new System.Windows.Forms.RadioButton();
      this.i_AllwaysRadioButton = new System.Windows.Forms.RadioButton();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // i_RandomTestTextBox
      // 
      this.i_RandomTestTextBox.Enabled = false;
      this.i_RandomTestTextBox.Location = new System.Drawing.Point(68, 64);
      this.i_RandomTestTextBox.Name = "i_RandomTestTextBox";
      this.i_RandomTestTextBox.Size = new System.Drawing.Size(40, 20);
      this.i_RandomTestTextBox.TabIndex = 8;
      this.i_RandomTestTextBox.Text = "100";
      this.i_RandomTestTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.i_RandomTestTextBox_Validating);
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.label1);
      this.groupBox1.Controls.Add(this.i_RandomRadioButton);
      this.groupBox1.Controls.Add(this.i_NeverRadioButton);
      this.groupBox1.Controls.Add(this.i_AllwaysRadioButton);
      this.groupBox1.Controls.Add(this.i_RandomTestTextBox);
      this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.groupBox1.Location = new System.Drawing.Point(0, 0);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(128, 92);
      this.groupBox1.TabIndex = 33;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Dokumentprüfung";
      // 
      // label1
      // 
      this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.label1.Location = new System.Drawing.Point(108, 68);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(16, 16);
      this.label1.TabIndex = 36;
      this.label1.Text = "%";
      // 
      // i_RandomRadioButton
      // 
      this.i_RandomRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.i_RandomRadioButton.Location = new System.Drawing.Point(8, 64);
      this.i_RandomRadioButton.Name = "i_RandomRadioButton";
      this.i_RandomRadioButton.Size = new System.Drawing.Size(60, 24);
      this.i_RandomRadioButton.TabIndex = 6;
      this.i_RandomRadioButton.Text = "Zufällig";
      this.i_RandomRadioButton.CheckedChanged += new System.EventHandler(this.i_RandomRadioButton_CheckedChanged);
      // 
      // i_NeverRadioButton
      // 
      this.i_NeverRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.i_NeverRadioButton.Location = new System.Drawing.Point(8, 40);
      this.i_NeverRadioButton.Name = "i_NeverRadioButton";
      this.i_NeverRadioButton.Size = new System.Drawing.Size(56, 24);
      this.i_NeverRadioButton.TabIndex = 4;
      this.i_NeverRadioButton.Text = "Nie";
      this.i_NeverRadioButton.CheckedChanged += new System.EventHandler(this.i_NeverRadioButton_CheckedChanged);
      // 
      // i_AllwaysRadioButton
      // 
      this.i_AllwaysRadioButton.Checked = true;
      this.i_AllwaysRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.i_AllwaysRadioButton.Location = new System.Drawing.Point(8, 16);
      this.i_AllwaysRadioButton.Name = "i_AllwaysRadioButton";
      this.i_AllwaysRadioButton.Size = new System.Drawing.Size(56, 24);
      this.i_AllwaysRadioButton.TabIndex = 2;
      this.i_AllwaysRadioButton.TabStop = true;
      this.i_AllwaysRadioButton.Text = "Immer";
      this.i_AllwaysRadioButton.CheckedChanged += new System.EventHandler(this.i_AllwaysRadioButton_CheckedChanged);
      // 
      // CardLimitsControl
      // 
      this.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.Controls.Add(this.groupBox1);
      this.Name = "CardLimitsControl";
      this.Size = new System.Drawing.Size(128, 92);
      this.groupBox1.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion

		#region Properties
    internal double RandomTestPercentage
    {
      get 
      {
        try
        {
          // Parsing uses the current culture, so under a German locale "4,5" gives 4.5; this
          // getter does no range check, which only the Validating handler enforces.
          return Convert.ToDouble(i_RandomTestTextBox.Text);
        }
        catch
        {
          // Any parse failure, including empty text, gives 100, the same value the "Immer" choice
          // writes.
          return(100.0);
        }
      }
      set
      {
        i_RandomTestTextBox.Text = Convert.ToString( value );
      }
    }

		#endregion

		private void i_RandomTestTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
      try
      {
        double d = Convert.ToDouble(i_RandomTestTextBox.Text);
        // Throwing here sends out-of-range values down the same catch path as parse errors, so
        // both get one message and e.Cancel, which keeps focus in the box.
        if ((d<0.0)||(d>100.0))
          throw(new Exception("Das ist zu viel - oder zu wenig"));
      }
      catch
      {
        MessageBox.Show("Sie dürfen nur Zahlen eingeben zwischen 0 und 100 eingeben! (auch gebrochene Zahlen sind erlaubt - z.B. 4,5)");
        e.Cancel = true;
      }
		}

    private void i_AllwaysRadioButton_CheckedChanged(object sender, System.EventArgs e)
    {
      UpdateControl();
    }

    private void i_NeverRadioButton_CheckedChanged(object sender, System.EventArgs e)
    {
      UpdateControl();
    }

    private void i_RandomRadioButton_CheckedChanged(object sender, System.EventArgs e)
    {
      UpdateControl();
    }

    private void UpdateControl()
    {
      if (i_AllwaysRadioButton.Checked)
      {
        i_RandomTestTextBox.Text ="100";
      }
      else if (i_NeverRadioButton.Checked)
      {
        i_RandomTestTextBox.Text ="0";
      }
      // For "Zufällig" the box keeps its previous text, such as the 100 or 0 written by the
      // earlier choice, as the starting value.
      i_RandomTestTextBox.Enabled = i_RandomRadioButton.Checked;
    }
  }
}
