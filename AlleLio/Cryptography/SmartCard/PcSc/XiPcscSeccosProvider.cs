/*
 * Drives a SECCOS signature card through a PC/SC reader and, when possible, switches to a CTAPI
 * session for the same card. The constructor reads the certificate over PC/SC and probes for a
 * matching CTAPI reader. A PIN-less VerifyPassword then creates an XiCtapiSeccosProvider, and from
 * then on UsingCtapi is true and ReadCertificate, SignHash, PossibleFaultsCount and Verified
 * delegate to it. A PIN-based VerifyPassword first closes any CTAPI session and talks to the card
 * over PC/SC. Each access to the reader from another stack is wrapped in
 * SmartcardManager.StartUpdateReader/EndUpdateReader pairs.
 */
namespace AlleLio.Cryptography.SmartCard.PcSc {
    using System;
    using System.Text;
    using System.Threading;
    using System.IO;

    using AlleLio.Security;
    using AlleLio.Cryptography;
    using AlleLio.Cryptography.SmartCard;
    using AlleLio.Cryptography.RSA;
    using AlleLio.Cryptography.SmartCard.Ctapi;
    using AlleLio.Base;

    /// <summary>
    /// Summary of XiPcscSeccosProvider.
    /// </summary>
    public class XiPcscSeccosProvider : XiPcscSigner {
        /// <summary>
        /// Created lazily by the PIN-less VerifyPassword and cleared by CloseCtapi; its non-null
        /// state is what UsingCtapi reports.
        /// </summary>
        private XiCtapiSeccosProvider i_CtapiSigner;
        /// <summary>
        /// Last PIN that the card accepted over PC/SC, kept in memory so VerifyAgain can present it
        /// again after SignHash resets the card.
        /// </summary>
        private string i_Pin;

        /// <summary>
        /// The order matters: the certificate is read over PC/SC while the reader is still
        /// connected, because CheckCtapi needs it to find the CTAPI reader for the same card.
        /// </summary>
        public XiPcscSeccosProvider(SCardReader reader) {
            if (reader == null) {
                throw new ArgumentNullException("reader");
            }

            // Set before ReadCertificate, which sends its commands through i_Reader.
            this.i_Reader = reader;

            EventLogger.WriteInfo("Initialisierung der Smartcard im Leser " + reader.ReaderName + " mit dem Treiber für SECCOS.");
            //
            // Reading the certificate. Store it for later use
            this.i_OwnCertificate = this.ReadCertificate();
            EventLogger.WriteInfo("Im Leser " + reader.ReaderName + " befindet sich das Zertifikat: " + i_OwnCertificate.ToString());

            //
            // Trying to establish a connection over the native driver.
            //
            SmartcardManager.StartUpdateReader(reader);

            try {
                // The PC/SC connection is released with LeaveCard so the CTAPI probe can reach the
                // card without powering it down.
                i_Reader.Disconnect(SCardDisposition.LeaveCard);

                // CheckCtapi runs through SafeProcessor with the value 5000. A failure is only
                // logged as a warning, so construction still succeeds with PC/SC alone.
                AlleLio.Processing.SafeProcessor.Process(new AlleLio.Delegates.VoidEventHandler(CheckCtapi), 5000);
            }
            catch (Exception x) {
                EventLogger.WriteWarning("Die Verbindung über die CTAPI-Schnittstelle ist fehlgeschlagen.", x);
            }
            finally {
                // Tries at most 10 reconnects with 200 ms sleeps, about 2 seconds in all. With n =
                // 10, the test n-- > 0 allows 10 passes before the loop gives up silently.
                int n = 10;

                while (i_Reader != null && !i_Reader.IsConnected && n-- > 0) {
                    this.i_Reader.Reconnect();

                    System.Threading.Thread.Sleep(200);
                }

                // Closes the StartUpdateReader call made before the probe, whether the probe
                // succeeded or not.
                SmartcardManager.EndUpdateReader(reader);

                EventLogger.WriteInfo("Ctapi reader existing?" + (this.i_CtapiReader != null));
            }
        }

        /// <summary>
        /// Looks up the CTAPI reader holding the card with this certificate, then resets and closes
        /// it again. The field stays set as a marker that CTAPI is available, and VerifyPassword
        /// later opens a session through it. Any exception clears the marker, leaving PC/SC as the
        /// only path.
        /// </summary>
        private void CheckCtapi() {
            try {
                i_CtapiReader = AlleLio.Cryptography.SmartCard.Ctapi.CtapiReader.GetReader(i_OwnCertificate);
                if (i_CtapiReader != null) {
                    this.i_CtapiReader.ResetCT();
                    this.i_CtapiReader.Close();
                }
            }
            catch {
                i_CtapiReader = null;
            }
        }

