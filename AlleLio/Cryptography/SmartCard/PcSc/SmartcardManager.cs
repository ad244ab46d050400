/*
 * Tracks the smart cards found in PC/SC readers and keeps one signer object per card certificate
 * and per reader name. Initialize starts the smart card service and the CTAPI drivers when leaving
 * disabled mode, opens a PC/SC context (trying system, then user, then global scope) and scans
 * every listed reader. After that, the resource manager's state-changed event feeds reader changes
 * into UpdateReader. UpdateReader connects to the card, picks a NetKey3 or Seccos provider from
 * its ATR and registers the signer in s_Certificates and s_Reader, raising NewSignerEvent and
 * SignersChanged. The SyncRoot of s_CurrentlyUpdating serializes reader updates and Dispose, and
 * its keys mark readers whose update is in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.ServiceProcess;

using System.Windows.Forms;

using AlleLio.SignService;
using AlleLio.Base;
using AlleLio.Processing;


namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// All state is static, so a single manager instance serves the whole process and every caller
    /// sees the same signer registry.
    /// </summary>
    public class SmartcardManager
    {
        private delegate void StartSmartcardServiceDelegate();

        //Alter Dell NetKey3 Typ
        private static byte[] s_NetKey3Atr = { 0x3b, 0xF1, 0xBA, 0x23, 0xE4, 0x65, 0xCA, 0x66, 0x29, 0x2E, 0x35, 0x57, 0x2E, 0x6F, 0x34, 0xc7, 0x54, 0xa7, 0x58, 0xa7, 0x5C, 0xB4, 0x0B, 0x33 };

        // S-Trust G+D gelbe Smartcards
        private static string[] s_STrustSingleAtr = {
                                                        "3BFF1800FF8131FE45656311064002500010[0-9A-F]{8}0500",
                                                        "3BFF1800FF8131FE45656311066202800011[0-9A-F]{8}0613",
                                                        "3BFF1800FF8131FE4565630D07630764000D[0-9A-F]{8}0615",
                                                        "3BFF1800FF8131FE45656311076402800011[0-9A-F]{8}0619",
                                                        "3BFF1800FF8131FE4565630D08650764000D[0-9A-F]{8}0616",
                                                        "3BFF1800FF8131FE45656311084302500010[0-9A-F]{8}0530", 
													    "3BFF1800FF8131FE45656311086602800011[0-9A-F]{8}0620",
                                                        "3BFF9600FF8131FE4565631901500280000F[0-9A-F]{8}5012",
                                                        "3BFF1800FF8131FE4565631901500280000F[0-9A-F]{8}0512"
                                                     };
                                                     
        private static ArrayList i_Readers = new ArrayList();
        /// <summary>
        /// Keyed by the certificate's BinaryHexString. Holding one entry per certificate means a
        /// card seen in a second reader replaces the earlier signer instead of adding a duplicate.
        /// </summary>
        private static Dictionary<string,IXiPcscCtapiSigner> s_Certificates = new Dictionary<string, IXiPcscCtapiSigner>();
        /// <summary>
        /// Maps reader name to signer, stored untyped and read back with "as". The false argument
        /// makes the keys case-sensitive.
        /// </summary>
        private static HybridDictionary s_Reader = new HybridDictionary(false);
        /// <summary>
        /// Used as a set of reader names whose update is in progress; all values are null. Its
        /// SyncRoot also serves as the lock shared by UpdateReader, Start/EndUpdateReader and
        /// Dispose.
        /// </summary>
        private static HybridDictionary s_CurrentlyUpdating = new HybridDictionary(false);
        /// <summary>
        /// Created lazily by the ScardResMgr getter and replaced there once it has been disposed.
        /// </summary>
        private static SmallSCardResourceManager s_ScardResMgr = null;

        /// <summary>
        /// Written under s_InitializeLock in Initialize, but Dispose resets it under the
        /// s_CurrentlyUpdating lock instead.
        /// </summary>
        private static bool s_Initialized = false;
        private static object s_InitializeLock = new object();
        /// <summary>
        /// Starts as PcscDisabled. Only a change away from PcscDisabled triggers the service start
        /// and driver load in Initialize.
        /// </summary>
        private static SmartcardManagerMode s_Mode = SmartcardManagerMode.PcscDisabled;
        /// <summary>
        /// Supplies the mode that FindSmartCards checks and the block list that CreateSigner
        /// applies to each certificate.
        /// </summary>
        private static Configs.SmartcardServiceConfig s_Config = new Configs.SmartcardServiceConfig();
        /// <summary>
        /// Raised once for each signer newly registered by UpdateReader, before SignersChanged.
        /// </summary>
        public static event NewSignerDelegate NewSignerEvent;
        /// <summary>
        /// Raised after each registration and after each RemoveSigner call, including removals that
        /// found no registered entry.
        /// </summary>
        public static event SignersChangedEvent SignersChanged;

        static SmartcardManager()
        {
            // das ist nur eine Variante sicherzustellen, dass die Objekte durch eine richtige Schnittstelle Dispose() bekommen, falls ApplicationExit gestzt ist...
            Application.ApplicationExit += new EventHandler(OnApplicationExit);
        }

        /// <summary>
        /// Uses the same lock as UpdateReader, so a reader update can't run while signers are being
        /// disposed. Only s_Certificates is cleared; s_Reader keeps its keys. A later Initialize
        /// starts the manager again.
        /// </summary>
        public static void Dispose()
        {
            lock(s_CurrentlyUpdating.SyncRoot)
            {
                if (s_ScardResMgr != null)
                {
                    // The resource manager is disposed before the signers. The ScardResMgr getter
                    // checks Disposed, so a later Initialize gets a fresh manager with its event
                    // handler reattached.
                    s_ScardResMgr.Dispose();
                }
                foreach (IXiPcscCtapiSigner signer in s_Certificates.Values)
                {
                    signer.Dispose();
                }
                s_Certificates.Clear();
                s_Initialized = false;
            }
        }

        private static void OnApplicationExit(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Looks up the signer for the certificate, then reads the card in that reader again
        /// through CreateSigner to confirm that the same certificate is still inserted. If it is,
        /// the method makes sure the reader is connected and returns it. A mismatch, or any
        /// exception in that check, falls through to returning the registered signer's reader
        /// without a connection check. An unregistered certificate throws.
        /// </summary>
        public static SCardReader GetReader(Certificate certificate)
        {
            SCardReader reader;
            IXiPcscCtapiSigner signer = GetSigner(certificate);

            if ( signer != null )
            {
                if (signer is XiPcscSigner)
                {
                    reader = ((XiPcscSigner)signer).Reader;
                }
                else
                {
                    // Only XiPcscSigner carries a reader, so any other signer type in the registry
                    // is rejected here.
                    throw new Exception("Falsches Element in s_Certificates");
                }

                try
                {
                    // The fresh signer is used only for the certificate comparison below and is
                    // not put in the registry.
                    signer = CreateSigner(reader);

                    // Certificates are compared by their hex strings; CompareTo returning 0 means
                    // the same certificate.
                    if (signer.Certificate.BinaryHexString.CompareTo(certificate.BinaryHexString) == 0)
                    {
                        if (!reader.IsConnected)
                        {
                            reader.Connect(reader.ReaderName, SCardAccessMode.Exclusive, SCardProtocolIdentifiers.T1);
                        }
                        if (!reader.IsConnected)
                        {
                            throw new Exception("Verbindung zu Kartenleser " + reader.ReaderName + " konnte nicht aufgebaut werden.");
                        }
                        else
                        {
                            return reader;
                        }
                    }
                }
                catch 
                { 
                }
            }

            // Reached when the check above threw or found a different certificate. The signer is
            // looked up again, so a certificate removed in the meantime produces the "no reader"
            // exception.
            signer = GetSigner(certificate);
            if ( signer == null )
            {
                throw new Exception("Kein Kartenleser für das Zertifikat " + certificate.ToString() + " gefunden.");
            }
            if (signer is XiPcscSigner)
            {
                return ((XiPcscSigner)signer).Reader;
            }
            else
            {
                throw new Exception("Für dieses Zertifikat wird kein SmartcardReader dieses Typs verwendet.");
            }
        }


        /// <summary>
        /// Returns at once when already initialized in the same mode. Example: the first call with
        /// a PC/SC mode repairs the installation, starts the service, loads drivers, opens a
        /// context and scans readers. A later call with PcscDisabled removes every signer and
        /// disposes the resource manager. A call after that with a PC/SC mode runs the service
        /// start again.
        /// </summary>
        public static void Initialize(SmartcardManagerMode mode)
        {
            lock (s_InitializeLock)
            {
                if (s_Initialized && s_Mode == mode)
                {
                    return;
                }
                if (!s_Initialized)
                {
                    // Falls mal was nicht stimmt, dann versuche einmalig die Installation zu reparieren
                    try
                    {
                        // The repair runs only while uninitialized, on the first call or after
                        // Dispose. Any exception it throws is ignored.
                        InstallationTester.Repair();
                    }
                    catch { }
                }

                try
                {
                    // Each step is limited to 16000 ms through SafeProcessor. A timeout is only
                    // logged and initialization continues; other exceptions go to the outer catch.
                    if (s_Mode == SmartcardManagerMode.PcscDisabled && mode != SmartcardManagerMode.PcscDisabled)
                    {
                        // Alle folgenden aktionen sind nur beim ersten Aufruf notwendig. Davor war der Modus "Deaktiviert"
                        // Wenn PCSC aufgerufen wird, so muss der Dienst evtl. gestartet und der/die Treiber geladen werden
                        try
                        {
                            SafeProcessor.Process(new Delegates.VoidEventHandler(StartSmartcardService), 16000);
                        }
                        catch (System.TimeoutException)
                        {
                            EventLogger.WriteWarning("Der Startversuch des Microsoft Smartcarddienstes dauert zu lange. Es wird fortgesetzt, obwohl als Folge die Verwendung der Smartcards nicht gewährleistet werden kann.");
                        }
                        try
                        {
                            SafeProcessor.Process(new Delegates.VoidEventHandler(LoadCtapiDrivers), 16000);
                        }
                        catch (System.TimeoutException)
                        {
                            EventLogger.WriteWarning("Beim Versuch CTAPI-Treiber zu finden wurde die maximale Wartezeit überschritten. Als Folge können einige Kartenleser nicht über die CTAPI-Schnittstelle angesprochen werden. Das bedeutet, dass die Pineingabe am Pinpad nicht möglich ist.");
                        }
                    }
                    
                    // Only reached when neither step threw anything but a timeout. Otherwise
                    // s_Mode keeps its previous value and only a warning is logged.
                    s_Mode = mode;
                }
                catch (Exception e)
                {
                    EventLogger.WriteWarning("Die Verwendung der Smartcards ist nicht möglich. Es ist folgender Fehler aufgetreten.", e);
                }

                // Set to the requested mode even when s_Mode was not updated, so the value
                // FindSmartCards reads can differ from s_Mode.
                s_Config.SmartcardServiceMode = mode;

                if (s_Mode == SmartcardManagerMode.PcscDisabled)
                {
                    // Reflects the state before this call, so nothing is removed when the first
                    // ever call asks for disabled mode.
                    if (Initialized)
                    {
                        RemoveAll();
                        // Hide Reader
                        if ( s_ScardResMgr != null && !s_ScardResMgr.Disposed )
                        {
                            s_ScardResMgr.Dispose();
                        }
                    }
                }
                else
                {
                    // The getter cannot return null here because s_Mode is not disabled. An
                    // existing context that is no longer valid is released before a new one is
                    // established.
                    if (ScardResMgr.Context != IntPtr.Zero)
                    {
                        if (!ScardResMgr.IsValidContext())
                        {
                            ScardResMgr.ReleaseContext();
                        }
                    }
                    try
                    {
                        // Scopes are tried in the order System, User, Global, and each failure is
                        // logged. If all three fail, an ApplicationException wrapping the first
                        // error leaves Initialize and s_Initialized stays false.
                        ScardResMgr.EstablishContext(SCardContextScope.System);
                    }
                    catch (Exception e1)
                    {
                        EventLogger.WriteWarning("SCardEstablishContext(System) failed " + e1.ToString());
                        try
                        {
                            ScardResMgr.EstablishContext(SCardContextScope.User);
                        }
                        catch (Exception e2)
                        {
                            EventLogger.WriteWarning("SCardEstablishContext(User) failed " + e2.ToString());
                            try
                            {
                                ScardResMgr.EstablishContext(SCardContextScope.Global);
                            }
                            catch (Exception e3)
                             {
                                EventLogger.WriteWarning("SCardEstablishContext(Global) failed " + e3.ToString());
                                throw new ApplicationException("Die Verbindung mit dem Microsoft Smartcardservice ist fehlgeschlagen. Möglicherweise gibt es ein Problem mit einem Treiber.", e1);
                            }
                        }
                    }
                    // Clears the signers from any earlier context before the rescan, so every
                    // reader is read again from the card.
                    RemoveAll();
                    FindSmartCards();
                }
                // Also set in disabled mode, so a repeated call with the same mode returns early.
                s_Initialized = true;
            }
        }


        /// <summary>
        /// Triggers the CTAPI driver initialization in advance so that a later reader access does
        /// not wait on it; Initialize bounds this call with a timeout.
        /// </summary>
        private static void LoadCtapiDrivers()
        {
            // Der erste Zugriff ist problematisch und kann recht lange dauern. Deshalb hier im Voraus schon einmal da, wo nichts passieren kann.
            AlleLio.Cryptography.SmartCard.Ctapi.CtapiReader.InitializeDrivers();
        }

        /// <summary>
        /// Start errors are not passed on. A warning is logged only when the service is then found
        /// not to be running, and a failure of that check is logged as well.
        /// </summary>
        private static void StartSmartcardService()
        {
            try
            {
                InstallationTester.StartSmartCardService();
            }
            catch
            {
                try
                {
                    if (!InstallationTester.SmartCardServiceRunning)
                    {
                        EventLogger.WriteWarning("Der Smartcardservice konnte eventuell nicht gestartet werden. Es können keine Signaturoperationen ausgeführt werden, die auf Smartcards basieren.");
                    }
                }
                catch (Exception ex2)
                {
                    EventLogger.WriteWarning("Der Zustand des Smartcardservice konnte nicht ermittelt werden.", ex2);
                }
            }
        }

        /// <summary>
        /// Lists readers only when the configured mode is not PcscDisabled. Each reader gets a
        /// synthetic Changed state so that UpdateReader processes it; with no readers nothing
        /// happens.
        /// </summary>
        public static void FindSmartCards()
        {
            ArrayList readers = new ArrayList();

            if (s_Config.SmartcardServiceMode != SmartcardManagerMode.PcscDisabled)
            {
                ScardResMgr.ListReaders(readers);
            }

            foreach (object obj in readers)
            {
                UpdateReader(new SCStateInfo((string)obj, SCStates.Changed));
            }
        }

        /// <summary>
        /// Marks the reader so that UpdateReader ignores its events until EndUpdateReader is
        /// called. The calls must be paired, or the reader stays ignored. Repeated calls add
        /// nothing.
        /// </summary>
        public static void StartUpdateReader(SCardReader reader)
        {
            lock (s_CurrentlyUpdating.SyncRoot)
            {
                if (!s_CurrentlyUpdating.Contains(reader.ReaderName))
                {
                    s_CurrentlyUpdating.Add(reader.ReaderName, null);
                }
            }
        }
        /// <summary>
        /// Removes the mark set by StartUpdateReader; a reader that is not marked is left alone.
        /// </summary>
        public static void EndUpdateReader(SCardReader reader)
        {
            lock (s_CurrentlyUpdating.SyncRoot)
            {
                if (s_CurrentlyUpdating.Contains(reader.ReaderName))
                {
                    s_CurrentlyUpdating.Remove(reader.ReaderName);
                }
            }
        }

        /// <summary>
        /// Handles one reader change, coming from the resource manager's event or from
        /// FindSmartCards. The whole body runs under the shared lock, so updates for all readers
        /// run one after another. Because Monitor locks are reentrant, the reader-name mark is what
        /// stops a nested call on the same thread from handling the same reader again.
        /// </summary>
        private static void UpdateReader(SCStateInfo scardInfo)
        {
            uint status;
            XiPcscSigner signer = null;

            // Events without the Changed flag are ignored.
            if ((scardInfo.EventState & SCStates.Changed) == 0)
            {
                return;
            }

            // ReaderChange soll (bzw wird auch) von zwei Threads immer nacheinander durchlaufen werden

            lock (s_CurrentlyUpdating.SyncRoot)
            {
                if (s_CurrentlyUpdating.Contains(scardInfo.ReaderName))
                {
                    return;
                }

                s_CurrentlyUpdating.Add(scardInfo.ReaderName, null);

                try
                {
                    if (s_Reader.Contains(scardInfo.ReaderName))
                    {
                        signer = s_Reader[scardInfo.ReaderName] as XiPcscSigner;
                        if (signer != null)
                        {
                            // The registered signer has lost its reader, or now holds a different
                            // reader than this key. An initialized signer is moved to the key of
                            // its own reader name; an uninitialized one is removed. Then a new
                            // connection attempt follows.
                            if ( signer.Reader == null || signer.ReaderName.CompareTo(scardInfo.ReaderName) != 0 )
                            {
                                s_Reader.Remove(scardInfo.ReaderName);
                                if ( signer.Initialized )
                                {
                                    if ( s_Reader.Contains(signer.ReaderName) )
                                    {
                                        s_Reader[signer.ReaderName] = signer;
                                    }
                                    else
                                    {
                                        s_Reader.Add(signer.ReaderName, signer);
                                    }
                                }
                                else
                                {
                                    RemoveSigner(signer);
                                }
                                signer = null;
                            }
                            else
                            {
                                // The early return still passes through the finally block, so the
                                // reader's mark is cleared.
                                if (signer.Initialized)
                                {
                                    // Alles i.O. Tick-Counter muss nicht zurückgesetzt werden.
                                    return;
                                }
                                else
                                {
                                    // An uninitialized signer that is still connected stays in the
                                    // variable, and a new signer is still created below.
                                    if (!signer.Reader.IsConnected)
                                    {
                                        // Fehlermount, da Reader nicht mehr da: Signer muss weg.
                                        RemoveSigner(signer);
                                        signer = null;
                                    }
                                }
                            }
                        }
                    }

                    SCardReader reader = null;
                    
                    SCardAccessMode ReaderMode;

                    ReaderMode = SCardAccessMode.Exclusive;

                    reader = new SCardReader(ScardResMgr);
                    // Connects exclusively with protocol T1. On failure, status receives the code
                    // that the else branch inspects.
                    if (reader.IsConnected || reader.Connect(scardInfo.ReaderName, ReaderMode, SCardProtocolIdentifiers.T1, out status))
                    {

                        try
                        {
                            signer = CreateSigner(reader);
                            
                            if (signer.Certificate != null)
                            {

                                string certHash = signer.Certificate.BinaryHexString;
                                // The same certificate registered from another reader is removed
                                // and disposed first. This keeps one signer per certificate and
                                // keeps the Add below from failing on a duplicate key.
                                if (s_Certificates.ContainsKey(certHash))
                                {
                                    RemoveSigner((XiPcscSigner)s_Certificates[certHash]);
                                }

                                // Ok, irgendein Signer, der wirklich funktioniert, kann angelegt werden.

                                if (s_Reader.Contains(scardInfo.ReaderName))
                                {
                                    s_Reader[scardInfo.ReaderName] = signer;
                                }
                                else
                                {
                                    s_Reader.Add(scardInfo.ReaderName, signer);
                                }

                                s_Certificates.Add(certHash, signer);

                                if (NewSignerEvent != null)
                                {
                                    NewSignerEvent(signer);
                                }

                                if (SignersChanged != null)
                                {
                                    SignersChanged();
                                }

                                EventLogger.WriteInfo("Die Smartcard \"" + signer.Certificate.ToString() + "\" kann jetzt verwendet werden. Sie befindet sich im Kartenleser " + signer.ReaderName + ((signer.IsCtapiReady) ? ". Die Pineingabe am Pinpad wird unterstützt." : "."));
                            }
                            else
                            {
                                // A card without a certificate gets no registry entry, and its
                                // reader is released.
                                reader.Dispose();
                            }
                        }
                        catch (Cryptography.Exceptions.CertificateUsageDisabledException certificateDisabledException)
                        {
                            // A blocked certificate is only logged as information. Other failures
                            // are logged as warnings, and in both cases the reader is disposed and
                            // nothing is registered.
                            EventLogger.WriteInfo(certificateDisabledException.Message);
                            reader.Dispose();
                        }
                        catch (Exception e1)
                        {
                            EventLogger.WriteWarning("Warnung: ", e1);
                            reader.Dispose();
                        }
                    }
                    else
                    {
                        if (reader != null)
                        {
                            reader.Dispose();
                        }
                        
                        if (signer != null)
                        {
                            // Only non-null when an uninitialized but still connected signer was
                            // kept above; its reader is detached here.
                            signer.SetReader(null);
                        }
                        // Only this status value is logged. Other connection failures leave no log
                        // entry.
                        if (status == 0x8010000B)
                        {
                            EventLogger.WriteInfo("Der Kartenleser " + scardInfo.ReaderName + " wird exklusiv von einer anderen Anwendung blockiert und kann deshalb nicht verwendet werden.");
                        }
                    }
                }//try
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // Runs on every path, including exceptions, so the reader can be processed
                    // again on its next event.
                    s_CurrentlyUpdating.Remove(scardInfo.ReaderName);
                }
            }
        }

        /// <summary>
        /// Removes the reader entry under the signer's reader name, but only while the signer still
        /// has a reader. It disposes the registered signer for the certificate, and the given one
        /// too if it is a different object, then removes the certificate entry. A signer without a
        /// certificate is not disposed, and SignersChanged is raised in every non-null case.
        /// </summary>
        private static void RemoveSigner(XiPcscSigner signer)
        {
            if (signer != null)
            {
                string certHash = signer.Certificate != null ? signer.Certificate.BinaryHexString : null;

                if (signer.Reader != null)
                {
                    s_Reader.Remove(signer.ReaderName);
                }
                if (certHash != null)
                {
                    EventLogger.WriteInfo("Die Smartcard \"" + signer.Certificate.ToString() + "\" wurde entfernt.");

                    if (s_Certificates.ContainsKey(certHash))
                    {
                        IXiPcscCtapiSigner signer2 = s_Certificates[certHash];
                        if (signer2 != null)
                        {
                            signer2.Dispose();
                        }
                        if (signer2 != signer)
                        {
                            signer.Dispose();
                        }
                        s_Certificates.Remove(certHash);
                    }
                }
                if (SignersChanged != null)
                {
                    SignersChanged();
                }
            }
        }

        public static bool Initialized
        {
            get
            {
                return s_Initialized;
            }
        }

        /// <summary>
        /// Connects first if needed. Reconnect then drops exclusive access (see the comment below).
        /// The ATR selects the provider, and the block list is checked against the certificate.
        /// Every failure other than a blocked certificate is rethrown wrapped in an exception
        /// naming the reader.
        /// </summary>
        private static XiPcscSigner CreateSigner(SCardReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            else if (!reader.IsConnected)
            {
                if (!reader.Connect(reader.ReaderName, SCardAccessMode.Exclusive, SCardProtocolIdentifiers.T1))
                {
                    throw new Exception("Zu dem Kartenleser konnte keine Verbindung aufgebaut werden.");
                }
                reader.Reconnect(); // kein Connect.Exclusive beim Kartenleser, damit evtl. die CTAPI funktioniert
            }

            try
            {
                byte[] atr = reader.GetAtr();
                EventLogger.WriteInfo($"Eine Smartcard im Kartenleser {reader.ReaderName} wird analysiert. ATR=({XiBinary.ToHexString(atr).ToUpper()})");

                XiPcscSigner signer = null;
                string os = GetOperatingSystem(atr);
                if (os == "NetKey3")
                {
                    signer = new XiPcscNetKey3Provider(reader);
                }
                else if (os == "Seccos")
                {
                    signer = new XiPcscSeccosProvider(reader);
                }
                else
                {
                    throw new Exception("Kein bekanntes Kartenbetriebssystem. (NETKEY3, SECCOS)");
                }

                if (s_Config.HasToBeBlocked(signer.Certificate))
                {
                    Certificate cert = signer.Certificate;
                    // For a blocked certificate the card is reset and the reader is disposed and
                    // detached before the exception carrying the certificate is thrown.
                    signer.Reader.Disconnect(SCardDisposition.ResetCard);
                    signer.Reader.Dispose();
                    signer.SetReader(null);

                    throw new Cryptography.Exceptions.CertificateUsageDisabledException(cert);
                }

                return signer;
            }
            catch (Cryptography.Exceptions.CertificateUsageDisabledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception("Start des Signaturproviders auf dem Kartenleser " + reader.ReaderName + " fehlgeschlagen.", ex);
            }
        }

        /// <summary>
        /// The ATR is first compared byte for byte with s_NetKey3Atr, then matched against the
        /// pattern list. A null ATR or no match returns "Unknown", which CreateSigner rejects.
        /// </summary>
        public static string GetOperatingSystem(byte[] atr)
        {
            if (atr == null)
            {
                return "Unknown";
            }
            else if (XiBinary.IsEqual(atr, s_NetKey3Atr))
            {
                return "NetKey3";
            }
            else if (HasMatch(atr, s_STrustSingleAtr))
            {
                return "Seccos";
            }
            else
            {
                return "Unknown";
            }
        }

        /// <summary>
        /// The hex string is upper-cased to fit the upper-case patterns. IsMatch is not anchored,
        /// so a pattern may match anywhere in the string, and each [0-9A-F]{8} part accepts any
        /// four bytes. An empty list returns false.
        /// </summary>
        private static bool HasMatch(byte[] bytes, string[] regExpressionList)
        {
            string hex = XiBinary.ToHexString(bytes).ToUpper();

            foreach (string pattern in regExpressionList)
            {
                Regex regExpression = new Regex(pattern);
                if (regExpression.IsMatch(hex))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null in PcscDisabled mode. Otherwise it creates a manager when none exists or
        /// the old one was disposed, and hooks its StateChangedEvent to UpdateReader so that reader
        /// changes reach the registry.
        /// </summary>
        public static SmallSCardResourceManager ScardResMgr
        {
            get
            {
                if (s_Mode == SmartcardManagerMode.PcscDisabled)
                {
                    return null;
                }
                else
                {
                    if (s_ScardResMgr == null || s_ScardResMgr.Disposed)
                    {
                        s_ScardResMgr = new SmallSCardResourceManager();
                        s_ScardResMgr.StateChangedEvent += new StateChangedDelegate(UpdateReader);
                    }
                    return s_ScardResMgr;
                }

            }
        }

        /// <summary>
        /// Returns a new array with the certificates of all registered signers, in the dictionary's
        /// enumeration order.
        /// </summary>
        public static Certificate[] Certificates
        {
            get
            {
                ArrayList al = new ArrayList();

                foreach (IXiPcscCtapiSigner signer in s_Certificates.Values)
                {
                    al.Add(signer.Certificate);
                }

                return (Certificate[])al.ToArray(typeof(Certificate));
            }
        }

        /// <summary>
        /// Same as Certificates, but keeps only certificates whose QualifiedCertificateCompliance
        /// is true.
        /// </summary>
        public static Certificate[] QualifiedCertificates
        {
            get
            {
                ArrayList al = new ArrayList();

                foreach (IXiPcscCtapiSigner signer in s_Certificates.Values)
                {
                    if (signer.Certificate.QualifiedCertificateCompliance)
                    {
                        al.Add(signer.Certificate);
                    }
                }

                return (Certificate[])al.ToArray(typeof(Certificate));
            }
        }

        /// <summary>
        /// Returns the names of all readers that currently have an entry in s_Reader.
        /// </summary>
        public static string[] SmartCardReaders
        {
            get
            {
                ArrayList al = new ArrayList();

                foreach (string Reader in s_Reader.Keys)
                {
                    al.Add(Reader);
                }

                return (string[])al.ToArray(typeof(string));
            }
        }

        /// <summary>
        /// Clears the initialization and PIN state of every signer, so each card needs PIN
        /// verification again. Errors from individual signers are ignored.
        /// </summary>
        public static void ResetAll()
        {
            foreach (IXiPcscCtapiSigner signer in s_Certificates.Values)
            {
                try
                {
                    signer.Reset();
                }
                catch { }
            }
        }

        public static void RemoveAll()
        {
            // The signers are copied first because RemoveSigner changes s_Certificates, and
            // changing a Dictionary during enumeration breaks the enumerator.
            ArrayList removeList = new ArrayList();
            foreach (IXiPcscCtapiSigner signer in s_Certificates.Values)
            {
                removeList.Add(signer);
            }

            foreach (object obj in removeList)
            {
                RemoveSigner((XiPcscSigner)obj);
            }
        }

        /// <summary>
        /// Returns one entry per reader with an XiPcscSigner; null infos are skipped.
        /// GetSmartcardInfo reads Verified, which calls CheckStatus on each signer.
        /// </summary>
        public static SmartcardInfo[] GetSmartcardInfos()
        {
            ArrayList list = new ArrayList();

            foreach (string reader in s_Reader.Keys)
            {
                XiPcscSigner signer = s_Reader[reader] as XiPcscSigner;
                if (signer != null)
                {
                    SmartcardInfo info = signer.GetSmartcardInfo();
                    if (info != null)
                    {
                        list.Add(info);
                    }
                }
            }

            return list.ToArray(typeof(SmartcardInfo)) as SmartcardInfo[];
        }

        /// <summary>
        /// A null certificate throws NullReferenceException when BinaryHexString is read. An
        /// unregistered certificate returns null.
        /// </summary>
        public static IXiPcscCtapiSigner GetSigner(Certificate certificate)
        {
            string certHash = certificate.BinaryHexString;

            if (s_Certificates.ContainsKey(certHash))
            {
                return s_Certificates[certHash];
            }
            else
            {
                return null;
            }
        }

        private static IXiPcscCtapiSigner GetSigner(string smartCardReaderName)
        {
            if (s_Reader.Contains(smartCardReaderName))
            {
                return s_Reader[smartCardReaderName] as IXiPcscCtapiSigner;
            }
            else
            {
                return null;
            }
        }

        public static void ResetSigner(byte[] certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }
            // The raw bytes are wrapped in a Certificate so the lookup goes by the same hex key.
            ResetSigner(new Certificate(certificate));
        }

        public static void ResetSigner(Certificate certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }
            // Unknown certificates and signers of other types are ignored silently.
            XiPcscCtapiSigner signer = GetSigner(certificate) as XiPcscCtapiSigner;
            if (signer != null)
            {
                signer.Reset();
            }
        }
    }
}
