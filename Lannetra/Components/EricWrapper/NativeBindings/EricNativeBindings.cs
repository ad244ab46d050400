/*
 * Exposes the exported functions of the native ericapi.dll library as managed methods that mostly
 * return EricFehlerCode. Each wrapper packs its arguments into an object array in native parameter
 * order and hands it, with an export name, to the inherited Call helper; the int result goes
 * through ToEricFehlerCode. Text inputs are either wrapped in EricUtf8String objects, whose
 * Utf8Ptr is passed, or handed over as plain strings for the delegate's marshalling. Text outputs
 * use EricUTF8Buffer objects built against this instance: the buffer's Handle goes into the call,
 * and Inhalt is read back before the using block disposes the buffer. Callbacks become native
 * pointers through Register and are released through Unregister, followed by a second registration
 * call with empty arguments.
 */
using System;
using System.Runtime.InteropServices;

using Lannetra.Components.ElsterUtilities;
using Lannetra.Components.EricWrapper.Common;
using Lannetra.Components.EricWrapper.NativeBindings.EricTypes;

namespace Lannetra.Components.EricWrapper.NativeBindings
{
    /// <summary>
    /// Gets its invocation helpers (Call, Register, Unregister and the two out-parameter helpers)
    /// from NativeLibrary and implements IEricNativeBindings. Callers can depend on the interface,
    /// while this class only translates arguments and return values for the native functions.
    /// </summary>
    public sealed class EricNativeBindings : NativeLibrary, IEricNativeBindings
    {
        #region private constants ----------------------------------------------------------

        /// <summary>
        /// File name of the native library; the constructor hands it to the base class together
        /// with the caller's libraryPath.
        /// </summary>
        private const string EricLibraryName = "ericapi.dll";

        /// <summary>
        /// Export names of the native functions, each handed to Call as the entry point to invoke.
        /// The strings must match the library's exports exactly, including case, as with
        /// EricPruefeBIC, EricPruefeIBAN and EricCheckXML, whose spelling differs from the C#
        /// method names.
        /// </summary>
        private const string EricInitialisiereName = "EricInitialisiere";
        private const string EricBeendeName = "EricBeende";
        private const string EricBearbeiteVorgangName = "EricBearbeiteVorgang";
        private const string EricEinstellungAlleZuruecksetzenName = "EricEinstellungAlleZuruecksetzen";
        private const string EricEinstellungLesenName = "EricEinstellungLesen";
        private const string EricEinstellungSetzenName = "EricEinstellungSetzen";
        private const string EricEinstellungZuruecksetzenName = "EricEinstellungZuruecksetzen";
        private const string EricEntladePluginsName = "EricEntladePlugins";
        private const string EricFormatStNrName = "EricFormatStNr";
        private const string EricPruefeSteuernummerName = "EricPruefeSteuernummer";
        private const string EricPruefeZertifikatPinName = "EricPruefeZertifikatPin";
        private const string EricRueckgabepufferErzeugenName = "EricRueckgabepufferErzeugen";
        private const string EricRueckgabepufferInhaltName = "EricRueckgabepufferInhalt";
        private const string EricRueckgabepufferLaengeName = "EricRueckgabepufferLaenge";
        private const string EricRueckgabepufferFreigebenName = "EricRueckgabepufferFreigeben";
        private const string EricPruefeIdentifikationsMerkmalName = "EricPruefeIdentifikationsMerkmal";
        private const string EricHoleFehlerTextName = "EricHoleFehlerText";
        private const string EricHoleZertifikatFingerabdruckName = "EricHoleZertifikatFingerabdruck";
        private const string EricHoleZertifikatEigenschaftenName = "EricHoleZertifikatEigenschaften";
        private const string EricPruefeBicName = "EricPruefeBIC";
        private const string EricPruefeIbanName = "EricPruefeIBAN";
        private const string EricSystemCheckName = "EricSystemCheck";
        private const string EricPruefeBuFaNummerName = "EricPruefeBuFaNummer";
        private const string EricCloseHandleToCertificateName = "EricCloseHandleToCertificate";
        private const string EricGetHandleToCertificateName = "EricGetHandleToCertificate";
        private const string EricCreateKeyName = "EricCreateKey";
        private const string EricGetPublicKeyName = "EricGetPublicKey";
        private const string EricGetPinStatusName = "EricGetPinStatus";
        private const string EricChangePasswordName = "EricChangePassword";
        private const string EricKonvertiereZertifikatName = "EricKonvertiereZertifikat";
        private const string EricCheckXmlName = "EricCheckXML";
        private const string EricDekodiereDatenName = "EricDekodiereDaten";
        private const string EricGetAuswahlListenName = "EricGetAuswahlListen";
        private const string EricHoleFinanzaemterName = "EricHoleFinanzaemter";
        private const string EricHoleFinanzamtLandNummernName = "EricHoleFinanzamtLandNummern";
        private const string EricHoleTestfinanzaemterName = "EricHoleTestfinanzaemter";
        private const string EricHoleFinanzamtsdatenName = "EricHoleFinanzamtsdaten";
        private const string EricCreateThName = "EricCreateTH";
        private const string EricGetErrormessagesFromXmlAnswerName = "EricGetErrormessagesFromXMLAnswer";
        private const string EricMakeElsterStnrName = "EricMakeElsterStnr";
        private const string EricVersionName = "EricVersion";
        /// <summary>
        /// These four registration exports serve both to register and to unregister: the Unregister
        /// methods below call the same names again with null arguments.
        /// </summary>
        private const string EricRegistriereGlobalenFortschrittCallbackName = "EricRegistriereGlobalenFortschrittCallback";
        private const string EricRegistriereFortschrittCallbackName = "EricRegistriereFortschrittCallback";
        private const string EricRegistriereLogCallbackName = "EricRegistriereLogCallback";
        private const string EricRegistrierePdfCallbackName = "EricRegistrierePdfCallback";
        #endregion


