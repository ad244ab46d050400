/*
 * Lets the user unlock a card in a card reader by PIN and turns the result into data for the
 * caller. Initialize fills the certificate view, the reader caption and the fault counter, and
 * stores the RSA public key from a PinSession. Digits come from the embedded PinPadControl: its
 * PinChanged event enables the unlock button, and its EnterPressed event runs the same check as
 * that button. When no signer is set, the check stores the typed PIN for VerifyPinResponse; for an
 * XiPcscSigner, it asks the signer to verify. It then raises OkayClicked or shows an error.
 * Initialize must run before VerifyPinResponse, which needs the stored key.
 */
namespace AlleLio.Cryptography.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using AlleLio.Cryptography;
    using AlleLio.Cryptography.Remote;
    using AlleLio.Controls;
    using AlleLio.Cryptography.SmartCard.PcSc;

    /// <summary>
    /// Eine PinControl wird zur PinEingabe benutzt. Bei einer Falscheingabe wird ein neuer 
    /// Versuch zugelassen.
    /// </summary>
    public class PinControl : OkayCancelControl
    {
        /// <summary>
        /// Required Variables
        /// </summary>
        private Button i_OkayButton;
        private Button i_CancelButton;
        private Label i_PossibleFaultsCountLabel;
        private Label i_FaultLabel;
        private GroupBox i_SCReaderGroupBox;
        private CertificateControl i_CertificateControl;
        private CheckBox i_VerifiedCheckBox;
        private Container components = null;
        /// <summary>
        /// Card signer used by the unlock check; while it is null the PIN is only stored, not
        /// verified here.
        /// </summary>
        private IXiPcscCtapiSigner i_Signer;
        /// <summary>
        /// When true, the unlock handler raises CancelClicked before running its normal check.
        /// </summary>
        private bool i_Errors = false;
        private bool i_Initialized = false;
        /// <summary>
        /// RSA public key taken from Initialize; VerifyPinResponse encrypts with it.
        /// </summary>
        private TLVNode i_PublicKey = null;
        /// <summary>
        /// Hold the random padding strings built by the most recent VerifyPinResponse read.
        /// </summary>
        private string i_Garbage1 = string.Empty;
        private string i_Garbage2 = string.Empty;
        private PinPadControl i_PinPadControl;
        private VerificationPeriodControl i_VerificationPeriodControl;
        private Button i_UseCtapiButton;
        /// <summary>
        /// Typed PIN, set only by the unlock handler when no signer is present; VerifyPinResponse
        /// throws while it is null.
        /// </summary>
        private string i_Pin;

        /// <summary>
        /// Public constructor
        /// </summary>
        public PinControl()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            //
            // Pinpad
            //
            i_PinPadControl.EnterPressed += i_PinPadControl_EnterPressed;
            i_PinPadControl.PinChanged += i_PinPadControl_PinChanged;

            //
            // Signierung per PC/SC zulassen
            //
            i_UseCtapiButton.Visible = true;
        }

        internal void Initialize(PinSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            i_CertificateControl.Initialize(session.Certificate);
            i_SCReaderGroupBox.Text = session.ReaderName;
            i_PublicKey = session.PublicKey;
            // Shows the session's remaining-attempt count; after a rejected PIN the unlock handler
            // overwrites it with the signer's count.
            i_PossibleFaultsCountLabel.Text = session.PossibleFaultsCount;
        }

        /// <summary>
        /// Builds a fresh encrypted answer on each read: an ASN.1 sequence of padding, PIN,
        /// remaining operations, remaining time in ticks and padding, encrypted with the stored
        /// public key. Errors are logged and rethrown.
        /// </summary>
        public byte[] VerifyPinResponse
        {
            get
            {
                if (i_Pin == null)
                {
                    throw new Exception("Pin is empty");
                }

                try
                {

                    // Each padding string joins a new GUID and a random double, in opposite order
                    // for the two, so the encoded sequence differs between reads even for the same
                    // PIN and period values.
                    AsnGeneralString garbage1 =
                        new AsnGeneralString(i_Garbage1 = Guid.NewGuid().ToString() + new Random().NextDouble());

                    AsnGeneralString garbage2 =
                        new AsnGeneralString(i_Garbage2 = new Random().NextDouble() + Guid.NewGuid().ToString());

                    AsnGeneralString pin = new AsnGeneralString(i_Pin);
                    TLVNode operationsLeft;
                    // Non-negative counts are sent as an integer; a negative one becomes a boolean
                    // that is true only for -2. Example: 5 gives AsnInteger(5), -2 gives
                    // AsnBoolean(true), -1 gives AsnBoolean(false).
                    if (i_VerificationPeriodControl.OperationsLeft >= 0)
                    {
                        operationsLeft = new AsnInteger(i_VerificationPeriodControl.OperationsLeft);
                    }
                    else
                    {
                        operationsLeft =
                            new AsnBoolean(i_VerificationPeriodControl.OperationsLeft == -2);
                    }

                    // TimeSpan ticks are 100-nanosecond units, so one minute is sent as 600000000.
                    AsnInteger timeLeft = new AsnInteger(i_VerificationPeriodControl.TimeLeft.Ticks);

                    TLVNode sequence = new AsnSequence(new TLVNode[] {garbage1, pin, operationsLeft, timeLeft, garbage2});

                    byte[] encryptedPinSequence = RsaProvider.Encrypt(sequence.Binary, i_PublicKey);
                    EventLogger.WriteInfo("VerifyPinResponse erzeugt.");

                    return encryptedPinSequence;
                }
                catch (Exception ex)
                {
                    EventLogger.WriteError("Fehler bei der Erstellung des VerifyPinResponse", ex);
                    throw;
                }
            }
        }
        /// <summary>
        /// Überprüft die Eingabe der Pin. Bei Übereinstimmung wird OkayClicked ausgelöst, ansonsten wird
        /// ein Fehlerdialog angezeigt.
        /// </summary>
        private void i_OkayButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (i_Errors)
                {
                    InvokeCancelClicked();
                }

                bool verifyPin = false;
                //
                // Pruefen der Eingabe durch beliebiges Eingabegeraet
                //
                if (i_Signer == null)
                {
                    // No signer: the typed text is kept for VerifyPinResponse and accepted without
                    // a local check.
                    i_Pin = i_PinPadControl.Text;
                    verifyPin = true;
                }
                else if (i_Signer is XiPcscSigner)
                {
                    //
                    // Pruefen der Eingabe am Pinpad
                    //
                    if (sender is bool)
                    {
                        // A boxed bool sender comes only from the pad button handler; the signer
                        // then verifies an entry made at the reader, with no PIN text passed.
                        if (((XiPcscSigner)i_Signer).VerifyPassword(1, i_VerificationPeriodControl.OperationsLeft,
                            i_VerificationPeriodControl.TimeLeft))
                        {
                            verifyPin = true;
                        }
                    }
                    //
                    // Pruefen der Eingabe am Eingabegeraet
                    //
                    else
                    {
                        // Otherwise the call came from the unlock button or Enter, so the typed
                        // text goes to the signer. A signer of any other type leaves verifyPin
                        // false.
                        if (((XiPcscSigner)i_Signer).VerifyPassword(i_PinPadControl.Text, 1,
                            i_VerificationPeriodControl.OperationsLeft, i_VerificationPeriodControl.TimeLeft) == true)
                        {
                            verifyPin = true;
                        }
                    }
                }

                if (verifyPin)
                    {
                        InvokeOkayClicked();
                    }
                    else
                    {
                        MessageBox.Show("Die Pin ist nicht korrekt!", "Fehler bei der Pineingabe", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        // Refreshes the remaining-attempt display from the signer after a rejected
                        // PIN.
                        i_PossibleFaultsCountLabel.Text = i_Signer.PossibleFaultsCount.ToString();
                    }
            }
            catch (Exception ex)
            {
                // Any exception from the check is shown to the user rather than rethrown.
                MessageBox.Show(this, "Fehler bei der Pineingabe! " + EventLogger.GetErrorMessage(ex), AppManager.ApplicationName);
            }
        }

        private void i_CancelButton_Click(object sender, EventArgs e)
        {
            InvokeCancelClicked();
        }

        private void i_UseCtapiButton_Click(object sender, EventArgs e)
        {
            // Passes true as sender so the shared handler takes the reader-pad path.
            i_OkayButton_Click(true, e);
        }

        private void i_PinPadControl_EnterPressed(object sender, EventArgs e)
        {
            // Forwards the pin pad as sender, which is not a bool, so the typed text is the one
            // verified.
            i_OkayButton_Click(sender, e);
        }

        private void i_PinPadControl_PinChanged(object sender, EventArgs e)
        {
            // Unlock stays disabled, as the designer sets it, until at least one character is
            // entered; clearing the text disables it again.
            i_OkayButton.Enabled = i_PinPadControl.Text != null && i_PinPadControl.Text.Length > 0;
        }

		public bool Initialized
		{
			get { return i_Initialized; }
		}

		#region Component Designer generated code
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

        #region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
		{
			this.i_OkayButton = new System.Windows.Forms.Button();
			this.i_CancelButton = new System.Windows.Forms.Button();
			this.i_FaultLabel = new System.Windows.Forms.Label();
			this.i_PossibleFaultsCountLabel = new System.Windows.Forms.Label();
			this.i_SCReaderGroupBox = new System.Windows.Forms.GroupBox();
			this.i_VerificationPeriodControl = new VerificationPeriodControl();
			this.i_PinPadControl = new PinPadControl();
			this.i_CertificateControl = new CertificateControl();
			this.i_VerifiedCheckBox = new System.Windows.Forms.CheckBox();
            this.i_UseCtapiButton = new System.Windows.Forms.Button();
            this.i_SCReaderGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// i_OkayButton
			// 
            this.i_OkayButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.i_OkayButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.i_OkayButton.Enabled = false;
			this.i_OkayButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_OkayButton.Location = new System.Drawing.Point(272, 464);
			this.i_OkayButton.Name = "i_OkayButton";
			this.i_OkayButton.Size = new System.Drawing.Size(75, 23);
			this.i_OkayButton.TabIndex = 20;
			this.i_OkayButton.Text = "Freischalten";
			this.i_OkayButton.Click += new System.EventHandler(this.i_OkayButton_Click);
			// 
			// i_CancelButton
			// 
            this.i_CancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.i_CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.i_CancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_CancelButton.Location = new System.Drawing.Point(353, 464);
			this.i_CancelButton.Name = "i_CancelButton";
			this.i_CancelButton.Size = new System.Drawing.Size(79, 23);
			this.i_CancelButton.TabIndex = 25;
			this.i_CancelButton.Text = "Abbrechen";
			this.i_CancelButton.Click += new System.EventHandler(this.i_CancelButton_Click);
			// 
			// i_FaultLabel
			// 
            this.i_FaultLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.i_FaultLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_FaultLabel.Location = new System.Drawing.Point(140, 440);
			this.i_FaultLabel.Name = "i_FaultLabel";
			this.i_FaultLabel.Size = new System.Drawing.Size(122, 18);
			this.i_FaultLabel.TabIndex = 7;
			this.i_FaultLabel.Text = "Mögliche Fehlversuche:";
			// 
			// i_PossibleFaultsCountLabel
			// 
            this.i_PossibleFaultsCountLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.i_PossibleFaultsCountLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_PossibleFaultsCountLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.i_PossibleFaultsCountLabel.Location = new System.Drawing.Point(268, 440);
			this.i_PossibleFaultsCountLabel.Name = "i_PossibleFaultsCountLabel";
			this.i_PossibleFaultsCountLabel.Size = new System.Drawing.Size(47, 18);
			this.i_PossibleFaultsCountLabel.TabIndex = 8;
			this.i_PossibleFaultsCountLabel.Text = "3";
			// 
			// i_SCReaderGroupBox
			// 
            this.i_SCReaderGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.i_SCReaderGroupBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.i_SCReaderGroupBox.Controls.Add(this.i_VerificationPeriodControl);
			this.i_SCReaderGroupBox.Controls.Add(this.i_PinPadControl);
			this.i_SCReaderGroupBox.Controls.Add(this.i_CertificateControl);
			this.i_SCReaderGroupBox.Controls.Add(this.i_FaultLabel);
			this.i_SCReaderGroupBox.Controls.Add(this.i_PossibleFaultsCountLabel);
			this.i_SCReaderGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_SCReaderGroupBox.Location = new System.Drawing.Point(0, 0);
			this.i_SCReaderGroupBox.Name = "i_SCReaderGroupBox";
			this.i_SCReaderGroupBox.Size = new System.Drawing.Size(436, 460);
			this.i_SCReaderGroupBox.TabIndex = 9;
			this.i_SCReaderGroupBox.TabStop = false;
			this.i_SCReaderGroupBox.Text = "Kartenleser: Cherry G888 ";
			// 
			// i_VerificationPeriodControl
			// 
            this.i_VerificationPeriodControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.i_VerificationPeriodControl.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.i_VerificationPeriodControl.Location = new System.Drawing.Point(142, 340);
			this.i_VerificationPeriodControl.Name = "i_VerificationPeriodControl";
			this.i_VerificationPeriodControl.Size = new System.Drawing.Size(173, 96);
			this.i_VerificationPeriodControl.TabIndex = 12;
			// 
			// i_PinPadControl
			// 
            this.i_PinPadControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.i_PinPadControl.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.i_PinPadControl.Location = new System.Drawing.Point(4, 340);
			this.i_PinPadControl.Name = "i_PinPadControl";
			this.i_PinPadControl.Size = new System.Drawing.Size(132, 116);
			this.i_PinPadControl.TabIndex = 5;
			// 
			// i_CertificateControl
			// 
            this.i_CertificateControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.i_CertificateControl.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.i_CertificateControl.Location = new System.Drawing.Point(4, 16);
			this.i_CertificateControl.Name = "i_CertificateControl";
			this.i_CertificateControl.Size = new System.Drawing.Size(428, 320);
			this.i_CertificateControl.TabIndex = 45;
			// 
			// i_VerifiedCheckBox
			// 
            this.i_VerifiedCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.i_VerifiedCheckBox.Enabled = false;
			this.i_VerifiedCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.i_VerifiedCheckBox.Location = new System.Drawing.Point(8, 464);
			this.i_VerifiedCheckBox.Name = "i_VerifiedCheckBox";
			this.i_VerifiedCheckBox.Size = new System.Drawing.Size(96, 24);
			this.i_VerifiedCheckBox.TabIndex = 30;
			this.i_VerifiedCheckBox.Text = "freigeschaltet";
			this.i_VerifiedCheckBox.Visible = false;
			// 
            // i_UseCtapiButton
            // 
            this.i_UseCtapiButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.i_UseCtapiButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.i_UseCtapiButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.i_UseCtapiButton.Location = new System.Drawing.Point(154, 464);
            this.i_UseCtapiButton.Name = "i_UseCtapiButton";
            this.i_UseCtapiButton.Size = new System.Drawing.Size(112, 23);
            this.i_UseCtapiButton.TabIndex = 19;
            this.i_UseCtapiButton.Text = "Am Pinpad eingeben";
            this.i_UseCtapiButton.Visible = false;
            this.i_UseCtapiButton.Click += new System.EventHandler(this.i_UseCtapiButton_Click);
            // 
			// PinControl
			// 
			this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.i_UseCtapiButton);
            this.Controls.Add(this.i_VerifiedCheckBox);
			this.Controls.Add(this.i_SCReaderGroupBox);
			this.Controls.Add(this.i_CancelButton);
			this.Controls.Add(this.i_OkayButton);
			this.Name = "PinControl";
			this.Size = new System.Drawing.Size(436, 492);
			this.i_SCReaderGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
    }
}
