namespace AlleLio.Cryptography.SmartCard.PcSc {
    using System;
    using System.IO;

    using AlleLio.Security;
    using AlleLio.Cryptography;
    using AlleLio.Cryptography.RSA;
    using AlleLio.Cryptography.SmartCard;
    using AlleLio.Cryptography.SmartCard.Ctapi;
    using AlleLio.Base;

    /// <summary>
    /// Summary description for XiCtapiSeccosProvider.
    /// </summary>
    public class XiCtapiSeccosProvider : XiCtapiSigner {
        #region Constructors

        /// <summary>
        /// New instance for seccos provider.
        /// </summary>
        /// <param name="reader">The CTAPI reader with the card.</param>
        public XiCtapiSeccosProvider(CtapiReader reader)
            : base() {
            // Reads the certificate straight away, so a card that cannot be read fails at
            // construction.
            if (reader == null) {
                throw new ArgumentNullException("reader");
            }

            this.i_CtapiReader = reader;

            //
            // Reading the certificate data.
            //
            this.i_OwnCertificate = ReadCertificate();
        }

        #endregion

        #region Protected implementation

        /// <summary>
        /// Verify PIN by reading out the status word.
        /// </summary>
        internal override bool VerifyPassword(double randomTestValue, long operationsLeft, TimeSpan timeLeft) {
            // Verifies the PIN entered at the terminal keypad with a fixed command. The pad of F
            // bytes takes the keypad digits, so no PIN passes through this code.
            lock (this) {
                try {
                    //
                    // Prepare the card for using it with the current SigG applet.
                    // Activate the SigG applet.
                    this.TryToInitialize();

                    byte[] TheResult = i_CtapiReader.Send(XiBinary.FromHexString("00A4040C06D27600006601"));

                    if (!IsSuccess(TheResult)) {
                        throw new Exception("Auswahl der SigG Applikation fehlgeschlagen.");
                    }

                    // Reads the record of file 0016 before the PIN is entered. These responses are
                    // not checked.
                    TheResult = i_CtapiReader.Send(XiBinary.FromHexString("00A4020002001600"));

                    TheResult = i_CtapiReader.Send(XiBinary.FromHexString("00B2010400"));

                    // On a rejected PIN this returns false and keeps the previous state.
                    // Exceptions clear the budget below.
                    TheResult = i_CtapiReader.Data(true, XiBinary.FromHexString("2018010014800120520F0007002000810826FFFFFFFFFFFFFF"));

                    if (TheResult.Length != 2 || TheResult[0] != 0x90 || TheResult[1] != 0x00) {
                        return false;
                    }

                    this.i_RandomTestValue = randomTestValue;

                    if (operationsLeft == -2) {
                        // -2 means a time limit. The deadline is stored in TickCount ms, as on the
                        // PC/SC path.
                        this.i_OperationsUntil = Environment.TickCount + timeLeft.Ticks / 10000;
                    }
                    else {
                        this.i_OperationsUntil = 0;
                    }

                    this.i_OperationsLeft = operationsLeft;

                    return PinVerificationValid;
                }
                catch (Exception ex) {
                    this.i_OperationsLeft = 0;

                    throw ex;
                }
            }
        }

        /// <summary>
        /// Get the count of authorization faults.
        /// </summary>
        public override int PossibleFaultsCount {
            get {
                try {
                    //
                    // Prepare the card for using it with the current SigG applet.
                    // Activate the SigG applet.
                    this.TryToInitialize();

                    // Same sequence as over PC/SC. The second byte of the 4-byte record holds the
                    // remaining attempts.
                    byte[] TheResult = i_CtapiReader.Send(XiBinary.FromHexString("00A4040006D27600006601FF"));

                    TheResult = i_CtapiReader.Send(XiBinary.FromHexString("00A4020002001600"));

                    if (TheResult.Length < 2 || TheResult[TheResult.Length - 2] != 0x90 || TheResult[TheResult.Length - 1] != 0x00) {
                        throw new ApplicationException("Die Anzahl der möglichen Fehlversuche konnte nicht ermittelt werden. Fehlercode: " + XiBinary.ToHexString(TheResult));
                    }

                    TheResult = i_CtapiReader.Send(XiBinary.FromHexString("00B2010400"));

                    if (TheResult.Length != 4) {
                        throw new ApplicationException("Die Anzahl der möglichen Fehlversuche konnte nicht ermittelt werden. Fehlercode: " + XiBinary.ToHexString(TheResult));
                    }

                    return TheResult[1];
                }
                catch (Exception Exc) {
                    throw Exc;
                }
            }
        }