        /// <summary>
        /// Re-runs PIN verification with the stored PIN, random test value and operations budget.
        /// It returns false without touching the card if the current verification is no longer
        /// valid.
        /// </summary>
        private bool VerifyAgain() {
            TimeSpan vLeft = new TimeSpan(0);
            if (PinVerificationValid) {
                // For the time-limited mode (-2), the remaining time is recomputed from the stored
                // deadline. For example, a deadline 60000 ms after the current TickCount gives u =
                // 60000, which becomes 600,000,000 ticks, or 60 seconds.
                if (this.i_OperationsLeft == -2) {
                    long u = this.i_OperationsUntil - Environment.TickCount;

                    vLeft = new TimeSpan(u * 10000);
                }
            }
            else {
                return false;
            }

            return VerifyPassword(i_Pin, i_RandomTestValue, i_OperationsLeft, vLeft);
        }

        /// <summary>
        /// PIN-less verification, performed through the CTAPI session, with the PIN entered on the
        /// terminal itself as far as this class is concerned.
        /// </summary>
        internal override bool VerifyPassword(double randomTestValue, long operationsLeft, TimeSpan timeLeft) {
            if (!IsCtapiReady) {
                return false;
            }

            // The CTAPI signer is built only once. Its constructor reads the certificate over
            // CTAPI, so PC/SC is disconnected with LeaveCard first, inside a Start/EndUpdateReader
            // pair.
            if (i_CtapiSigner == null) {
                try {
                    SmartcardManager.StartUpdateReader(i_Reader);

                    this.i_Reader.Disconnect(SCardDisposition.LeaveCard);

                    i_CtapiSigner = new XiCtapiSeccosProvider(i_CtapiReader);
                }
                catch {
                    throw;
                }
                finally {
                    SmartcardManager.EndUpdateReader(this.i_Reader);
                }
            }

            if (i_CtapiSigner != null) {
                // After delegating, UpdateOperationsLeft copies the signer's operation counters
                // into this instance, so the PC/SC-side checks see the same state.
                bool u = i_CtapiSigner.VerifyPassword(randomTestValue, operationsLeft, timeLeft);

                UpdateOperationsLeft(i_CtapiSigner);

                return u;
            }
            else {
                throw new Exception("Die Smartcard konnte nicht über das Card Terminal Interface freigeschaltet werden.");
            }
        }

