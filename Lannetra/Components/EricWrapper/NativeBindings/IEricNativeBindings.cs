/*
 * Defines the managed face of the ERiC bindings. It offers the same functions as the delegates,
 * but returns EricFehlerCode instead of int and takes strings instead of UTF-8 pointers. Results
 * come back as out strings instead of return-buffer handles. Callback registration takes managed
 * delegates plus an object, and each register method has an unregister counterpart that takes the
 * same delegate.
 */
using System;
using System.Runtime.InteropServices;

using Lannetra.Components.EricWrapper.NativeBindings.EricTypes;

namespace Lannetra.Components.EricWrapper.NativeBindings
{
    /// <summary>
    /// The ERiC functions offered by EricNativeBindings.
    /// </summary>
    public interface IEricNativeBindings
    {
        EricFehlerCode EricInitialisiere(string pluginPfad, string logPfad);
        EricFehlerCode EricBeende();
        /// <summary>
        /// Both XML results come back as out strings, but the native call takes return-buffer
        /// handles for them, so an implementation has to create, read and free those buffers around
        /// the call.
        /// </summary>
        EricFehlerCode EricBearbeiteVorgang(string datenpuffer, string datenartVersion, EricBearbeitung bearbeitung, EricDruckParameter druckParameter, EricVerschluesselungsParameter cryptoParameter, EricTransferParameter transferHandle, out string rueckgabeXml, out string serverantwortXml);
        /// <summary>
        /// Takes the whole crypto parameter, whereas the native delegate takes a certificate handle
        /// and a PIN separately.
        /// </summary>
        EricFehlerCode EricDekodiereDaten(EricVerschluesselungsParameter verschluesselungsParameter, string eingabe, out string decodedXml);
        EricFehlerCode EricEinstellungAlleZuruecksetzen();
        EricFehlerCode EricEinstellungLesen(string name, out string wert);
        EricFehlerCode EricEinstellungSetzen(string name, string wert);
        EricFehlerCode EricEinstellungZuruecksetzen(string name);
        EricFehlerCode EricEntladePlugins();
        EricFehlerCode EricFormatStNr(string eingabeSteuernummer, out string formattedSteuerNr);
        EricFehlerCode EricPruefeSteuernummer(string steuernummer);
        EricFehlerCode EricPruefeZertifikatPin(string pathToKeystore, string pin, uint keyType);
        EricFehlerCode EricPruefeIdentifikationsMerkmal(string steuerId);
        /// <summary>
        /// Takes an EricFehlerCode where the native delegate takes an int.
        /// </summary>
        EricFehlerCode EricHoleFehlerText(EricFehlerCode fehlerCode, out string klartextFehler);
        EricFehlerCode EricHoleZertifikatFingerabdruck(EricVerschluesselungsParameter cryptoParameter, out string fingerabdruck, out string signatur);
        EricFehlerCode EricHoleZertifikatEigenschaften(EricVerschluesselungsParameter cryptoParameter, out string zertifikatEigenschaften);
        EricFehlerCode EricPruefeBic(string bic);
        EricFehlerCode EricPruefeIban(string iban);
        EricFehlerCode EricSystemCheck();
        EricFehlerCode EricPruefeBuFaNummer(string steuernummer);
        EricFehlerCode EricCloseHandleToCertificate(IntPtr ericZertifikatHandle);
        /// <summary>
        /// The handle and infoPinSupport come from the native side; the handle must later be passed
        /// to EricCloseHandleToCertificate.
        /// </summary>
        EricFehlerCode EricGetHandleToCertificate(out IntPtr ericZertifikatHandle, [MarshalAs(UnmanagedType.U4)] out uint infoPinSupport, string pathToKeystore);
        EricFehlerCode EricCreateKey(string pin, string pfad, EricZertifikatsParameter zertifikatInfo);
        EricFehlerCode EricGetPublicKey(EricVerschluesselungsParameter cryptoParameter, out string certificate);
        EricFehlerCode EricGetPinStatus(IntPtr ericCertificateHandle, [MarshalAs(UnmanagedType.U4)] out uint pinStatus, uint keyType);
        EricFehlerCode EricChangePassword(string psePath, string oldPin, string newPin);
        EricFehlerCode EricKonvertiereZertifikat(string pin, string pse);
        EricFehlerCode EricCheckXml(string xml, string datenartVersion, out string errorMessage);
        EricFehlerCode EricGetAuswahlListen(string datenartVersion, string feldkennung, out string listenInfoXml);
        EricFehlerCode EricHoleFinanzaemter(string finanzamtLandNummer, out string finanzamtListeXml);
        EricFehlerCode EricHoleFinanzamtLandNummern(out string finanzamtLandListeXml);
        EricFehlerCode EricHoleTestFinanzaemter(out string testFinanzamtListeXml);
        EricFehlerCode EricHoleFinanzamtsdaten(string bufaNr, out string testFinanzamtDatenXml);
        EricFehlerCode EricCreateTh(string xml, string verfahren, string datenart, string vorgang, string testmerker, string herstellerid, string datenLieferant, string versionClient, string publicKey, out string xmlRueckgabe);
        /// <summary>
        /// A single XML answer is split into four out strings, covering the transfer header and the
        /// data headers.
        /// </summary>
        EricFehlerCode EricGetErrorMessagesFromXmlAnswer(string xml, out string transferTicket, out string returnCodeTransferHeader, out string errorMessageTransferHeader, out string returnCodesAndErrorMessagesNutzdatenHeader);
        EricFehlerCode EricMakeElsterStnr(string steuernrBescheid, string landesnr, string bundesfinanzamtsnr, out string elsterSteuernr);
        EricFehlerCode EricVersion(out string versionInfoXml);
        /// <summary>
        /// data is an arbitrary object here, whereas the native delegate takes a pointer.
        /// </summary>
        EricFehlerCode EricRegisterGlobalenFortschrittCallback(EricProgressCallback callback, object data);
        EricFehlerCode EricRegisterFortschrittCallback(EricProgressCallback callback, object data);
        EricFehlerCode EricRegisterPdfCallback(EricPdfCallback callback, object data);
        EricFehlerCode EricRegisterLogCallback(EricLogCallback callback, bool writeEricLogFile, object data);
        /// <summary>
        /// Unregistering takes only the callback, so an implementation has to find the registration
        /// by that delegate.
        /// </summary>
        void EricUnregisterGlobalenFortschrittCallback(EricProgressCallback callback);
        void EricUnregisterFortschrittCallback(EricProgressCallback callback);
        void EricUnregisterLogCallback(EricLogCallback callback);
        void EricUnregisterPdfCallback(EricPdfCallback callback);
        /// <summary>
        /// These four expose the raw return buffer; a handle from EricRueckgabepufferErzeugen
        /// belongs to the caller until it is passed to EricRueckgabepufferFreigeben.
        /// </summary>
        IntPtr EricRueckgabepufferErzeugen();
        IntPtr EricRueckgabepufferInhalt(IntPtr ericRueckgabepufferHandle);
        int EricRueckgabepufferLaenge(IntPtr ericRueckgabepufferHandle);
        EricFehlerCode EricRueckgabepufferFreigeben(IntPtr ericRueckgabepufferHandle);
    }
}