        #region c'tors/d'tor ---------------------------------------------------------------

        /// <summary>
        /// Construction calls no exported function of its own; initialisation is the separate
        /// EricInitialisiere call.
        /// </summary>
        public EricNativeBindings(string libraryPath) : base(libraryPath, EricLibraryName)
        {
        }
        #endregion

        #region public methods -------------------------------------------------------------

        /// <summary>
        /// Both paths go in as plain strings rather than EricUtf8String pointers, so their encoding
        /// is decided by the marshalling declared on the EricInitialisiere delegate.
        /// </summary>
        public EricFehlerCode EricInitialisiere(string pluginPfad, string logPfad)
        {
            object[] ericInitialisiereArgs = new object[] { pluginPfad, logPfad };
            return ((int) Call<int, EricInitialisiere>(EricInitialisiereName, ericInitialisiereArgs)).ToEricFehlerCode();
        }

        public EricFehlerCode EricBeende()
        {
            // The function takes no arguments, so null is passed instead of an argument array.
            return ((int) Call<int,EricBeende>(EricBeendeName, null)).ToEricFehlerCode();
        }

        /// <summary>
        /// Runs the main processing call with two output buffers, one for the return XML and one
        /// for the server answer. Both are read even when rc reports an error, so callers get
        /// whatever text the library wrote on failure too.
        /// </summary>
        public EricFehlerCode EricBearbeiteVorgang(string datenpuffer, string datenartVersion, EricBearbeitung bearbeitung, EricDruckParameter druckParameter, EricVerschluesselungsParameter cryptoParameter, EricTransferParameter transferHandle, out string rueckgabeXml, out string serverantwortXml)
        {
            // The using chain disposes in reverse order: the UTF-8 inputs are released first and
            // the buffers last. All four must stay alive for the whole native call because the
            // argument array holds only their pointers and handles.
            using (var ericRueckgabepufferHandle = new EricUTF8Buffer(this))
            using (var ericServerantwortHandle = new EricUTF8Buffer(this))
            using (var daten = new EricUtf8String(datenpuffer))
            using (var version = new EricUtf8String(datenartVersion))
            {
                // The order must match the native signature: data pointer, version pointer,
                // processing flags, the three parameter objects, then the two buffer handles. The
                // enum is cast to uint so the boxed value is a uint rather than the enum type.
                var ericBearbeiteVorgangArgs = new object[] { daten.Utf8Ptr, version.Utf8Ptr, (uint)bearbeitung, druckParameter, cryptoParameter, transferHandle, ericRueckgabepufferHandle.Handle, ericServerantwortHandle.Handle };
                var rc = Call<int,EricBearbeiteVorgangFunc>(EricBearbeiteVorgangName, ericBearbeiteVorgangArgs);
                // These reads must stay inside the using block, before the buffers are disposed at
                // its end.
                rueckgabeXml = ericRueckgabepufferHandle.Inhalt;
                serverantwortXml = ericServerantwortHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricDekodiereDaten(EricVerschluesselungsParameter verschluesselungsParameter, string eingabe, out string decodedXml)
        {
            using (var ericRueckgabepufferHandle = new EricUTF8Buffer(this))
            {
                // A null parameter object is accepted here: it becomes a zero certificate handle
                // and String.Empty as the PIN. EricHoleZertifikatEigenschaften, by contrast, reads
                // its parameter's properties without this guard.
                var cert = verschluesselungsParameter?.ZertifikatHandle ?? IntPtr.Zero;
                var pwd = verschluesselungsParameter != null ? verschluesselungsParameter.Pin : String.Empty;

                // Unlike the UTF-8 wrapped inputs elsewhere, pwd and eingabe are passed as plain
                // strings, so their encoding is set by the delegate's marshalling.
                var ericDekodiereDatenArgs = new object[] { cert, pwd, eingabe, ericRueckgabepufferHandle.Handle };
                var rc = Call<int,EricDekodiereDatenFunc>(EricDekodiereDatenName, ericDekodiereDatenArgs);
                decodedXml = ericRueckgabepufferHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricEinstellungAlleZuruecksetzen()
        {
            // No arguments, so null is passed as the argument array.
            return ((int) Call<int, EricEinstellungAlleZuruecksetzenFunc>(EricEinstellungAlleZuruecksetzenName, null)).ToEricFehlerCode();
        }

        public EricFehlerCode EricEinstellungLesen(string name, out string wert)
        {
            // Reads one setting by name; the value arrives in the return buffer and is copied out
            // through Inhalt before disposal.
            using (var ericRueckgabepufferHandle = new EricUTF8Buffer(this))
            using (var nameUtf8 = new EricUtf8String(name))
            {
                var ericEinstellungLesenParams = new object[] { nameUtf8.Utf8Ptr, ericRueckgabepufferHandle.Handle };
                var rc = Call<int,EricEinstellungLesenFunc>(EricEinstellungLesenName, ericEinstellungLesenParams);
                wert = ericRueckgabepufferHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricEinstellungSetzen(string name, string wert)
        {
            // Name and value are both converted to UTF-8 and kept alive until the call returns,
            // since only their pointers go into the argument array.
            using (var nameUtf8 = new EricUtf8String(name))
            using (var wertUtf8 = new EricUtf8String(wert))
            {
                var ericEinstellungSetzenParams = new object[] { nameUtf8.Utf8Ptr, wertUtf8.Utf8Ptr };
                return ((int) Call<int,EricEinstellungSetzenFunc>(EricEinstellungSetzenName, ericEinstellungSetzenParams)).ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricEinstellungZuruecksetzen(string name)
        {
            using (var nameUtf8 = new EricUtf8String(name))
            {
                // Same pattern as EricEinstellungSetzen, with only the name pointer in the array.
                var ericEinstellungZuruecksetzenParams = new object[] { nameUtf8.Utf8Ptr };
                return ((int) Call<int,EricEinstellungZuruecksetzenFunc>(EricEinstellungZuruecksetzenName, ericEinstellungZuruecksetzenParams)).ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricEntladePlugins()
        {
            // No arguments, so null is passed as the argument array.
            return ((int) Call<int,EricEntladePluginsFunc>(EricEntladePluginsName, null)).ToEricFehlerCode();
        }

        public EricFehlerCode EricFormatStNr(string eingabeSteuernummer, out string formattedSteuerNr)
        {
            using (var ericRueckgabepufferHandle = new EricUTF8Buffer(this))
            {
                // The tax number goes in as a plain string, not through EricUtf8String; the
                // formatted result comes back through the buffer.
                var ericFormatStNrParams = new object[] { eingabeSteuernummer, ericRueckgabepufferHandle.Handle };
                var rc = Call<int,EricFormatStNrFunc>(EricFormatStNrName, ericFormatStNrParams);
                formattedSteuerNr = ericRueckgabepufferHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricPruefeSteuernummer(string steuernummer)
        {
            // Validation wrappers like this one have no output besides the code, so the outcome of
            // the check is the returned EricFehlerCode itself.
            var ericPruefeStNrParams = new object[] { steuernummer };
            return ((int) Call<int,EricPruefeSteuernummerFunc>(EricPruefeSteuernummerName, ericPruefeStNrParams)).ToEricFehlerCode();
        }

        public EricFehlerCode EricPruefeZertifikatPin(string pathToKeystore, string pin, uint keyType)
        {
            // keyType is passed through as a uint unchanged; its values are interpreted on the
            // native side.
            var parameters = new object[] { pathToKeystore, pin, keyType };
            return ((int) Call<int,EricPruefeZertifikatPinFunc>(EricPruefeZertifikatPinName, parameters)).ToEricFehlerCode();
        }

        public EricFehlerCode EricPruefeIdentifikationsMerkmal(string steuerId)
        {
            var parameters = new object[] { steuerId };
            return ((int) Call<int,EricPruefeIdentifikationsMerkmalFunc>(EricPruefeIdentifikationsMerkmalName, parameters)).ToEricFehlerCode();
        }

        public EricFehlerCode EricHoleFehlerText(EricFehlerCode fehlerCode, out string klartextFehler)
        {
            using (var ericRueckgabepufferHandle = new EricUTF8Buffer(this))
            {
                // fehlerCode is boxed as the EricFehlerCode enum itself rather than cast to int,
                // so the delegate declaration decides how it is marshalled.
                var ericHoleFehlerTextParams = new object[] { fehlerCode, ericRueckgabepufferHandle.Handle };
                var rc = Call<int,EricHoleFehlerTextFunc>(EricHoleFehlerTextName, ericHoleFehlerTextParams);
                klartextFehler = ericRueckgabepufferHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricHoleZertifikatFingerabdruck(EricVerschluesselungsParameter cryptoParameter, out string fingerabdruck, out string signatur)
        {
            using (var fingerabdruckHandle = new EricUTF8Buffer(this))
            using (var signaturHandle = new EricUTF8Buffer(this))
            {
                // The whole cryptoParameter object is passed, whereas
                // EricHoleZertifikatEigenschaften unpacks ZertifikatHandle and Pin. Fingerprint
                // and signature each get their own buffer, read in that order after the call.
                var ericHoleZertifikatFingerabdruckParams = new object[] { cryptoParameter, fingerabdruckHandle.Handle, signaturHandle.Handle };
                var rc =Call<int,EricHoleZertifikatFingerabdruckFunc>(EricHoleZertifikatFingerabdruckName, ericHoleZertifikatFingerabdruckParams);
                fingerabdruck = fingerabdruckHandle.Inhalt;
                signatur = signaturHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricHoleZertifikatEigenschaften(EricVerschluesselungsParameter cryptoParameter, out string zertifikatEigenschaften)
        {
            using (var eigenschaftstext = new EricUTF8Buffer(this))
            {
                // cryptoParameter must not be null: its properties are read while building the
                // array, so a null parameter throws NullReferenceException before the library is
                // reached.
                var ericHoleZertifikatEigenschaftenArgs = new object[] { cryptoParameter.ZertifikatHandle, cryptoParameter.Pin, eigenschaftstext.Handle };
                var rc = Call<int,EricHoleZertifikatEigenschaftenFunc>(EricHoleZertifikatEigenschaftenName, ericHoleZertifikatEigenschaftenArgs);
                zertifikatEigenschaften = eigenschaftstext.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricPruefeBic(string bic)
        {
            var ericPruefeBicParams = new object[] { bic };
            // The BIC goes in as a plain string; only the return code reports the result.
            return ((int) Call<int,EricPruefeBicFunc>(EricPruefeBicName, ericPruefeBicParams)).ToEricFehlerCode();
        }

        public EricFehlerCode EricPruefeIban(string iban)
        {
            var ericPruefeIbanParams = new object[] { iban };
            // Same pattern as EricPruefeBic for the IBAN.
            return ((int) Call<int,EricPruefeIbanFunc>(EricPruefeIbanName, ericPruefeIbanParams)).ToEricFehlerCode();
        }

        public EricFehlerCode EricSystemCheck()
        {
            // No arguments, so null is passed as the argument array.
            return ((int) Call<int,EricSystemCheckFunc>(EricSystemCheckName, null)).ToEricFehlerCode();
        }

        public EricFehlerCode EricPruefeBuFaNummer(string steuernummer)
        {
            var parameters = new object[] { steuernummer };
            return ((int) Call<int,EricPruefeBuFaNummerFunc>(EricPruefeBuFaNummerName, parameters)).ToEricFehlerCode();
        }

        public EricFehlerCode EricCloseHandleToCertificate(IntPtr ericZertifikatHandle)
        {
            // Takes a raw certificate handle, such as the one returned by
            // EricGetHandleToCertificate.
            var parameters = new object[] { ericZertifikatHandle };
            return ((int) Call<int,EricCloseHandleToCertificateFunc>(EricCloseHandleToCertificateName, parameters)).ToEricFehlerCode();
        }

        public EricFehlerCode EricGetHandleToCertificate(out IntPtr ericZertifikatHandle, [MarshalAs(UnmanagedType.U4)] out uint infoPinSupport, string pathToKeystore)
        {
            // Uses a dedicated base helper instead of Call with an object array, because the
            // certificate handle and the pin-support flag are out parameters that must be written
            // back to the caller.
            return CallGetHandleToCertificate<EricFehlerCode, EricGetHandleToCertificateFunc>(EricGetHandleToCertificateName, out ericZertifikatHandle, out infoPinSupport, pathToKeystore);
        }

        public EricFehlerCode EricCreateKey(string pin, string pfad, EricZertifikatsParameter zertifikatInfo)
        {
            // zertifikatInfo is boxed as an object and marshalled according to the delegate
            // declaration.
            var parameters = new object[] { pin, pfad, zertifikatInfo };
            return ((int)Call<int,EricCreateKeyFunc>(EricCreateKeyName, parameters)).ToEricFehlerCode();
        }

        public EricFehlerCode EricGetPublicKey(EricVerschluesselungsParameter cryptoParameter, out string certificate)
        {
            using (var ericRueckgabepufferHandle = new EricUTF8Buffer(this))
            {
                // The parameter object is passed whole, as in EricHoleZertifikatFingerabdruck; the
                // result text arrives in the buffer.
                var ericEricGetPublicKeyParams = new object[] { cryptoParameter, ericRueckgabepufferHandle.Handle };
                var rc = Call<int,EricGetPublicKeyFunc>(EricGetPublicKeyName, ericEricGetPublicKeyParams);
                certificate = ericRueckgabepufferHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricGetPinStatus(IntPtr ericCertificateHandle, [MarshalAs(UnmanagedType.U4)] out uint pinStatus, uint keyType)
        {
            // pinStatus is an out value, so this also goes through a dedicated helper rather than
            // Call with an object array.
            return CallGetPinStatus<EricFehlerCode, EricGetPinStatusFunc>(EricGetPinStatusName, ericCertificateHandle, out pinStatus, keyType);
        }

        public EricFehlerCode EricChangePassword(string psePath, string oldPin, string newPin)
        {
            var parameters = new object[] { psePath, oldPin, newPin };
            // All three arguments are plain strings, in the order path, old PIN, new PIN.
            return ((int) Call<int,EricChangePasswordFunc>(EricChangePasswordName, parameters)).ToEricFehlerCode();
        }

        public EricFehlerCode EricKonvertiereZertifikat(string pin, string pse)
        {
            var parameters = new object[] { pin, pse };
            // Note the argument order: pin comes first, then pse.
            return ((int) Call<int,EricKonvertiereZertifikatFunc>(EricKonvertiereZertifikatName, parameters)).ToEricFehlerCode();
        }

        public EricFehlerCode EricCheckXml(string xml, string datenartVersion, out string errorMessage)
        {
            using (var ericRueckgabepufferHandle = new EricUTF8Buffer(this))
            using (var xmlUtf8 = new EricUtf8String(xml))
            using (var version = new EricUtf8String(datenartVersion))
            {
                // Any error text ends up in errorMessage, which is read whatever rc says.
                var ericCheckXmlParams = new object[] { xmlUtf8.Utf8Ptr, version.Utf8Ptr, ericRueckgabepufferHandle.Handle };
                var rc = Call<int,EricCheckXmlFunc>(EricCheckXmlName, ericCheckXmlParams);
                errorMessage = ericRueckgabepufferHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricGetAuswahlListen(string datenartVersion, string feldkennung, out string listenInfoXml)
        {
            using (var ericRueckgabepufferHandle = new EricUTF8Buffer(this))
            using (var version = new EricUtf8String(datenartVersion))
            using (var field = new EricUtf8String(feldkennung))
            {
                // Version and field identifier go in as UTF-8 pointers, in that order, followed by
                // the buffer handle.
                var parameters = new object[] { version.Utf8Ptr, field.Utf8Ptr, ericRueckgabepufferHandle.Handle };
                var rc = Call<int,EricGetAuswahlListenFunc>(EricGetAuswahlListenName, parameters);
                listenInfoXml = ericRueckgabepufferHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricHoleFinanzaemter(string finanzamtLandNummer, out string finanzamtListeXml)
        {
            using (var ericRueckgabepufferHandle = new EricUTF8Buffer(this))
            {
                // finanzamtLandNummer goes in as a plain string, not through EricUtf8String.
                var ericHoleFinanzaemterParams = new object[] { finanzamtLandNummer, ericRueckgabepufferHandle.Handle };
                var rc = Call<int,EricHoleFinanzaemterFunc>(EricHoleFinanzaemterName, ericHoleFinanzaemterParams);
                finanzamtListeXml = ericRueckgabepufferHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricHoleFinanzamtLandNummern(out string finanzamtLandListeXml)
        {
            using (var ericRueckgabepufferHandle = new EricUTF8Buffer(this))
            {
                // The buffer handle is the only argument; the list XML comes back through it.
                var parameters = new object[] { ericRueckgabepufferHandle.Handle };
                var rc = Call<int,EricHoleFinanzamtLandNummernFunc>(EricHoleFinanzamtLandNummernName, parameters);
                finanzamtLandListeXml = ericRueckgabepufferHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricHoleTestFinanzaemter(out string testFinanzamtListeXml)
        {
            using (var buffer = new EricUTF8Buffer(this))
            {
                // Same shape as EricHoleFinanzamtLandNummern: the buffer is the only argument.
                var parameters = new object[] { buffer.Handle };
                var rc = Call<int,EricHoleTestfinanzaemterFunc>(EricHoleTestfinanzaemterName, parameters);
                testFinanzamtListeXml = buffer.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricHoleFinanzamtsdaten(string bufaNr, out string testFinanzamtDatenXml)
        {
            using (var ericRueckgabepufferHandle = new EricUTF8Buffer(this))
            {
                // bufaNr goes in as a plain string; the resulting XML is copied out through
                // Inhalt.
                var ericHoleFinanzamtsdatenParams = new object[] { bufaNr, ericRueckgabepufferHandle.Handle };
                var rc = Call<int,EricHoleFinanzamtsdatenFunc>(EricHoleFinanzamtsdatenName, ericHoleFinanzamtsdatenParams);
                testFinanzamtDatenXml = ericRueckgabepufferHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricCreateTh(string xml, string verfahren, string datenart, string vorgang, string testmerker, string herstellerid, string datenLieferant, string versionClient, string publicKey, out string xmlRueckgabe)
        {
            // All nine text inputs are converted to UTF-8 and kept alive for the call; the buffer
            // is declared first, so it is disposed last.
            using (var ericRueckgabepufferHandle = new EricUTF8Buffer(this))
            using (var xmlUtf8 = new EricUtf8String(xml))
            using (var verfahrenUtf8 = new EricUtf8String(verfahren))
            using (var datenartUtf8 = new EricUtf8String(datenart))
            using (var vorgangUtf8 = new EricUtf8String(vorgang))
            using (var testmerkerUtf8 = new EricUtf8String(testmerker))
            using (var herstelleridUtf8 = new EricUtf8String(herstellerid))
            using (var datenLieferantUtf8 = new EricUtf8String(datenLieferant))
            using (var versionClientUtf8 = new EricUtf8String(versionClient))
            using (var publicKeyUtf8 = new EricUtf8String(publicKey))
            {
                // The array order follows the method's parameter order, ending with the buffer
                // handle, and must match the native function.
                var ericCreateThParams = new object[] { 
                    xmlUtf8.Utf8Ptr,
                    verfahrenUtf8.Utf8Ptr,
                    datenartUtf8.Utf8Ptr,
                    vorgangUtf8.Utf8Ptr,
                    testmerkerUtf8.Utf8Ptr,
                    herstelleridUtf8.Utf8Ptr,
                    datenLieferantUtf8.Utf8Ptr,
                    versionClientUtf8.Utf8Ptr,
                    publicKeyUtf8.Utf8Ptr,
                    ericRueckgabepufferHandle.Handle
                };
                var rc = Call<int,EricCreateThFunc>(EricCreateThName, ericCreateThParams);
                xmlRueckgabe = ericRueckgabepufferHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        /// <summary>
        /// Splits a server answer into four parts, each landing in its own buffer; all four are
        /// copied out after the call whatever rc says.
        /// </summary>
        public EricFehlerCode EricGetErrorMessagesFromXmlAnswer(string xml, out string transferTicket, out string returnCodeTransferHeader, out string errorMessageTransferHeader, out string returnCodesAndErrorMessagesNutzdatenHeader)
        {
            using (var ticketHandle = new EricUTF8Buffer(this))
            using (var rcTranferHeaderHandle = new EricUTF8Buffer(this))
            using (var errorMessageTransferHeaderHandle = new EricUTF8Buffer(this))
            using (var rcMessagesNutzdatenHeaderHandle = new EricUTF8Buffer(this))
            using (var xmlUtf8 = new EricUtf8String(xml))
            {
                var myParams = new object[]
                {
                    xmlUtf8.Utf8Ptr,
                    ticketHandle.Handle,
                    rcTranferHeaderHandle.Handle,
                    errorMessageTransferHeaderHandle.Handle,
                    rcMessagesNutzdatenHeaderHandle.Handle
                };
                var rc = Call<int,EricGetErrormessagesFromXmlAnswerFunc>(EricGetErrormessagesFromXmlAnswerName, myParams);
                transferTicket = ticketHandle.Inhalt;
                returnCodeTransferHeader = rcTranferHeaderHandle.Inhalt;
                errorMessageTransferHeader = errorMessageTransferHeaderHandle.Inhalt;
                returnCodesAndErrorMessagesNutzdatenHeader = rcMessagesNutzdatenHeaderHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricMakeElsterStnr(string steuernrBescheid, string landesnr, string bundesfinanzamtsnr, out string elsterSteuernr)
        {
            using (var ericRueckgabepufferHandle = new EricUTF8Buffer(this))
            {
                // The three number parts are plain strings in the order notice number, state
                // number, office number; the combined number comes back through the buffer.
                var ericMakeElsterStnrParams = new object[] { steuernrBescheid, landesnr, bundesfinanzamtsnr, ericRueckgabepufferHandle.Handle };
                var rc = Call<int,EricMakeElsterStnrFunc>(EricMakeElsterStnrName, ericMakeElsterStnrParams);
                elsterSteuernr = ericRueckgabepufferHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricVersion(out string versionInfoXml)
        {
            using (var ericRueckgabepufferHandle = new EricUTF8Buffer(this))
            {
                // The only argument is the buffer that receives the version XML.
                var parameters = new object[] { ericRueckgabepufferHandle.Handle };
                var rc = Call<int,EricVersionFunc>(EricVersionName, parameters);
                versionInfoXml = ericRueckgabepufferHandle.Inhalt;
                return rc.ToEricFehlerCode();
            }
        }

        public EricFehlerCode EricRegisterGlobalenFortschrittCallback(EricProgressCallback callback, object data)
        {
            // Register turns the delegate into a native pointer; IntPtr.Zero goes into the native
            // user-data slot.
            var callbackPtr = Register(callback);
            var parameters = new object[] { callbackPtr, IntPtr.Zero };
            return ((int) Call<int, EricRegisterGlobalenFortschrittCallbackFunc>(EricRegistriereGlobalenFortschrittCallbackName, parameters)).ToEricFehlerCode();
        }

        public EricFehlerCode EricRegisterFortschrittCallback(EricProgressCallback callback, object data)
        {
            // Same pattern as the global progress registration, but aimed at a different export.
            var callbackPtr = Register(callback);
            var parameters = new object[] { callbackPtr, IntPtr.Zero };
            return ((int) Call<int, EricRegisterFortschrittCallbackFunc>(EricRegistriereFortschrittCallbackName, parameters)).ToEricFehlerCode();
        }

        public EricFehlerCode EricRegisterPdfCallback(EricPdfCallback callback, object data)
        {
            // Same pattern for the PDF callback: pointer from Register, IntPtr.Zero as user data.
            var callbackPtr = Register(callback);
            var parameters = new object[] { callbackPtr, IntPtr.Zero };
            return ((int) Call<int, EricRegisterPdfCallbackFunc>(EricRegistrierePdfCallbackName, parameters)).ToEricFehlerCode();
        }

        public EricFehlerCode EricRegisterLogCallback(EricLogCallback callback, bool writeEricLogFile, object data)
        {
            // The user callback is wrapped in an EricLogCallbackHelper whose lambda ignores the
            // native pointer argument and forwards the managed data object instead. As a result,
            // data reaches the callback through the closure rather than through the library.
            var callbackPtr = Register(new EricLogCallbackHelper((category, level, message, ptr) => {
                // call the actual callback
                callback(category, level, message, data);
            }));
            // writeEricLogFile becomes a uint via Convert.ToUInt32: true gives 1 and false gives
            // 0. The user-data slot is IntPtr.Zero, since data already travels in the closure.
            var parameters = new object[] { callbackPtr, Convert.ToUInt32(writeEricLogFile), IntPtr.Zero };
            return ((int) Call<int, EricRegisterLogCallbackFunc>(EricRegistriereLogCallbackName, parameters)).ToEricFehlerCode();
        }

        /// <summary>
        /// Deregister a previously registered callback: Deregister and mark the callback function for release
        /// </summary>
        /// <param name="callback">callback function to de-register</param>
        public void EricUnregisterGlobalenFortschrittCallback(EricProgressCallback callback)
        {
            // Unregister runs first; the registration export is then called with an array of two
            // null entries, for the callback and the user data.
            Unregister(callback);

            var parameters = new object[2];
            Call<EricRegisterGlobalenFortschrittCallbackFunc>(EricRegistriereGlobalenFortschrittCallbackName, parameters);
        }

        /// <summary>
        /// Deregister a previously registered callback: Deregister and mark the callback function for release
        /// </summary>
        /// <param name="callback">callback function to de-register</param>
        public void EricUnregisterFortschrittCallback(EricProgressCallback callback)
        {
            // Same order as for the global progress callback: Unregister first, then the
            // registration export with two null entries.
            Unregister(callback);

            var parameters = new object[2];
            Call<EricRegisterFortschrittCallbackFunc>(EricRegistriereFortschrittCallbackName, parameters);
        }

        /// <summary>
        /// Deregister a previously registered callback: Deregister and mark the callback function for release
        /// </summary>
        /// <param name="callback">callback function to de-register</param>
        public void EricUnregisterLogCallback(EricLogCallback callback)
        {
            // Unregister is given the caller's delegate, which is then followed by a native call
            // with empty arguments.
            Unregister(callback);

            // Three entries to match the log registration signature: null callback, 0 for the
            // log-file flag and null user data.
            var parameters = new object[3] { null, 0, null };
            Call<EricRegisterLogCallbackFunc>(EricRegistriereLogCallbackName, parameters);
        }

        /// <summary>
        /// Deregister a previously registered callback: Deregister and mark the callback function for release
        /// </summary>
        /// <param name="callback">callback function to de-register</param>
        public void EricUnregisterPdfCallback(EricPdfCallback callback)
        {
            // Same pattern: release through Unregister, then call the PDF registration export with
            // two null entries.
            Unregister(callback);

            var parameters = new object[2];
            Call<EricRegisterPdfCallbackFunc>(EricRegistrierePdfCallbackName, parameters);
        }

        /// <summary>
        /// This and the next three methods work on raw return-buffer handles, the same kind of
        /// handle passed as Handle elsewhere in this class. This one takes no arguments and returns
        /// the new handle.
        /// </summary>
        public IntPtr EricRueckgabepufferErzeugen()
        {
            return Call<EricRueckgabepufferErzeugenFunc>(EricRueckgabepufferErzeugenName);
        }

        /// <summary>
        /// Returns a pointer to the buffer contents, not a string; turning it into text is left to
        /// the caller, together with the length from EricRueckgabepufferLaenge.
        /// </summary>
        public IntPtr EricRueckgabepufferInhalt(IntPtr ericRueckgabepufferHandle)
        {
            var parameters = new object[] { ericRueckgabepufferHandle };
            return Call<IntPtr,EricRueckgabepufferInhaltFunc>(EricRueckgabepufferInhaltName, parameters);
        }

        public int EricRueckgabepufferLaenge(IntPtr ericRueckgabepufferHandle)
        {
            var parameters = new object[] { ericRueckgabepufferHandle };
            // The length comes back as an int from the native call, without any conversion.
            return Call<int,EricRueckgabepufferLaengeFunc>(EricRueckgabepufferLaengeName, parameters);
        }

        public EricFehlerCode EricRueckgabepufferFreigeben(IntPtr ericRueckgabepufferHandle)
        {
            var parameters = new object[] { ericRueckgabepufferHandle };
            // The result is requested from Call as EricFehlerCode directly, without the
            // int-to-code conversion the other wrappers apply.
            return Call<EricFehlerCode, EricRueckgabepufferFreigebenFunc>(EricRueckgabepufferFreigebenName, parameters);
        }
        #endregion
    }
}