        // Prüft den Pin der Seccos-Applikation
        internal override bool VerifyPassword(string pin, double randomTestValue, long operationsLeft, TimeSpan timeLeft) {
            // A null or empty PIN selects the CTAPI path. Any other PIN goes to the PC/SC path
            // below.
            lock (this) {
                bool iCTAPI = string.IsNullOrEmpty(pin);

                // CTAPI is only attempted when the constructor's probe found a reader; otherwise
                // the caller gets a PinVerificationFailedException.
                if (iCTAPI && i_CtapiReader != null) {
                    return VerifyPassword(randomTestValue, operationsLeft, timeLeft);
                }
                else if (iCTAPI) {
                    throw new AlleLio.Cryptography.Exceptions.PinVerificationFailedException("CTAPI Treiber sind nicht installiert.");
                }
                else {
                    //
                    // Einen älteren CTAPI Header schließen.

                    this.CloseCtapi();

                    // The CTAPI session is closed just before this, so the following commands run
                    // over the reconnected PC/SC handle.
                    try {
                        //
                        // Some initial checks.

                        if (pin == null || pin.Length > 12 || pin.Length < 4) {
                            // Only 4 to 12 characters are accepted here; whether each one is a
                            // digit is checked while building the PIN block.
                            throw new ApplicationException("Die PIN muss aus 4 - 12 Ziffern bestehen.");
                        }

                        //
                        // Preparing the card for further access.
                        this.TryToInitialize();

                        // Each reply in the fixed command sequence below overwrites TheResult.
                        // None of them is checked, and only the reply to the final verify command
                        // decides the outcome.
                        byte[] TheResult;

                        i_Reader.Transmit(XiBinary.FromHexString("00A4040006D27600006601FF"), out TheResult);

                        i_Reader.Transmit(XiBinary.FromHexString("00A4020002001000"), out TheResult);

                        i_Reader.Transmit(XiBinary.FromHexString("00B2010400"), out TheResult);

                        i_Reader.Transmit(XiBinary.FromHexString("00A4020002001200"), out TheResult);

                        i_Reader.Transmit(XiBinary.FromHexString("00B2010400"), out TheResult);

                        i_Reader.Transmit(XiBinary.FromHexString("00A4020002001300"), out TheResult);

                        i_Reader.Transmit(XiBinary.FromHexString("00B2010400"), out TheResult);

                        i_Reader.Transmit(XiBinary.FromHexString("00A4020002001500"), out TheResult);

                        i_Reader.Transmit(XiBinary.FromHexString("00B2010400"), out TheResult);

                        i_Reader.Transmit(XiBinary.FromHexString("00A4020002001600"), out TheResult);

                        i_Reader.Transmit(XiBinary.FromHexString("00B2010400"), out TheResult);

                        //
                        // Building the PIN string.
                        StringBuilder iPinBuilder = new StringBuilder(Convert.ToString(pin.Length, 16));

                        // Builds a 15-character hex block: one hex digit for the PIN length, then
                        // the digits padded with 'F' up to 14 positions. For example, "1234"
                        // becomes "41234FFFFFFFFFF", and a 12-digit PIN starts with "c".
                        for (int i = 1; i <= 14; i++) {
                            if (i > pin.Length) {
                                iPinBuilder.Append('F');
                            }
                            else {
                                if (pin[i - 1] >= '0' && pin[i - 1] <= '9') {
                                    iPinBuilder.Append(pin[i - 1]);
                                }
                                else {
                                    throw new ApplicationException("Es werden nur PIN erlaubt, die ausschließlich aus Ziffern bestehen.");
                                }
                            }
                        }

                        // The padded block is appended to a fixed command prefix. Any reply other
                        // than exactly 90 00 counts as a rejected PIN.
                        i_Reader.Transmit(XiBinary.FromHexString("00200081082" + iPinBuilder.ToString()), out TheResult);

                        //
                        // Error handling.
                        if (TheResult.Length != 2 || TheResult[0] != 0x90 || TheResult[1] != 0x00) {
                            // A rejected PIN leaves i_Pin, the random test value and the operation
                            // counters as they were.
                            return false;
                        }

                        //
                        // Correct return code - Updating state information.
                        this.i_RandomTestValue = randomTestValue;

                        // Stored only after the card accepted it, for later use by VerifyAgain.
                        i_Pin = pin;

                        // With operationsLeft == -2, timeLeft becomes an absolute deadline in
                        // TickCount milliseconds (Ticks / 10000). For example, 30 seconds gives
                        // TickCount + 30000. Any other value clears the deadline.
                        if (operationsLeft == -2) {
                            this.i_OperationsUntil = Environment.TickCount + timeLeft.Ticks / 10000;
                        }
                        else {
                            this.i_OperationsUntil = 0;
                        }

                        this.i_OperationsLeft = operationsLeft;

                        //
                        // Everything all right, return true.
                        return PinVerificationValid;
                    }
                    catch (TimeoutException ex) {
                        // A transmit timeout resets the card before rethrowing, so the next call
                        // starts from a fresh connection.
                        EventLogger.WriteError("Die Smartcard '" + Certificate.ToString() + "' im Kartenleser '" + this.i_Reader.ReaderName + "' funktioniert nicht mehr. Sie wird zurückgesetzt.");

                        i_Reader.Reset();

                        throw;
                    }
                    catch (Exception ex) {
                        EventLogger.WriteError("Smartcard communication exception " + ex.ToString());
                        // Any other failure zeroes the remaining operations, which ends the
                        // current authorisation before the exception is rethrown.
                        this.i_OperationsLeft = 0;

                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Get the number of possible authorization faults.
        /// </summary>
        public override int PossibleFaultsCount {
            // Returns a retry counter from the card, read either through the CTAPI signer or over
            // PC/SC.
            get {
                //
                // If we are using CTAPI, then we need to 
                // return the value from the CTAPI session.
                if (this.UsingCtapi) {
                    return i_CtapiSigner.PossibleFaultsCount;
                }

                //
                // Locking the synchronization object this operation
                // to avoid parallel code execution.
                lock (this) {
                    try {
                        //
                        // Verify the card has been initialized correctly.
                        this.TryToInitialize();

                        byte[] TheResult;

                        // The reply to the first select is not checked; only the second select's
                        // status word is tested.
                        this.i_Reader.Transmit(XiBinary.FromHexString("00A4040006D27600006601FF"), out TheResult);

                        this.i_Reader.Transmit(XiBinary.FromHexString("00A4020002001600"), out TheResult);

                        // The status word is taken from the last two bytes of the reply, so a
                        // reply with data still passes when it ends with 90 00.
                        if (TheResult.Length < 2 || TheResult[TheResult.Length - 2] != 0x90 || TheResult[TheResult.Length - 1] != 0x00) {
                            throw new ApplicationException("Die Anzahl der möglichen Fehlversuche konnte nicht ermittelt werden. Fehlercode: " + XiBinary.ToHexString(TheResult));
                        }

                        this.i_Reader.Transmit(XiBinary.FromHexString("00B2010400"), out TheResult);

                        // Exactly 4 bytes are expected, two data bytes plus the status word. The
                        // second data byte is returned as the count.
                        if (TheResult.Length != 4) {
                            throw new ApplicationException("Die Anzahl der möglichen Fehlversuche konnte nicht ermittelt werden. Fehlercode: " + XiBinary.ToHexString(TheResult));
                        }

                        return TheResult[1];
                    }
                    catch (TimeoutException te) {
                        // As in VerifyPassword, a timeout resets the card and rethrows the same
                        // exception.
                        EventLogger.WriteError("Die Smartcard '" + Certificate.ToString() + "' im Kartenleser '" + this.i_Reader.ReaderName + "' funktioniert nicht mehr. Sie wird zurückgesetzt.");
                        i_Reader.Reset();

                        throw; 
                    }
                    catch (Exception Exc) {
                        throw Exc;
                    }
                }
            }
        }

        /// <summary>
        /// Liefert das Zertifikat
        /// </summary>
        /// <returns></returns>
        internal override Certificate ReadCertificate() {
            //
            // If we are using CTAPI, then we need to 
            // delegate this operation.
            if (UsingCtapi) {
                // In CTAPI mode the PC/SC handle is disconnected, so reading has to go through the
                // CTAPI signer.
                return i_CtapiSigner.ReadCertificate();
            }
            else {
                //
                // Trying to execute the command through the PC/SC interface.
                try {
                    // The inline byte arrays below repeat the select commands that the CTAPI
                    // provider builds from hex strings.
                    byte[] TheCommand, TheResult;

                    TheCommand = new byte[] { 0x00, 0xA4, 0x04, 0x0C, 0x06, 0xD2, 0x76, 0x00, 0x00, 0x66, 0x01 };

                    this.i_Reader.Transmit(TheCommand, out TheResult);

                    if (!this.IsSuccess(TheResult)) {
                        throw new Exception("Auswahl der SigG Applikation fehlgeschlagen.");
                    }

                    TheCommand = new byte[] { 0x00, 0xA4, 0x02, 0x0C, 0x02, 0xC0, 0x00 };

                    this.i_Reader.Transmit(TheCommand, out TheResult);

                    //
                    // Choosen card data file C000 - Signature certificate.
                    //
                    if (!this.IsSuccess(TheResult)) {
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

                    // Reads the file in 255-byte steps. The offset goes into the command as four
                    // hex digits: 0 gives "0000", 255 gives "00FF" and 510 gives "01FE".
                    do {
                        //
                        // Command construct.
                        //
                        byte[] TheCurrentCommand = XiBinary.FromHexString("00B0" + Convert.ToString(i, 16).PadLeft(4, '0') + "FF");
                        
                        // A full chunk is 257 bytes, 255 data bytes plus the status word. A
                        // shorter reply or another status ends the loop after its data has been
                        // stored.
                        this.i_Reader.Transmit(TheCurrentCommand, out TheResult);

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
                    
                    // The status word of the last reply decides whether the data collected so far
                    // is accepted.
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
                        if (((AsnObjectIdentifier) Node.ChildNodes[0]).OidString.CompareTo("2.5.4.36") == 0) {
                            // The wrapper has two children, the OID and the certificate, so only
                            // the second child is handed to Certificate.
                            return new Certificate(Node.ChildNodes[1]);
                        }
                        else {
                            // A two-child structure that starts with any other OID is rejected
                            // rather than treated as a raw certificate.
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
                    // Every failure above, including the explicit ones, is wrapped in one
                    // exception that keeps the cause as its inner exception.
                    throw new Exception("Das Zertifikat konnte nicht gelesen werden.", ex);
                }
            }
        }

        /// <summary>
        /// Signiert einen Hash mit der SECCOS-Karte.
        /// </summary>
        /// <param name="hash">Der zu signierende Hashwert</param>
        /// <param name="hashMethod">Der verwendete Hashalgorithmus</param>
        /// <returns>Die berechnete Signatur</returns>
        internal override byte[] SignHash(byte[] hash, string hashMethod) {
            // The lock covers both paths, so a signature never overlaps with PIN verification or
            // another signature on this instance.
            lock (this) {
                //
                // If we are using CTAPI, then we need to 
                // delegate this operation.
                if (this.UsingCtapi) {
                    // After a CTAPI signature, the counters are copied back as in VerifyPassword.
                    byte[] signature = i_CtapiSigner.SignHash(hash, hashMethod);

                    this.UpdateOperationsLeft(i_CtapiSigner);
                    
                    return signature;
                }

                // Tracks whether EndTransaction is still owed, so the finally block ends the
                // transaction only once.
                bool iInTransaction = false;

                //
                // Trying to execute the command through the PC/SC interface.
                try {
                    //
                    // Prepare the card for using it with the current SigG applet.
                    // Activate the SigG applet.
                    this.TryToInitialize();

                    //
                    // At first verify if we need to access the card in a trusted way.
                    this.PinCount();

                    //
                    // Starting a transaction around the following operations.
                    //
                    i_Reader.BeginTransaction();
                    // Set straight after BeginTransaction succeeds. If BeginTransaction throws,
                    // finally does not try to end a transaction that never started.
                    iInTransaction = true;

                    string TheHashCommand;

                    // Prefix used for the SHA-1 and RIPEMD-160 cases; the SHA-256 case switches it
                    // to "9020".
                    string TheIDOString = "9014";

                    byte[] TheResult;

                    // The algorithm is chosen by XiHashAlgorithm.DefaultHashAlgorithm, not by the
                    // hashMethod argument. Each case sends a different fixed command.
                    switch (XiHashAlgorithm.DefaultHashAlgorithm) {
                        case HashAlgorithm.Sha1:
                            this.i_Reader.Transmit(XiBinary.FromHexString("002241AA03800110"), out TheResult);
                            break;

                        case HashAlgorithm.RipeMd160:
                            this.i_Reader.Transmit(XiBinary.FromHexString("002241AA03800120"), out TheResult);
                            break;

                        case HashAlgorithm.Sha256:
                            this.i_Reader.Transmit(XiBinary.FromHexString("002241AA03800140"), out TheResult);

                            TheIDOString = "9020";
                            break;

                        default:
                            throw new NotSupportedException("Der Hashmechanismus " + XiHashAlgorithm.DefaultHashAlgorithm.ToString() + " wird vom Kartenbetriebssystem nicht unterstützt.");
                    }

                    TheHashCommand = TheIDOString + XiBinary.ToHexString(hash);

                    // The length field is the byte count of prefix plus hash, written in hex. A
                    // 20-byte hash gives 4 + 40 = 44 hex characters, which is 22 bytes or "16". A
                    // 32-byte hash gives 68 characters, which is 34 bytes or "22".
                    TheHashCommand = "002A90A0" + Convert.ToString(TheHashCommand.Length / 2, 16) + TheHashCommand;

                    this.i_Reader.Transmit(XiBinary.FromHexString(TheHashCommand), out TheResult);

                    // Only an exact 90 00 reply lets signing continue. Anything else aborts, and
                    // finally ends the transaction.
                    if (TheResult.Length != 2 || TheResult[0] != 0x90 || TheResult[1] != 0x00) {
                        throw new ApplicationException("Die Übertragung der zu signierenden Daten ist fehlgeschlagen. Fehlercode: " + XiBinary.ToHexString(TheResult));
                    }

                    // A second algorithm-dependent command is sent before the final signing
                    // command. Its reply is overwritten without being checked.
                    switch (XiHashAlgorithm.DefaultHashAlgorithm) {
                        case HashAlgorithm.Sha1:
                            this.i_Reader.Transmit(XiBinary.FromHexString("002241B603800112"), out TheResult);
                            break;

                        case HashAlgorithm.RipeMd160:
                            this.i_Reader.Transmit(XiBinary.FromHexString("002241B603800121"), out TheResult);
                            break;

                        case HashAlgorithm.Sha256:
                            this.i_Reader.Transmit(XiBinary.FromHexString("002241B603800142"), out TheResult);
                            break;

                        default:
                            throw new NotSupportedException("Der Hashmechanismus " + XiHashAlgorithm.DefaultHashAlgorithm.ToString() + " wird vom Kartenbetriebssystem nicht unterstützt.");
                    }


                    this.i_Reader.Transmit(XiBinary.FromHexString("002A9E9A00"), out TheResult);

                    // The transaction is ended before the reset. Clearing the flag keeps finally
                    // from calling EndTransaction a second time.
                    i_Reader.EndTransaction(SCardDisposition.LeaveCard);
                    iInTransaction = false;

                    // The card is reset after every PC/SC signature, whether or not the reply is a
                    // signature.
                    this.i_Reader.Reset();                    

                    // Only a 2-byte reply is treated as an error. Any other length is taken as
                    // data followed by a status word, so a 218-byte reply gives a 216-byte
                    // signature.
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

                    // Strips the trailing two status bytes from the reply.
                    byte[] Signature = new byte[TheResult.Length - 2];

                    Array.Copy(TheResult, Signature, TheResult.Length - 2);

                    // Because of the reset above, the stored PIN is presented again to restore the
                    // verified state. Its boolean result is ignored, so the signature is returned
                    // either way.
                    this.VerifyAgain();

                    return Signature;
                }
                catch (TimeoutException tem) {
                    // A timeout inside the transaction resets the card. Finally still ends the
                    // transaction if it is open.
                    EventLogger.WriteError("Die Smartcard '" + Certificate.ToString() + "' im Kartenleser '" + this.i_Reader.ReaderName + "' funktioniert nicht mehr. Sie wird zurückgesetzt.");
                    i_Reader.Reset();

                    throw;
                }
                catch {
                    // Other exceptions pass through unchanged after finally has run.
                    throw;
                }
                finally {
                    if (iInTransaction) {
                        // Reached only when an exception left the transaction open between
                        // BeginTransaction and the regular EndTransaction.
                        i_Reader.EndTransaction(SCardDisposition.LeaveCard);
                    }
                }
            }
        }

        /// <summary>
        /// Get the flag that indicates if using the CTAPI Layer for access to the card.
        /// </summary>
        public override bool UsingCtapi {
            get {
                // True from a successful PIN-less VerifyPassword until CloseCtapi runs.
                return (i_CtapiSigner != null);
            }
        }

        /// <summary>
        /// Does nothing unless a CTAPI signer exists. Otherwise it ends the CTAPI session and
        /// reconnects PC/SC so this class can use the reader again.
        /// </summary>
        public override void CloseCtapi() {
            if (UsingCtapi) {
                try {
                    //
                    // Stop update file operations on the reader. 
                    // (Used to give exclusive access to the reader for the 
                    // current application).
                    if (i_Reader != null) {
                        // Paired with the EndUpdateReader in finally, which runs even if Dispose
                        // or Reconnect throws.
                        SmartcardManager.StartUpdateReader(i_Reader);
                    }

                    //
                    // Call the dispose operation on the CTAPI wrapper class.
                    // This will close the CTAPI Session and release the 
                    // lock from the PC/SC interface.
                    i_CtapiSigner.Dispose();

                    //
                    // Remove our reference to the object.
                    i_CtapiSigner = null;

                    //
                    // Forcing a reconnection for preparing reuse of the card.
                    if (this.i_Reader != null) {
                        // Reconnect() calls Connect with the stored reader name, access mode and
                        // protocol, and replaces the PC/SC handle released for CTAPI.
                        this.i_Reader.Reconnect();
                    }
                }
                finally {
                    //
                    // Release exclusive lock to the reader.
                    if (this.i_Reader != null) {
                        SmartcardManager.EndUpdateReader(this.i_Reader);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a flag that indicates if the pin has been verified.
        /// </summary>
        public bool Verified {
            // In CTAPI mode the answer comes from the CTAPI signer. Otherwise CheckStatus runs
            // before the PinVerificationValid test.
            get {
                if (UsingCtapi) {
                    return i_CtapiSigner.Verified;
                }
                else {
                    this.CheckStatus();

                    return PinVerificationValid;
                }
            }
        }
    }
}
