/*
 * Declares one delegate type per native entry point, so that each export can be bound to a typed
 * function pointer and called. Every delegate returns the native int result code, except the
 * buffer functions, which return a handle or pointer. Parameter order and types must match the
 * native signatures exactly, since a mismatch is not detected when binding and corrupts the call.
 * Reference-type structs such as EricDruckParameter are marshalled as pointers, and a null
 * instance goes over as a null pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Lannetra.Components.EricWrapper.NativeBindings.EricTypes
{
    // The exports of ericapi.dll called by EricNativeBindings, one delegate type each. Text
    // parameters are passed as UTF-8, either as EricUtf8String pointers or marshalled from
    // strings; buffers and certificates are handles.

    public delegate int EricInitialisiere([MarshalAs(UnmanagedType.LPUTF8Str)] string pluginPfad, [MarshalAs(UnmanagedType.LPUTF8Str)] string logPfad);
    public delegate int EricBeende();
    /// <summary>
    /// transferHandle is marked In, Out so that values the native side writes into the transfer
    /// parameter are copied back to the managed object; the print and crypto parameters only go in.
    /// </summary>
    public delegate int EricBearbeiteVorgangFunc(IntPtr datenpuffer, IntPtr datenartVersion, uint bearbeitungsFlags, EricDruckParameter druckParameter, EricVerschluesselungsParameter cryptoParameter, [In, Out] EricTransferParameter transferHandle, IntPtr rueckgabeXmlPuffer, IntPtr serverantwortXmlPuffer);
    /// <summary>
    /// The certificate travels as an opaque handle from EricGetHandleToCertificateFunc, and the PIN
    /// as a UTF-8 string.
    /// </summary>
    public delegate int EricDekodiereDatenFunc(IntPtr zertifikatHandle, [MarshalAs(UnmanagedType.LPUTF8Str)] string pin, [MarshalAs(UnmanagedType.LPUTF8Str)] string base64Eingabe, IntPtr rueckgabeXmlPuffer);
    public delegate int EricEinstellungAlleZuruecksetzenFunc();
    public delegate int EricEinstellungLesenFunc(IntPtr name, IntPtr rueckgabePuffer);
    public delegate int EricEinstellungSetzenFunc(IntPtr name, IntPtr wert);
    public delegate int EricEinstellungZuruecksetzenFunc(IntPtr name);
    public delegate int EricEntladePluginsFunc();
    public delegate int EricFormatStNrFunc([MarshalAs(UnmanagedType.LPUTF8Str)] string eingabeSteuernummer, IntPtr rueckgabePuffer);
    public delegate int EricPruefeSteuernummerFunc([MarshalAs(UnmanagedType.LPUTF8Str)] string steuernummer);
    public delegate int EricPruefeZertifikatPinFunc([MarshalAs(UnmanagedType.LPUTF8Str)] string pathToKeystore, [MarshalAs(UnmanagedType.LPUTF8Str)] string pin, uint keyType);
    public delegate int EricPruefeIdentifikationsMerkmalFunc([MarshalAs(UnmanagedType.LPUTF8Str)] string steuerId);
    /// <summary>
    /// fehlerkode is the raw int here; the interface takes it as EricFehlerCode.
    /// </summary>
    public delegate int EricHoleFehlerTextFunc(int fehlerkode, IntPtr rueckgabePuffer);
    public delegate int EricHoleZertifikatFingerabdruckFunc(EricVerschluesselungsParameter cryptoParameter, IntPtr fingerabdruckPuffer, IntPtr signaturPuffer);
    public delegate int EricHoleZertifikatEigenschaftenFunc(IntPtr zertifikatHandle, [MarshalAs(UnmanagedType.LPUTF8Str)] string pin, IntPtr rueckgabeXmlPuffer);
    public delegate int EricPruefeBicFunc([MarshalAs(UnmanagedType.LPUTF8Str)] string bic);
    public delegate int EricPruefeIbanFunc([MarshalAs(UnmanagedType.LPUTF8Str)] string iban);
    public delegate int EricSystemCheckFunc();
    public delegate int EricPruefeBuFaNummerFunc([MarshalAs(UnmanagedType.LPUTF8Str)] string steuernummer);
    public delegate int EricCloseHandleToCertificateFunc(IntPtr zertifikatHandle);
    /// <summary>
    /// Both out parameters are written by the native side; the handle stays open until it is passed
    /// to EricCloseHandleToCertificateFunc.
    /// </summary>
    public delegate int EricGetHandleToCertificateFunc(out IntPtr zertifikatHandle, out uint infoPinSupport, [MarshalAs(UnmanagedType.LPUTF8Str)] string pathToKeystore);
    public delegate int EricCreateKeyFunc([MarshalAs(UnmanagedType.LPUTF8Str)] string pin, [MarshalAs(UnmanagedType.LPUTF8Str)] string pfad, EricZertifikatsParameter zertifikatInfo);
    public delegate int EricGetPublicKeyFunc(EricVerschluesselungsParameter cryptoParameter, IntPtr rueckgabePuffer);
    public delegate int EricGetPinStatusFunc(IntPtr zertifikatHandle, out uint pinStatus, uint keyType);
    public delegate int EricChangePasswordFunc([MarshalAs(UnmanagedType.LPUTF8Str)] string psePath, [MarshalAs(UnmanagedType.LPUTF8Str)] string oldPin, [MarshalAs(UnmanagedType.LPUTF8Str)] string newPin);
    public delegate int EricKonvertiereZertifikatFunc([MarshalAs(UnmanagedType.LPUTF8Str)] string pin, [MarshalAs(UnmanagedType.LPUTF8Str)] string pse);
    public delegate int EricCheckXmlFunc(IntPtr xml, IntPtr datenartVersion, IntPtr fehlertextPuffer);
    public delegate int EricGetAuswahlListenFunc(IntPtr datenartVersion, IntPtr feldkennung, IntPtr rueckgabeXmlPuffer);
    public delegate int EricHoleFinanzaemterFunc([MarshalAs(UnmanagedType.LPUTF8Str)] string finanzamtLandNummer, IntPtr rueckgabeXmlPuffer);
    public delegate int EricHoleFinanzamtLandNummernFunc(IntPtr rueckgabeXmlPuffer);
    public delegate int EricHoleTestfinanzaemterFunc(IntPtr rueckgabeXmlPuffer);
    public delegate int EricHoleFinanzamtsdatenFunc([MarshalAs(UnmanagedType.LPUTF8Str)] string bufaNr, IntPtr rueckgabeXmlPuffer);
    /// <summary>
    /// Every text argument here is a pointer, so the caller must turn each one into a UTF-8 buffer
    /// and keep that buffer alive for the whole call.
    /// </summary>
    public delegate int EricCreateThFunc(IntPtr xml, IntPtr verfahren, IntPtr datenart, IntPtr vorgang, IntPtr testmerker, IntPtr herstellerId, IntPtr datenLieferant, IntPtr versionClient, IntPtr publicKey, IntPtr xmlRueckgabePuffer);
    public delegate int EricGetErrormessagesFromXmlAnswerFunc(IntPtr xml, IntPtr transferticketPuffer, IntPtr returncodeTHPuffer, IntPtr fehlertextTHPuffer, IntPtr returncodesUndFehlertexteNDHXmlPuffer);
    public delegate int EricMakeElsterStnrFunc([MarshalAs(UnmanagedType.LPUTF8Str)] string steuernrBescheid, [MarshalAs(UnmanagedType.LPUTF8Str)] string landesnr, [MarshalAs(UnmanagedType.LPUTF8Str)] string bundesfinanzamtsnr, IntPtr steuernrPuffer);
    public delegate int EricVersionFunc(IntPtr rueckgabeXmlPuffer);
    /// <summary>
    /// Callbacks go over as a raw function pointer plus a user-data pointer; a delegate turned into
    /// such a pointer must stay referenced on the managed side while it is registered, or the
    /// garbage collector may reclaim it.
    /// </summary>
    public delegate int EricRegisterGlobalenFortschrittCallbackFunc(IntPtr funktion, IntPtr benutzerdaten);
    public delegate int EricRegisterFortschrittCallbackFunc(IntPtr funktion, IntPtr benutzerdaten);
    public delegate int EricRegisterPdfCallbackFunc(IntPtr funktion, IntPtr benutzerdaten);
    /// <summary>
    /// schreibeEricLogDatei is a uint flag here, while the interface takes it as a bool.
    /// </summary>
    public delegate int EricRegisterLogCallbackFunc(IntPtr funktion, uint schreibeEricLogDatei, IntPtr benutzerdaten);
    /// <summary>
    /// Creates a return buffer whose handle is what the ...Puffer parameters above take; its
    /// content and length are read with the next two delegates, and it is released with
    /// EricRueckgabepufferFreigebenFunc.
    /// </summary>
    public delegate IntPtr EricRueckgabepufferErzeugenFunc();
    public delegate IntPtr EricRueckgabepufferInhaltFunc(IntPtr handle);
    public delegate int EricRueckgabepufferLaengeFunc(IntPtr handle);
    public delegate int EricRueckgabepufferFreigebenFunc(IntPtr handle);
}