        /// <summary>
        /// Read the certificate from the SECCOS card.
        /// </summary>
        internal override Certificate ReadCertificate() {
            try {
                // The card-terminal reader may have been closed after the probe, so it is reopened
                // before the first command.
                if (!this.i_CtapiReader.Initialized) {
                    this.i_CtapiReader.ReInit();
                }

                byte[] TheResult = i_CtapiReader.Send(XiBinary.FromHexString("00A4040C06D27600006601"));

                if (!IsSuccess(TheResult)) {
                    throw new Exception("Auswahl der SigG Applikation fehlgeschlagen.");
                }

                TheResult = i_CtapiReader.Send(XiBinary.FromHexString("00A4020C02C000"));

                //
                // Choosen card data file C000 - Signature certificate.
                //
                if (!IsSuccess(TheResult)) {
                    throw new Exception("Auswahl der Zertifikatsdatei fehlgeschlagen.");
                }

                //
                // Preparing array with the command.
                //
                MemoryStream iReadStream = new MemoryStream();

                //
                // Beginning with offset 0.
                //
                int i = 0;

                // Chunked read of file C000 in steps of 255 bytes. It stops after a short chunk or
                // an end-of-file status.
                do {
                    //
                    // Command construct.
                    //
                    byte[] TheCurrentCommand = XiBinary.FromHexString("00B0" + Convert.ToString(i, 16).PadLeft(4, '0') + "FF");

                    TheResult = i_CtapiReader.Send(TheCurrentCommand);

                    //
                    // Write the result buffer to the stream. Do not
                    // write the two byte return value.
                    iReadStream.Write(TheResult, 0, TheResult.Length - 2);

                    //
                    // Increase read pointer.
                    //
                    i += 255;

                    //
                    // We ask one extra buffer if the last one was assigned complately like
                    // 4. 90 0
                    //    90 0
                    //    90 0  <================ One extra buffer read.
                } while (TheResult.Length == 257 && (TheResult[255] == 0x90 && TheResult[256] == 0x0));

                if (TheResult == null || TheResult.Length < 2) {
                    throw new Exception("Übertragungsfehler beim Einlesen des Zertifkates.");
                }
                else {
                    byte SW1 = TheResult[TheResult.Length - 2];

                    byte SW2 = TheResult[TheResult.Length - 1];

                    //
                    // Checking if we have a successful termination at the end. These are
                    // valid exit cases:
                    // 90 00 - Command was successfull.
                    // 62 82 - End of file reached.
                    //
                    if ((SW1 != 0x90 || SW2 != 0x00) &&
                        (SW1 != 0x62 || SW2 != 0x82)) {
                        throw new Exception("Übertragungsfehler beim Einlesen des Zertifikates.");
                    }
                }

                //
                // Reading the stream of binary data.
                //
                byte[] CertBytes = iReadStream.ToArray();

                //
                // Closing the read stream.
                //
                iReadStream.Close();

                //
                // Try to decode as ASN encoded data object, which
                // distinguishes between signature and non-signature
                // certificate.
                //
                TLVNode Node = TLVNode.Create(CertBytes);

                //
                // Trying to find out if we have readed a signature or
                // a non-signature certificate.
                //
                if (Node.ChildCount == 2 && Node.ChildNodes[0] is AsnObjectIdentifier) {
                    //
                    // Testing the known object identifier against the identifier
                    // which were using commonly.
                    //
                    if (((AsnObjectIdentifier)Node.ChildNodes[0]).OidString.CompareTo("2.5.4.36") == 0) {
                        return new Certificate(Node.ChildNodes[1]);
                    }
                    else {
                        throw new Exception("Unbekannte ASN - Struktur. Das Zertifikat wurde nicht gefunden.");
                    }
                }
                else {
                    //
                    // No ASN encoding certificate - readed. Return the readed certificate.
                    //
                    return new Certificate(CertBytes);
                }
            }
            catch (Exception ex) {
                throw new Exception("Das Zertifikat konnte nicht gelesen werden.", ex);
            }
        }

        /// <summary>
        /// Sign a hash with the CTAPI Seccos provider.
        /// </summary>
        /// <param name="hash">Hashdata for signing process.</param>
        /// <param name="hashMethod">Used hashmethod.</param>
        /// <returns>Signed hash data.</returns>
        internal override byte[] SignHash(byte[] hash, string hashMethod) {
            // Unlike the PC/SC path, this runs without a transaction and does not re-verify after
            // ResetICC. The caller's operation budget is updated by the PC/SC provider.
            lock (this) {
                try {
                    //
                    // Prepare the card for using it with the current SigG applet.
                    // Activate the SigG applet.
                    this.TryToInitialize();


                    //
                    // At first verify if we need to access the card in a trusted way.
                    this.PinCount();

                    string TheHashCommand;

                    string TheIDOString = "9014";

                    byte[] TheResult;

                    switch (XiHashAlgorithm.DefaultHashAlgorithm) {
                        case HashAlgorithm.Sha1:
                            TheResult = i_CtapiReader.Send(XiBinary.FromHexString("002241AA03800110"));
                            break;

                        case HashAlgorithm.RipeMd160:
                            TheResult = i_CtapiReader.Send(XiBinary.FromHexString("002241AA03800120"));
                            break;

                        case HashAlgorithm.Sha256:
                            TheResult = i_CtapiReader.Send(XiBinary.FromHexString("002241AA03800140"));
                            TheIDOString = "9020";
                            break;

                        default:
                            throw new NotSupportedException("Der Hashmechanismus " + XiHashAlgorithm.DefaultHashAlgorithm.ToString() + " wird vom Kartenbetriebssystem nicht unterstützt.");
                    }

                    TheHashCommand = TheIDOString + XiBinary.ToHexString(hash);

                    // Lc is the length of the tagged hash in bytes, in hex. SHA-256 gives 34
                    // bytes, so "22".
                    TheHashCommand = "002A90A0" + Convert.ToString(TheHashCommand.Length / 2, 16) + TheHashCommand;

                    TheResult = i_CtapiReader.Send(XiBinary.FromHexString(TheHashCommand));

                    if (TheResult.Length != 2 || TheResult[0] != 0x90 || TheResult[1] != 0x00) {
                        throw new ApplicationException("Die Übertragung der zu signierenden Daten ist fehlgeschlagen. Vermutlich ist das verwendete Hashverfahren von der Karte nicht unterstützt. Fehlercode: " + XiBinary.ToHexString(TheResult));
                    }

                    switch (XiHashAlgorithm.DefaultHashAlgorithm) {
                        case HashAlgorithm.Sha1:
                            TheResult = i_CtapiReader.Send(XiBinary.FromHexString("002241B603800112"));
                            break;

                        case HashAlgorithm.RipeMd160:
                            TheResult = i_CtapiReader.Send(XiBinary.FromHexString("002241B603800121"));
                            break;

                        case HashAlgorithm.Sha256:
                            TheResult = i_CtapiReader.Send(XiBinary.FromHexString("002241B603800142"));
                            break;

                        default:
                            throw new NotSupportedException("Der Hashmechanismus " + XiHashAlgorithm.DefaultHashAlgorithm.ToString() + " wird vom Kartenbetriebssystem nicht unterstützt.");
                    }                    
                    
                    TheResult = i_CtapiReader.Send(XiBinary.FromHexString("002A9E9A00"));
                    // The card is reset right after signing, whatever the result, which ends the
                    // PIN verification on the card.
                    i_CtapiReader.ResetICC();

                    // Only 2-byte error responses are rejected. Other lengths are returned with
                    // the status removed.
                    if (TheResult.Length != 218) {
                        if (TheResult.Length == 2) {
                            //
                            // Comando returned errors.
                            //
                            if (TheResult[0] == 0x65 && TheResult[1] == 0x81) {
                                throw new Exception("EEPROM failure - cells defect!");
                            }
                            else {
                                throw new Exception("Sign failed : " + XiBinary.ToHexString(TheResult));
                            }
                        }
                    }

                    byte[] Signature = new byte[TheResult.Length - 2];

                    Array.Copy(TheResult, Signature, TheResult.Length - 2);

                    return Signature;
                }
                catch {
                    throw;
                }
            }
        }
        #endregion
    }
}
