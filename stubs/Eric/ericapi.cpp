// Stand-in for ericapi.dll / libericapi.so, the ERiC library (ELSTER Rich Client) of the German tax
// administration, which can't be had here. It exports the functions that
// Lannetra/Components/EricWrapper/NativeBindings/EricNativeBindings.cs calls, with ERiC's result codes, and
// does the public, small parts of the work itself:
//  - return buffers, settings kept in memory, progress/log/PDF callbacks, eric.log in the log path;
//  - checks: IBAN (country, length, mod 97), BIC form, identification number (digit rules and ISO 7064
//    check digit), tax number and tax office number forms after the federal 13-digit scheme, XML
//    well-formedness and, where <plugin path>/<Datenartversion>.xsd exists, schema validation;
//  - tax number format per Land (Bescheid format <-> 13-digit ELSTER format);
//  - tax office lists from <plugin path>/finanzaemter.xml (the data ERiC's commonData plugin holds),
//    selection lists from the enumerations of <plugin path>/<Datenartversion>.xsd;
//  - certificate functions on a PKCS#12 key store file and the PIN given (OpenSSL): handle, PIN check
//    and status, properties, fingerprint and its signature, public key, key creation
//    (eric_private.p12 + eric_public.cer, as ERiC does), PIN change, conversion;
//  - EricBearbeiteVorgang: reads, checks and prints (PDF) the case and answers with a receipt built
//    from it; sending needs the tax server, which is never reachable here, so a send answers
//    ERIC_TRANSFER_ERR_CONNECTSERVER (or _PROXYCONNECT with a proxy set), as ERiC does offline;
//  - base64 decoding (and CMS decryption with the certificate when a handle is given), the transfer
//    header built from its arguments, the codes and texts of a server answer.
// Build (Linux): g++ -shared -fPIC -O2 -o OUTDIR/ericapi.dll ericapi.cpp -I/usr/include/libxml2 -lxml2 -lcrypto

#include <cstdint>
#include <cstdio>
#include <cstring>
#include <ctime>
#include <map>
#include <set>
#include <string>
#include <vector>
#include <dirent.h>
#include <dlfcn.h>
#include <sys/stat.h>
#include <libxml/parser.h>
#include <libxml/tree.h>
#include <libxml/xpath.h>
#include <libxml/xmlschemas.h>
#include <openssl/bio.h>
#include <openssl/cms.h>
#include <openssl/evp.h>
#include <openssl/pkcs12.h>
#include <openssl/rand.h>
#include <openssl/x509.h>

#define EXPORT extern "C" __attribute__((visibility("default")))

using std::string;

enum
{
    ERIC_OK = 0,
    ERIC_GLOBAL_PRUEF_FEHLER = 610001002,
    ERIC_GLOBAL_FEHLERMELDUNG_NICHT_VORHANDEN = 610001007,
    ERIC_GLOBAL_KEINE_DATEN_VORHANDEN = 610001008,
    ERIC_GLOBAL_DATEI_NICHT_GEFUNDEN = 610001014,
    ERIC_GLOBAL_STEUERNUMMER_UNGUELTIG = 610001034,
    ERIC_GLOBAL_STEUERNUMMER_FALSCHE_LAENGE = 610001035,
    ERIC_GLOBAL_STEUERNUMMER_NICHT_NUMERISCH = 610001036,
    ERIC_GLOBAL_LANDESNUMMER_UNBEKANNT = 610001037,
    ERIC_GLOBAL_BUFANR_UNBEKANNT = 610001038,
    ERIC_GLOBAL_LANDESNUMMER_BUFANR = 610001039,
    ERIC_GLOBAL_DATENARTVERSION_UNBEKANNT = 610001042,
    ERIC_GLOBAL_DATENARTVERSION_XML_INKONSISTENT = 610001044,
    ERIC_GLOBAL_COMMONDATA_NICHT_VERFUEGBAR = 610001045,
    ERIC_GLOBAL_NICHT_INITIALISIERT = 610001081,
    ERIC_GLOBAL_MEHRFACHE_INITIALISIERUNG = 610001082,
    ERIC_GLOBAL_VERSCHLUESSELUNGS_PARAMETER_NICHT_ANGEGEBEN = 610001206,
    ERIC_GLOBAL_UNGUELTIGER_PARAMETER = 610001222,
    ERIC_GLOBAL_IBAN_FORMALER_FEHLER = 610001501,
    ERIC_GLOBAL_IBAN_LAENDERCODE_FEHLER = 610001502,
    ERIC_GLOBAL_IBAN_LANDESFORMAT_FEHLER = 610001503,
    ERIC_GLOBAL_IBAN_PRUEFZIFFER_FEHLER = 610001504,
    ERIC_GLOBAL_BIC_FORMALER_FEHLER = 610001510,
    ERIC_GLOBAL_BIC_LAENDERCODE_FEHLER = 610001511,
    ERIC_GLOBAL_IDNUMMER_UNGUELTIG = 610001525,
    ERIC_GLOBAL_NULL_PARAMETER = 610001526,
    ERIC_GLOBAL_EINSTELLUNG_NAME_UNGUELTIG = 610001860,
    ERIC_GLOBAL_EINSTELLUNG_WERT_UNGUELTIG = 610001861,
    ERIC_GLOBAL_ERR_DEKODIEREN = 610001862,
    ERIC_TRANSFER_ERR_PROXYCONNECT = 610101276,
    ERIC_TRANSFER_ERR_CONNECTSERVER = 610101278,
    ERIC_CRYPT_ERROR_CREATE_KEY = 610201016,
    ERIC_CRYPT_E_INVALID_HANDLE = 610201101,
    ERIC_CRYPT_E_PSE_PATH = 610201105,
    ERIC_CRYPT_E_PIN_WRONG = 610201106,
    ERIC_CRYPT_E_P12_DECODE = 610201112,
    ERIC_CRYPT_E_DECRYPT = 610201125,
    ERIC_CRYPT_PIN_BENOETIGT = 610201205,
    ERIC_CRYPT_PIN_STAERKE_NICHT_AUSREICHEND = 610201206,
    ERIC_CRYPT_ZERTIFIKATSPFAD_KEIN_VERZEICHNIS = 610201209,
    ERIC_CRYPT_ZERTIFIKATSDATEI_EXISTIERT_BEREITS = 610201210,
    ERIC_CRYPT_PIN_ENTHAELT_UNGUELTIGE_ZEICHEN = 610201211,
    ERIC_IO_PARSE_FEHLER = 610301006,
    ERIC_IO_READER_SCHEMA_VALIDIERUNGSFEHLER = 610301200,
    ERIC_IO_DATENTEILNOTFOUND = 610301252,
    ERIC_PRINT_UNGUELTIGER_DATEI_PFAD = 610501004
};

static const std::map<int, const char*> fehlertexte = {
    { ERIC_OK, "Verarbeitung fehlerfrei." },
    { ERIC_GLOBAL_PRUEF_FEHLER, "Fehler während der Plausibilitätsprüfung, Datensatz nicht plausibel." },
    { ERIC_GLOBAL_FEHLERMELDUNG_NICHT_VORHANDEN, "Keine Klartextfehlermeldung vorhanden." },
    { ERIC_GLOBAL_KEINE_DATEN_VORHANDEN, "Für den übergebenen Wert sind keine Daten vorhanden." },
    { ERIC_GLOBAL_DATEI_NICHT_GEFUNDEN, "Datei nicht gefunden." },
    { ERIC_GLOBAL_STEUERNUMMER_UNGUELTIG, "Ungültige Steuernummer." },
    { ERIC_GLOBAL_STEUERNUMMER_FALSCHE_LAENGE, "Ungültige Steuernummer: Es werden 13 Stellen erwartet." },
    { ERIC_GLOBAL_STEUERNUMMER_NICHT_NUMERISCH, "Ungültige Steuernummer: Es werden nur Ziffern erwartet." },
    { ERIC_GLOBAL_LANDESNUMMER_UNBEKANNT, "Ungültige Landesnummer." },
    { ERIC_GLOBAL_BUFANR_UNBEKANNT, "Ungültige Bundesfinanzamtsnummer." },
    { ERIC_GLOBAL_LANDESNUMMER_BUFANR, "Ungültige Bundesfinanzamtsnummer." },
    { ERIC_GLOBAL_DATENARTVERSION_UNBEKANNT, "Die übergebene Datenartversion ist unbekannt." },
    { ERIC_GLOBAL_DATENARTVERSION_XML_INKONSISTENT, "Die übergebene Datenartversion passt nicht zum Eingangs-XML." },
    { ERIC_GLOBAL_COMMONDATA_NICHT_VERFUEGBAR, "Das Plugin 'commonData' konnte nicht geladen werden oder bietet einen benötigten Service nicht an." },
    { ERIC_GLOBAL_NICHT_INITIALISIERT, "Der Singlethread-ERiC wurde nicht mit EricInitialisiere initialisiert." },
    { ERIC_GLOBAL_MEHRFACHE_INITIALISIERUNG, "Der Singlethread-ERiC wurde bereits mit EricInitialisiere initialisiert." },
    { ERIC_GLOBAL_VERSCHLUESSELUNGS_PARAMETER_NICHT_ANGEGEBEN, "Verschlüsselter/authentifizierter Versand gewünscht, aber keine notwendigen Verschlüsselungsparameter angegeben." },
    { ERIC_GLOBAL_UNGUELTIGER_PARAMETER, "Die angegebenen Parameter sind ungültig oder unvollständig." },
    { ERIC_GLOBAL_IBAN_FORMALER_FEHLER, "Ungültige IBAN: IBAN muss aus zweistelligem Ländercode gefolgt von zweistelliger Prüfziffer gefolgt von der Basic Bank Account Number bestehen." },
    { ERIC_GLOBAL_IBAN_LAENDERCODE_FEHLER, "Ungültige IBAN: Der angegebene Ländercode ist ungültig oder wird aktuell im ELSTER-Verfahren nicht unterstützt." },
    { ERIC_GLOBAL_IBAN_LANDESFORMAT_FEHLER, "Ungültige IBAN: Die angegebene IBAN entspricht nicht dem für das angegebene Land definierten formalen Aufbau der IBAN." },
    { ERIC_GLOBAL_IBAN_PRUEFZIFFER_FEHLER, "Ungültige IBAN: Die Prüfziffernberechnung zur angegebenen IBAN führt zu einer abweichenden Prüfziffer." },
    { ERIC_GLOBAL_BIC_FORMALER_FEHLER, "Ungültiger BIC: Der formale Aufbau des angegeben BIC ist ungültig." },
    { ERIC_GLOBAL_BIC_LAENDERCODE_FEHLER, "Ungültiger BIC: Der angegebene Ländercode ist ungültig oder wird aktuell im ELSTER-Verfahren nicht unterstützt." },
    { ERIC_GLOBAL_IDNUMMER_UNGUELTIG, "Die übergebene IDNummer ist ungültig." },
    { ERIC_GLOBAL_NULL_PARAMETER, "Es wurde der Parameter NULL übergeben." },
    { ERIC_GLOBAL_EINSTELLUNG_NAME_UNGUELTIG, "Ungültiger Name für Einstellung." },
    { ERIC_GLOBAL_EINSTELLUNG_WERT_UNGUELTIG, "Ungültiger Wert für Einstellung." },
    { ERIC_GLOBAL_ERR_DEKODIEREN, "Fehler beim Dekodieren." },
    { ERIC_TRANSFER_ERR_PROXYCONNECT, "Verbindung zum ProxyServer konnte nicht aufgebaut werden." },
    { ERIC_TRANSFER_ERR_CONNECTSERVER, "Zu den Servern konnte keine Verbindung aufgebaut werden." },
    { ERIC_CRYPT_ERROR_CREATE_KEY, "Fehler bei der Schlüsselerzeugung." },
    { ERIC_CRYPT_E_INVALID_HANDLE, "eSigner: Ungültiges Token Handle." },
    { ERIC_CRYPT_E_PSE_PATH, "eSigner: Ungültiger PSE Pfad." },
    { ERIC_CRYPT_E_PIN_WRONG, "eSigner: Es wurde ein falsches Passwort bzw. eine falsche PIN angegeben." },
    { ERIC_CRYPT_E_P12_DECODE, "eSigner: Fehler beim Dekodieren des PKCS#12-Objekts." },
    { ERIC_CRYPT_E_DECRYPT, "eSigner: Fehler beim Entschlüsseln." },
    { ERIC_CRYPT_PIN_BENOETIGT, "Für die ausgewählte Operation muss ein Passwort bzw. eine PIN angegeben werden." },
    { ERIC_CRYPT_PIN_STAERKE_NICHT_AUSREICHEND, "Das gewünschte Passwort ist nicht sicher genug (z.B. zu kurz)." },
    { ERIC_CRYPT_ZERTIFIKATSPFAD_KEIN_VERZEICHNIS, "Der angegebene Zertifikatspfad ist kein Verzeichnis." },
    { ERIC_CRYPT_ZERTIFIKATSDATEI_EXISTIERT_BEREITS, "Im angegebenen Verzeichnis existiert bereits ein Bestandteil eines ERiC-Zertifikats." },
    { ERIC_CRYPT_PIN_ENTHAELT_UNGUELTIGE_ZEICHEN, "Das gewünschte Passwort enthält ungültige Zeichen (z.B. Umlaute)." },
    { ERIC_IO_PARSE_FEHLER, "Fehler beim Parsen der Eingabedaten." },
    { ERIC_IO_READER_SCHEMA_VALIDIERUNGSFEHLER, "Es traten Fehler beim Validieren des XML auf." },
    { ERIC_IO_DATENTEILNOTFOUND, "Im XML-String konnte der Text \"<DatenTeil>\" nicht gefunden werden." },
    { ERIC_PRINT_UNGUELTIGER_DATEI_PFAD, "Es wurde ein falscher Dateipfad angegeben, es fehlen Zugriffsrechte oder die Datei wird aktuell von einer anderen Anwendung verwendet." },
};

// Layouts as EricNativeBindings passes them (the certificate handle is pointer-sized there).
struct DruckParameter { uint32_t version, vorschau, ersteSeite, duplexDruck; const char* pdfName; const char* fussText; };
struct VerschluesselungsParameter { uint32_t version; void* zertifikatHandle; const char* pin; };
struct ZertifikatParameter { uint32_t version; const char *name, *land, *ort, *adresse, *email, *organisation, *abteilung, *beschreibung; };

typedef void (*FortschrittCallback)(uint32_t id, uint32_t pos, uint32_t max, void* daten);
typedef int (*PdfCallback)(const char* bezeichner, const unsigned char* pdf, uint32_t groesse, void* daten);
typedef void (*LogCallback)(const char* kategorie, int level, const char* nachricht, void* daten);

enum { LOG_DEBUG = 1, LOG_INFO = 2, LOG_WARN = 3, LOG_ERROR = 4 };
enum { ID_EINLESEN = 10, ID_VORBEREITEN = 20, ID_VALIDIEREN = 30, ID_SENDEN = 40, ID_DRUCKEN = 50 };
enum { VALIDIERE = 1 << 1, SENDE = 1 << 2, DRUCKE = 1 << 5 };

struct Puffer { string text; };

static bool initialisiert;
static string pluginPfad, logPfad;
static std::set<Puffer*> puffer;
static std::map<string, string> einstellungen;
static FortschrittCallback globalerFortschritt, fortschritt;
static void *globalerFortschrittDaten, *fortschrittDaten;
static PdfCallback pdfCallback;
static void* pdfDaten;
static LogCallback logCallback;
static void* logDaten;
static bool logDatei = true;
static std::map<uintptr_t, string> zertifikate;   // handle -> key store file
static uintptr_t naechstesHandle = 1;
static std::map<string, int> fehlversuche;         // key store file -> wrong PINs in a row
static xmlDocPtr finanzaemter;                     // commonData, loaded on first use

#define INIT if (!initialisiert) return ERIC_GLOBAL_NICHT_INITIALISIERT

// ---------------------------------------------------------------- helpers

static void logge(int level, const char* kategorie, const string& text)
{
    if (logCallback)
        logCallback(kategorie, level, text.c_str(), logDaten);
    if (logDatei && !logPfad.empty())
    {
        if (FILE* f = fopen((logPfad + "/eric.log").c_str(), "a"))
        {
            char zeit[32];
            time_t t = time(nullptr);
            strftime(zeit, sizeof zeit, "%Y-%m-%d %H:%M:%S", localtime(&t));
            static const char* namen[] = { "TRACE", "DEBUG", "INFO", "WARN", "ERROR" };
            fprintf(f, "%s %s [%s] %s\n", zeit, namen[level], kategorie, text.c_str());
            fclose(f);
        }
    }
}

static void melde(uint32_t id, uint32_t pos, uint32_t max)
{
    if (globalerFortschritt)
        globalerFortschritt(id, pos, max, globalerFortschrittDaten);
    if (fortschritt)
        fortschritt(id, pos, max, fortschrittDaten);
}

static int schreibe(void* handle, const string& text)
{
    Puffer* p = static_cast<Puffer*>(handle);
    if (!p)
        return ERIC_GLOBAL_NULL_PARAMETER;
    if (!puffer.count(p))
        return ERIC_GLOBAL_UNGUELTIGER_PARAMETER;
    p->text = text;
    return ERIC_OK;
}

static string esc(const string& s)
{
    string r;
    for (char c : s)
        switch (c)
        {
            case '<': r += "&lt;"; break;
            case '>': r += "&gt;"; break;
            case '&': r += "&amp;"; break;
            case '"': r += "&quot;"; break;
            default: r += c;
        }
    return r;
}

static string el(const char* name, const string& wert) { return string("<") + name + ">" + esc(wert) + "</" + name + ">"; }

static string kopf(const char* wurzel)
{
    return string("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<") + wurzel + " xmlns=\"http://www.elster.de/EricXML/1.0/" + wurzel + "\">";
}

static bool istVerzeichnis(const string& pfad) { struct stat s; return stat(pfad.c_str(), &s) == 0 && S_ISDIR(s.st_mode); }
static bool existiert(const string& pfad) { struct stat s; return stat(pfad.c_str(), &s) == 0; }
static bool ziffern(const string& s) { for (char c : s) if (c < '0' || c > '9') return false; return !s.empty(); }

static std::vector<string> xmlFehler;
static void sammleFehler(void*, xmlErrorPtr e)
{
    string text = e->message ? e->message : "?";
    while (!text.empty() && text.back() == '\n')
        text.pop_back();
    xmlFehler.push_back("Zeile " + std::to_string(e->line) + ": " + text);
}

static xmlDocPtr lies(const char* xml)
{
    xmlFehler.clear();
    xmlSetStructuredErrorFunc(nullptr, sammleFehler);
    xmlDocPtr doc = xmlReadMemory(xml, (int)strlen(xml), "eingabe.xml", nullptr, XML_PARSE_NONET);
    xmlSetStructuredErrorFunc(nullptr, nullptr);
    return doc;
}

static string alleFehler()
{
    string r;
    for (auto& f : xmlFehler)
        r += (r.empty() ? "" : "\n") + f;
    return r;
}

static std::vector<xmlNodePtr> suche(xmlDocPtr doc, const string& pfad, xmlNodePtr kontext = nullptr)
{
    std::vector<xmlNodePtr> r;
    xmlXPathContextPtr ctx = xmlXPathNewContext(doc);
    if (kontext)
        ctx->node = kontext;
    xmlXPathObjectPtr o = xmlXPathEvalExpression(BAD_CAST pfad.c_str(), ctx);
    if (o && o->nodesetval)
        for (int i = 0; i < o->nodesetval->nodeNr; i++)
            r.push_back(o->nodesetval->nodeTab[i]);
    xmlXPathFreeObject(o);
    xmlXPathFreeContext(ctx);
    return r;
}

static string text(xmlNodePtr n)
{
    if (!n)
        return "";
    xmlChar* c = xmlNodeGetContent(n);
    string r = c ? (const char*)c : "";
    xmlFree(c);
    return r;
}

static string wert(xmlDocPtr doc, const string& pfad, xmlNodePtr kontext = nullptr)
{
    auto n = suche(doc, pfad, kontext);
    return n.empty() ? "" : text(n[0]);
}

// Path of an element such as /Elster/DatenTeil/Nutzdatenblock/Nutzdaten/Anmeldungssteuern/Steuerfall.
static string pfadVon(xmlNodePtr n)
{
    string r;
    for (; n && n->type == XML_ELEMENT_NODE; n = n->parent)
        r = "/" + string((const char*)n->name) + r;
    return r;
}

// ---------------------------------------------------------------- checks

// Federal 13-digit scheme (ELSTER) and the Land's own format on notices (Bescheid): F = tax office,
// B = district, U = distinguishing number, P = check digit.
struct Land { const char* nummer; const char* name; const char* elster; const char* bescheid; };
static const Land laender[] = {
    { "28", "Baden-Württemberg", "28FF0BBBUUUUP", "FFBBB/UUUUP" },
    { "9", "Bayern", "9FFF0BBBUUUUP", "FFF/BBB/UUUUP" },
    { "11", "Berlin", "11FF0BBBUUUUP", "FF/BBB/UUUUP" },
    { "30", "Brandenburg", "30FF0BBBUUUUP", "0FF/BBB/UUUUP" },
    { "24", "Bremen", "24FF0BBBUUUUP", "FF BBB UUUUP" },
    { "22", "Hamburg", "22FF0BBBUUUUP", "FF/BBB/UUUUP" },
    { "26", "Hessen", "26FF0BBBUUUUP", "0FF BBB UUUUP" },
    { "40", "Mecklenburg-Vorpommern", "40FF0BBBUUUUP", "0FF/BBB/UUUUP" },
    { "23", "Niedersachsen", "23FF0BBBUUUUP", "FF/BBB/UUUUP" },
    { "5", "Nordrhein-Westfalen", "5FFF0BBBBUUUP", "FFF/BBBB/UUUP" },
    { "27", "Rheinland-Pfalz", "27FF0BBBUUUUP", "FF/BBB/UUUUP" },
    { "10", "Saarland", "10FF0BBBUUUUP", "0FF/BBB/UUUUP" },
    { "32", "Sachsen", "32FF0BBBUUUUP", "2FF/BBB/UUUUP" },
    { "31", "Sachsen-Anhalt", "31FF0BBBUUUUP", "1FF/BBB/UUUUP" },
    { "21", "Schleswig-Holstein", "21FF0BBBUUUUP", "FF BBB UUUUP" },
    { "41", "Thüringen", "41FF0BBBUUUUP", "1FF/BBB/UUUUP" },
};

static const Land* landVon(const string& nummer)
{
    for (auto& l : laender)
        if (nummer.compare(0, strlen(l.nummer), l.nummer) == 0)
            return &l;
    return nullptr;
}

static int pruefeSteuernummer(const string& s)
{
    if (s.size() != 13)
        return ERIC_GLOBAL_STEUERNUMMER_FALSCHE_LAENGE;
    if (!ziffern(s))
        return ERIC_GLOBAL_STEUERNUMMER_NICHT_NUMERISCH;
    if (!landVon(s) || s[4] != '0')
        return ERIC_GLOBAL_STEUERNUMMER_UNGUELTIG;
    return ERIC_OK;
}

// Rules of the identification number (§ 139b AO): 11 digits, no leading 0, in the first ten
// exactly one digit twice or three times (not three in a row), check digit after ISO 7064 MOD 11,10.
static int pruefeIdNr(const string& s)
{
    if (s.size() != 11 || !ziffern(s) || s[0] == '0')
        return ERIC_GLOBAL_IDNUMMER_UNGUELTIG;
    int anzahl[10] = { 0 };
    for (int i = 0; i < 10; i++)
        anzahl[s[i] - '0']++;
    int mehrfach = 0, fehlend = 0;
    for (int a : anzahl)
    {
        if (a > 3)
            return ERIC_GLOBAL_IDNUMMER_UNGUELTIG;
        if (a > 1)
            mehrfach++;
        if (a == 0)
            fehlend++;
    }
    if (mehrfach != 1 || (fehlend != 1 && fehlend != 2))
        return ERIC_GLOBAL_IDNUMMER_UNGUELTIG;
    for (int i = 0; i + 2 < 10; i++)
        if (s[i] == s[i + 1] && s[i] == s[i + 2])
            return ERIC_GLOBAL_IDNUMMER_UNGUELTIG;
    int produkt = 10;
    for (int i = 0; i < 10; i++)
    {
        int summe = (s[i] - '0' + produkt) % 10;
        if (summe == 0)
            summe = 10;
        produkt = (summe * 2) % 11;
    }
    int pruefziffer = 11 - produkt;
    if (pruefziffer == 10)
        pruefziffer = 0;
    return pruefziffer == s[10] - '0' ? ERIC_OK : ERIC_GLOBAL_IDNUMMER_UNGUELTIG;
}

// IBAN lengths of the SEPA countries.
static const std::map<string, size_t> ibanLaengen = {
    { "AD", 24 }, { "AT", 20 }, { "BE", 16 }, { "BG", 22 }, { "CH", 21 }, { "CY", 28 }, { "CZ", 24 }, { "DE", 22 },
    { "DK", 18 }, { "EE", 20 }, { "ES", 24 }, { "FI", 18 }, { "FR", 27 }, { "GB", 22 }, { "GI", 23 }, { "GR", 27 },
    { "HR", 21 }, { "HU", 28 }, { "IE", 22 }, { "IS", 26 }, { "IT", 27 }, { "LI", 21 }, { "LT", 20 }, { "LU", 20 },
    { "LV", 21 }, { "MC", 27 }, { "MT", 31 }, { "NL", 18 }, { "NO", 15 }, { "PL", 28 }, { "PT", 25 }, { "RO", 24 },
    { "SE", 24 }, { "SI", 19 }, { "SK", 24 }, { "SM", 27 }, { "VA", 22 },
};

static bool gross(char c) { return c >= 'A' && c <= 'Z'; }
static bool ziffer(char c) { return c >= '0' && c <= '9'; }

static int pruefeIban(const string& s)
{
    if (s.size() < 5 || s.size() > 34 || !gross(s[0]) || !gross(s[1]) || !ziffer(s[2]) || !ziffer(s[3]))
        return ERIC_GLOBAL_IBAN_FORMALER_FEHLER;
    for (char c : s)
        if (!gross(c) && !ziffer(c))
            return ERIC_GLOBAL_IBAN_FORMALER_FEHLER;
    auto laenge = ibanLaengen.find(s.substr(0, 2));
    if (laenge == ibanLaengen.end())
        return ERIC_GLOBAL_IBAN_LAENDERCODE_FEHLER;
    if (s.size() != laenge->second || (laenge->first == "DE" && !ziffern(s.substr(4))))
        return ERIC_GLOBAL_IBAN_LANDESFORMAT_FEHLER;
    string umgestellt = s.substr(4) + s.substr(0, 4);
    int rest = 0;
    for (char c : umgestellt)
    {
        if (ziffer(c))
            rest = (rest * 10 + (c - '0')) % 97;
        else
            rest = (rest * 100 + (c - 'A' + 10)) % 97;
    }
    return rest == 1 ? ERIC_OK : ERIC_GLOBAL_IBAN_PRUEFZIFFER_FEHLER;
}

static int pruefeBic(const string& s)
{
    if (s.size() != 8 && s.size() != 11)
        return ERIC_GLOBAL_BIC_FORMALER_FEHLER;
    for (size_t i = 0; i < s.size(); i++)
        if (i < 6 ? !gross(s[i]) : !gross(s[i]) && !ziffer(s[i]))
            return ERIC_GLOBAL_BIC_FORMALER_FEHLER;
    return ibanLaengen.count(s.substr(4, 2)) ? ERIC_OK : ERIC_GLOBAL_BIC_LAENDERCODE_FEHLER;
}

static int ladeFinanzaemter()
{
    if (!finanzaemter)
    {
        string datei = pluginPfad + "/finanzaemter.xml";
        if (existiert(datei))
            finanzaemter = xmlReadFile(datei.c_str(), nullptr, XML_PARSE_NONET);
        if (!finanzaemter)
        {
            logge(LOG_ERROR, "eric.commonData", "Finanzamtsdaten nicht verfügbar: " + datei);
            return ERIC_GLOBAL_COMMONDATA_NICHT_VERFUEGBAR;
        }
    }
    return ERIC_OK;
}

static xmlNodePtr finanzamt(const string& bufa)
{
    auto n = suche(finanzaemter, "//Finanzamt[BuFaNummer='" + bufa + "']");
    return n.empty() ? nullptr : n[0];
}

static int pruefeBuFa(const string& eingabe)
{
    string bufa = eingabe.substr(0, 4);
    if (bufa.size() != 4 || !ziffern(bufa) || !landVon(bufa))
        return ERIC_GLOBAL_BUFANR_UNBEKANNT;
    int rc = ladeFinanzaemter();
    if (rc != ERIC_OK)
        return rc;
    return finanzamt(bufa) ? ERIC_OK : ERIC_GLOBAL_BUFANR_UNBEKANNT;
}

// Fills the letters of one scheme with the digits of a number in the other.
static bool umsetzen(const string& von, const string& eingabe, const string& nach, string& ergebnis)
{
    std::map<char, string> teile;
    string ziffernfolge;
    for (char c : eingabe)
        if (ziffer(c))
            ziffernfolge += c;
    if (ziffernfolge != eingabe && eingabe.size() != von.size())
        return false;
    for (size_t i = 0; ziffernfolge != eingabe && i < von.size(); i++)
        if ((von[i] == '/' || von[i] == ' ' || eingabe[i] == '/' || eingabe[i] == ' ') && von[i] != eingabe[i])
            return false;
    size_t i = 0;
    for (char c : von)
    {
        if (c == '/' || c == ' ')
            continue;
        if (i >= ziffernfolge.size() || (ziffer(c) && ziffernfolge[i] != c))
            return false;
        if (!ziffer(c))
            teile[c] += ziffernfolge[i];
        i++;
    }
    if (i != ziffernfolge.size())
        return false;
    ergebnis.clear();
    std::map<char, size_t> stelle;
    for (char c : nach)
        ergebnis += (c == '/' || c == ' ' || ziffer(c)) ? c : teile[c][stelle[c]++];
    return true;
}

static int pruefeSchema(xmlDocPtr doc, const char* datenartVersion, std::vector<string>& fehler)
{
    string xsd = pluginPfad + "/" + datenartVersion + ".xsd";
    if (!existiert(xsd))
        return ERIC_GLOBAL_DATENARTVERSION_UNBEKANNT;
    xmlSchemaParserCtxtPtr pctx = xmlSchemaNewParserCtxt(xsd.c_str());
    xmlSchemaPtr schema = xmlSchemaParse(pctx);
    xmlSchemaFreeParserCtxt(pctx);
    if (!schema)
        return ERIC_GLOBAL_DATENARTVERSION_UNBEKANNT;
    xmlSchemaValidCtxtPtr vctx = xmlSchemaNewValidCtxt(schema);
    xmlFehler.clear();
    xmlSchemaSetValidStructuredErrors(vctx, sammleFehler, nullptr);
    int ok = xmlSchemaValidateDoc(vctx, doc);
    xmlSchemaFreeValidCtxt(vctx);
    xmlSchemaFree(schema);
    fehler.insert(fehler.end(), xmlFehler.begin(), xmlFehler.end());
    return ok == 0 ? ERIC_OK : ERIC_IO_READER_SCHEMA_VALIDIERUNGSFEHLER;
}

// ---------------------------------------------------------------- certificates

static string pseDatei(const string& pfad)
{
    return istVerzeichnis(pfad) ? pfad + "/eric_private.p12" : pfad;
}

static int ladePse(const string& pfad, const char* pin, EVP_PKEY** schluessel, X509** zertifikat)
{
    string datei = pseDatei(pfad);
    FILE* f = fopen(datei.c_str(), "rb");
    if (!f)
        return ERIC_CRYPT_E_PSE_PATH;
    PKCS12* p12 = d2i_PKCS12_fp(f, nullptr);
    fclose(f);
    if (!p12)
        return ERIC_CRYPT_E_P12_DECODE;
    int rc = ERIC_OK;
    if (!pin || !*pin)
        rc = ERIC_CRYPT_PIN_BENOETIGT;
    else if (!PKCS12_verify_mac(p12, pin, -1))
        rc = ERIC_CRYPT_E_PIN_WRONG;
    else if (schluessel && !PKCS12_parse(p12, pin, schluessel, zertifikat, nullptr))
        rc = ERIC_CRYPT_E_P12_DECODE;
    PKCS12_free(p12);
    if (rc == ERIC_CRYPT_E_PIN_WRONG)
        fehlversuche[datei]++;
    else if (rc == ERIC_OK)
        fehlversuche[datei] = 0;
    return rc;
}

static int ladeHandle(void* handle, const char* pin, EVP_PKEY** schluessel, X509** zertifikat)
{
    auto z = zertifikate.find((uintptr_t)handle);
    if (z == zertifikate.end())
        return ERIC_CRYPT_E_INVALID_HANDLE;
    return ladePse(z->second, pin, schluessel, zertifikat);
}

static int speicherePse(const string& datei, const char* pin, EVP_PKEY* schluessel, X509* zertifikat)
{
    PKCS12* p12 = PKCS12_create(pin, "ERiC", schluessel, zertifikat, nullptr, 0, 0, 0, 0, 0);
    FILE* f = p12 ? fopen(datei.c_str(), "wb") : nullptr;
    bool ok = f && i2d_PKCS12_fp(f, p12);
    if (f)
        fclose(f);
    PKCS12_free(p12);
    return ok ? ERIC_OK : ERIC_CRYPT_ERROR_CREATE_KEY;
}

static string base64(const unsigned char* daten, size_t laenge)
{
    string r(4 * ((laenge + 2) / 3) + 1, '\0');
    r.resize(EVP_EncodeBlock((unsigned char*)&r[0], daten, (int)laenge));
    return r;
}

static string nameText(X509_NAME* name)
{
    BIO* b = BIO_new(BIO_s_mem());
    X509_NAME_print_ex(b, name, 0, XN_FLAG_RFC2253 & ~ASN1_STRFLGS_ESC_MSB);
    char* p;
    long n = BIO_get_mem_data(b, &p);
    string r(p, n);
    BIO_free(b);
    return r;
}

static string datum(const ASN1_TIME* t)
{
    struct tm tm;
    char s[32];
    ASN1_TIME_to_tm(t, &tm);
    strftime(s, sizeof s, "%Y-%m-%d", &tm);
    return s;
}

static bool nurAscii(const char* s)
{
    for (; *s; s++)
        if ((unsigned char)*s < 0x20 || (unsigned char)*s > 0x7e)
            return false;
    return true;
}

// ---------------------------------------------------------------- print

static string latin1(const string& utf8)
{
    string r;
    for (size_t i = 0; i < utf8.size(); i++)
    {
        unsigned char c = utf8[i];
        if (c < 0x80)
            r += (c == '(' || c == ')' || c == '\\') ? string("\\") + (char)c : string(1, (char)c);
        else if ((c & 0xe0) == 0xc0 && i + 1 < utf8.size())
        {
            int z = ((c & 0x1f) << 6) | (utf8[++i] & 0x3f);
            r += z < 0x100 ? (char)z : '?';
        }
        else
        {
            r += '?';
            while (i + 1 < utf8.size() && (utf8[i + 1] & 0xc0) == 0x80)
                i++;
        }
    }
    return r;
}

// A one-page PDF (Helvetica, WinAnsi) listing the given lines.
static string pdf(const std::vector<string>& zeilen)
{
    string inhalt = "BT /F1 10 Tf 50 800 Td 14 TL\n";
    for (size_t i = 0; i < zeilen.size() && i < 54; i++)
        inhalt += "(" + latin1(zeilen[i]) + ") '\n";
    inhalt += "ET\n";
    std::vector<string> objekte = {
        "<< /Type /Catalog /Pages 2 0 R >>",
        "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
        "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
        "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
        "<< /Length " + std::to_string(inhalt.size()) + " >>\nstream\n" + inhalt + "endstream",
    };
    string r = "%PDF-1.4\n";
    std::vector<size_t> positionen;
    for (size_t i = 0; i < objekte.size(); i++)
    {
        positionen.push_back(r.size());
        r += std::to_string(i + 1) + " 0 obj\n" + objekte[i] + "\nendobj\n";
    }
    size_t xref = r.size();
    r += "xref\n0 " + std::to_string(objekte.size() + 1) + "\n0000000000 65535 f \n";
    for (size_t p : positionen)
    {
        char s[24];
        snprintf(s, sizeof s, "%010zu 00000 n \n", p);
        r += s;
    }
    r += "trailer\n<< /Size " + std::to_string(objekte.size() + 1) + " /Root 1 0 R >>\nstartxref\n" + std::to_string(xref) + "\n%%EOF\n";
    return r;
}

// ---------------------------------------------------------------- buffers

EXPORT void* EricRueckgabepufferErzeugen()
{
    Puffer* p = new Puffer;
    puffer.insert(p);
    return p;
}

EXPORT const char* EricRueckgabepufferInhalt(void* handle)
{
    Puffer* p = static_cast<Puffer*>(handle);
    return puffer.count(p) ? p->text.c_str() : nullptr;
}

EXPORT uint32_t EricRueckgabepufferLaenge(void* handle)
{
    Puffer* p = static_cast<Puffer*>(handle);
    return puffer.count(p) ? (uint32_t)p->text.size() : 0;
}

EXPORT int EricRueckgabepufferFreigeben(void* handle)
{
    Puffer* p = static_cast<Puffer*>(handle);
    if (!puffer.erase(p))
        return ERIC_GLOBAL_UNGUELTIGER_PARAMETER;
    delete p;
    return ERIC_OK;
}

// ---------------------------------------------------------------- life cycle and settings

static std::map<string, string> vorgaben()
{
    return { { "basis.home_dir", pluginPfad }, { "basis.log_dir", logPfad }, { "http.proxy_host", "" }, { "http.proxy_port", "" },
             { "http.proxy_username", "" }, { "http.proxy_password", "" }, { "transfer.timeout", "60" }, { "validieren.fehler_max", "30" } };
}

EXPORT int EricInitialisiere(const char* plugin, const char* log)
{
    if (initialisiert)
        return ERIC_GLOBAL_MEHRFACHE_INITIALISIERUNG;
    if (plugin)
        pluginPfad = plugin;
    else
    {
        Dl_info info;
        dladdr((void*)&EricInitialisiere, &info);
        pluginPfad = info.dli_fname;
        pluginPfad = pluginPfad.substr(0, pluginPfad.find_last_of('/'));
    }
    logPfad = log ? log : "";
    einstellungen = vorgaben();
    initialisiert = true;
    logge(LOG_INFO, "eric.ctrl", "ERiC initialisiert, Pluginpfad " + pluginPfad);
    return ERIC_OK;
}

EXPORT int EricBeende()
{
    INIT;
    logge(LOG_INFO, "eric.ctrl", "ERiC beendet");
    xmlFreeDoc(finanzaemter);
    finanzaemter = nullptr;
    zertifikate.clear();
    initialisiert = false;
    return ERIC_OK;
}

EXPORT int EricEntladePlugins()
{
    INIT;
    xmlFreeDoc(finanzaemter);
    finanzaemter = nullptr;
    logge(LOG_INFO, "eric.ctrl", "Plugins entladen");
    return ERIC_OK;
}

EXPORT int EricSystemCheck()
{
    INIT;
    logge(LOG_INFO, "eric.ctrl", string("Systemcheck: ") + OpenSSL_version(OPENSSL_VERSION) + ", libxml2 " + LIBXML_DOTTED_VERSION);
    if (!istVerzeichnis(pluginPfad))
    {
        logge(LOG_ERROR, "eric.ctrl", "Pluginpfad ist kein Verzeichnis: " + pluginPfad);
        return ERIC_GLOBAL_DATEI_NICHT_GEFUNDEN;
    }
    return ERIC_OK;
}

EXPORT int EricVersion(void* rueckgabe)
{
    INIT;
    Dl_info info;
    dladdr((void*)&EricVersion, &info);
    string datei = info.dli_fname;
    string xml = kopf("EricVersion") + "<Bibliothek>" + el("Name", datei.substr(datei.find_last_of('/') + 1)) + el("Pfad", datei)
        + el("Version", string("Stellvertreter vom ") + __DATE__) + el("Kryptographie", OpenSSL_version(OPENSSL_VERSION))
        + el("XML", "libxml2 " LIBXML_DOTTED_VERSION) + "</Bibliothek>";
    if (DIR* d = opendir(pluginPfad.c_str()))
    {
        std::set<string> namen;
        while (dirent* e = readdir(d))
        {
            string n = e->d_name;
            if ((n.size() > 4 && n.compare(n.size() - 4, 4, ".xsd") == 0) || n == "finanzaemter.xml")
                namen.insert(n);
        }
        closedir(d);
        for (auto& n : namen)
            xml += "<Plugin>" + el("Name", n) + "</Plugin>";
    }
    return schreibe(rueckgabe, xml + "</EricVersion>");
}

EXPORT int EricEinstellungAlleZuruecksetzen()
{
    INIT;
    einstellungen = vorgaben();
    return ERIC_OK;
}

EXPORT int EricEinstellungLesen(const char* name, void* rueckgabe)
{
    INIT;
    if (!name)
        return ERIC_GLOBAL_NULL_PARAMETER;
    auto e = einstellungen.find(name);
    if (e == einstellungen.end())
        return ERIC_GLOBAL_EINSTELLUNG_NAME_UNGUELTIG;
    return schreibe(rueckgabe, e->second);
}

EXPORT int EricEinstellungSetzen(const char* name, const char* wert)
{
    INIT;
    if (!name || !wert)
        return ERIC_GLOBAL_NULL_PARAMETER;
    if (!einstellungen.count(name))
        return ERIC_GLOBAL_EINSTELLUNG_NAME_UNGUELTIG;
    string n = name, w = wert;
    if ((n == "http.proxy_port" && !w.empty() && (!ziffern(w) || w.size() > 5 || std::stoi(w) < 1 || std::stoi(w) > 65535))
        || ((n == "transfer.timeout" || n == "validieren.fehler_max") && (!ziffern(w) || w.size() > 6)))
        return ERIC_GLOBAL_EINSTELLUNG_WERT_UNGUELTIG;
    einstellungen[n] = w;
    logge(LOG_DEBUG, "eric.ctrl", "Einstellung " + n + " gesetzt");
    return ERIC_OK;
}

EXPORT int EricEinstellungZuruecksetzen(const char* name)
{
    INIT;
    if (!name)
        return ERIC_GLOBAL_NULL_PARAMETER;
    auto v = vorgaben();
    if (!v.count(name))
        return ERIC_GLOBAL_EINSTELLUNG_NAME_UNGUELTIG;
    einstellungen[name] = v[name];
    return ERIC_OK;
}

EXPORT int EricHoleFehlerText(int code, void* rueckgabe)
{
    auto t = fehlertexte.find(code);
    if (t == fehlertexte.end())
        return ERIC_GLOBAL_FEHLERMELDUNG_NICHT_VORHANDEN;
    return schreibe(rueckgabe, t->second);
}

// ---------------------------------------------------------------- callbacks

EXPORT int EricRegistriereGlobalenFortschrittCallback(FortschrittCallback funktion, void* daten)
{
    globalerFortschritt = funktion;
    globalerFortschrittDaten = daten;
    return ERIC_OK;
}

EXPORT int EricRegistriereFortschrittCallback(FortschrittCallback funktion, void* daten)
{
    fortschritt = funktion;
    fortschrittDaten = daten;
    return ERIC_OK;
}

EXPORT int EricRegistrierePdfCallback(PdfCallback funktion, void* daten)
{
    pdfCallback = funktion;
    pdfDaten = daten;
    return ERIC_OK;
}

EXPORT int EricRegistriereLogCallback(LogCallback funktion, uint32_t schreibeLogDatei, void* daten)
{
    logCallback = funktion;
    logDaten = daten;
    logDatei = funktion == nullptr || schreibeLogDatei != 0;
    return ERIC_OK;
}

// ---------------------------------------------------------------- checks and formats

EXPORT int EricPruefeSteuernummer(const char* steuernummer)
{
    INIT;
    return steuernummer ? pruefeSteuernummer(steuernummer) : ERIC_GLOBAL_NULL_PARAMETER;
}

EXPORT int EricPruefeIdentifikationsMerkmal(const char* idNr)
{
    INIT;
    return idNr ? pruefeIdNr(idNr) : ERIC_GLOBAL_NULL_PARAMETER;
}

EXPORT int EricPruefeIBAN(const char* iban)
{
    INIT;
    return iban ? pruefeIban(iban) : ERIC_GLOBAL_NULL_PARAMETER;
}

EXPORT int EricPruefeBIC(const char* bic)
{
    INIT;
    return bic ? pruefeBic(bic) : ERIC_GLOBAL_NULL_PARAMETER;
}

EXPORT int EricPruefeBuFaNummer(const char* steuernummer)
{
    INIT;
    return steuernummer ? pruefeBuFa(steuernummer) : ERIC_GLOBAL_NULL_PARAMETER;
}

EXPORT int EricCheckXML(const char* xml, const char* datenartVersion, void* fehlertext)
{
    INIT;
    if (!xml)
        return ERIC_GLOBAL_NULL_PARAMETER;
    xmlDocPtr doc = lies(xml);
    if (!doc)
    {
        schreibe(fehlertext, alleFehler());
        return ERIC_IO_PARSE_FEHLER;
    }
    int rc = ERIC_OK;
    std::vector<string> fehler;
    if (datenartVersion && *datenartVersion)
        rc = pruefeSchema(doc, datenartVersion, fehler);
    xmlFreeDoc(doc);
    string t;
    for (auto& f : fehler)
        t += (t.empty() ? "" : "\n") + f;
    schreibe(fehlertext, t);
    return rc;
}

EXPORT int EricFormatStNr(const char* eingabe, void* rueckgabe)
{
    INIT;
    if (!eingabe)
        return ERIC_GLOBAL_NULL_PARAMETER;
    int rc = pruefeSteuernummer(eingabe);
    if (rc != ERIC_OK)
        return rc;
    const Land* land = landVon(eingabe);
    string ergebnis;
    if (!umsetzen(land->elster, eingabe, land->bescheid, ergebnis))
        return ERIC_GLOBAL_STEUERNUMMER_UNGUELTIG;
    return schreibe(rueckgabe, ergebnis);
}

EXPORT int EricMakeElsterStnr(const char* bescheid, const char* landesnr, const char* bufa, void* rueckgabe)
{
    INIT;
    if (!bescheid)
        return ERIC_GLOBAL_NULL_PARAMETER;
    bool mitBufa = bufa && *bufa;
    const Land* land = nullptr;
    if (landesnr && *landesnr)
    {
        for (auto& l : laender)
            if (string(landesnr) == l.nummer)
                land = &l;
        if (!land)
            return ERIC_GLOBAL_LANDESNUMMER_UNBEKANNT;
    }
    else if (mitBufa)
    {
        land = landVon(bufa);
        if (!land || strlen(bufa) != 4 || !ziffern(bufa))
            return ERIC_GLOBAL_BUFANR_UNBEKANNT;
    }
    else
        return ERIC_GLOBAL_NULL_PARAMETER;
    string ergebnis;
    if (!umsetzen(land->bescheid, bescheid, land->elster, ergebnis))
        return ERIC_GLOBAL_STEUERNUMMER_UNGUELTIG;
    if (mitBufa && ergebnis.compare(0, 4, bufa) != 0)
        return ERIC_GLOBAL_LANDESNUMMER_BUFANR;
    return schreibe(rueckgabe, ergebnis);
}

// ---------------------------------------------------------------- tax offices and lists

EXPORT int EricHoleFinanzamtLandNummern(void* rueckgabe)
{
    INIT;
    string xml = kopf("EricHoleFinanzamtLandNummern");
    for (auto& l : laender)
        xml += "<FinanzamtLand>" + el("FinanzamtLandNummer", l.nummer) + el("Name", l.name) + "</FinanzamtLand>";
    return schreibe(rueckgabe, xml + "</EricHoleFinanzamtLandNummern>");
}

static string finanzamtListe(const char* wurzel, bool nurTest, const string& land)
{
    string xml = kopf(wurzel);
    for (xmlNodePtr n : suche(finanzaemter, "//Finanzamt"))
    {
        string bufa = wert(finanzaemter, "BuFaNummer", n);
        if ((nurTest && wert(finanzaemter, "Test", n) != "1") || bufa.compare(0, land.size(), land) != 0)
            continue;
        xml += "<Finanzamt>" + el("BuFaNummer", bufa) + el("Name", wert(finanzaemter, "Name", n)) + "</Finanzamt>";
    }
    return xml + "</" + wurzel + ">";
}

EXPORT int EricHoleFinanzaemter(const char* landNummer, void* rueckgabe)
{
    INIT;
    if (!landNummer)
        return ERIC_GLOBAL_NULL_PARAMETER;
    bool bekannt = false;
    for (auto& l : laender)
        bekannt |= string(landNummer) == l.nummer;
    if (!bekannt)
        return ERIC_GLOBAL_LANDESNUMMER_UNBEKANNT;
    int rc = ladeFinanzaemter();
    return rc != ERIC_OK ? rc : schreibe(rueckgabe, finanzamtListe("EricHoleFinanzaemter", false, landNummer));
}

EXPORT int EricHoleTestfinanzaemter(void* rueckgabe)
{
    INIT;
    int rc = ladeFinanzaemter();
    return rc != ERIC_OK ? rc : schreibe(rueckgabe, finanzamtListe("EricHoleTestfinanzaemter", true, ""));
}

EXPORT int EricHoleFinanzamtsdaten(const char* bufa, void* rueckgabe)
{
    INIT;
    if (!bufa)
        return ERIC_GLOBAL_NULL_PARAMETER;
    int rc = ladeFinanzaemter();
    if (rc != ERIC_OK)
        return rc;
    xmlNodePtr n = finanzamt(bufa);
    if (!n)
        return ERIC_GLOBAL_BUFANR_UNBEKANNT;
    string xml = kopf("EricHoleFinanzamtsdaten") + "<Finanzamtsdaten>";
    for (xmlNodePtr c = n->children; c; c = c->next)
        if (c->type == XML_ELEMENT_NODE)
            xml += el((const char*)c->name, text(c));
    return schreibe(rueckgabe, xml + "</Finanzamtsdaten></EricHoleFinanzamtsdaten>");
}

EXPORT int EricGetAuswahlListen(const char* datenartVersion, const char* feldkennung, void* rueckgabe)
{
    INIT;
    if (!datenartVersion || !feldkennung)
        return ERIC_GLOBAL_NULL_PARAMETER;
    string xsd = pluginPfad + "/" + datenartVersion + ".xsd";
    xmlDocPtr doc = existiert(xsd) ? xmlReadFile(xsd.c_str(), nullptr, XML_PARSE_NONET) : nullptr;
    if (!doc)
        return ERIC_GLOBAL_DATENARTVERSION_UNBEKANNT;
    string feld = feldkennung;
    auto elemente = suche(doc, "//*[local-name()='element' and @name='" + feld + "']");
    std::vector<xmlNodePtr> werte;
    if (!elemente.empty())
    {
        werte = suche(doc, ".//*[local-name()='enumeration']/@value", elemente[0]);
        string typ = wert(doc, "@type", elemente[0]);
        typ = typ.substr(typ.find(':') + 1);
        if (werte.empty() && !typ.empty())
            werte = suche(doc, "//*[local-name()='simpleType' and @name='" + typ + "']//*[local-name()='enumeration']/@value");
    }
    string xml = kopf("EricGetAuswahlListen") + "<AuswahlListe>" + el("Feldkennung", feld);
    for (xmlNodePtr w : werte)
        xml += el("Eintrag", text(w));
    xmlFreeDoc(doc);
    if (werte.empty())
        return ERIC_GLOBAL_KEINE_DATEN_VORHANDEN;
    return schreibe(rueckgabe, xml + "</AuswahlListe></EricGetAuswahlListen>");
}

// ---------------------------------------------------------------- certificates

EXPORT int EricGetHandleToCertificate(void** handle, uint32_t* pinSupport, const char* pfad)
{
    INIT;
    if (!handle || !pfad)
        return ERIC_GLOBAL_NULL_PARAMETER;
    string datei = pseDatei(pfad);
    FILE* f = fopen(datei.c_str(), "rb");
    if (!f)
        return ERIC_CRYPT_E_PSE_PATH;
    PKCS12* p12 = d2i_PKCS12_fp(f, nullptr);
    fclose(f);
    if (!p12)
        return ERIC_CRYPT_E_P12_DECODE;
    PKCS12_free(p12);
    zertifikate[naechstesHandle] = datei;
    *handle = (void*)naechstesHandle++;
    // A software key store: one PIN for the signature and encryption key, its status kept here.
    if (pinSupport)
        *pinSupport = 1;
    logge(LOG_INFO, "eric.crypt", "Zertifikat geöffnet: " + datei);
    return ERIC_OK;
}

EXPORT int EricCloseHandleToCertificate(void* handle)
{
    INIT;
    return zertifikate.erase((uintptr_t)handle) ? ERIC_OK : ERIC_CRYPT_E_INVALID_HANDLE;
}

// 0: PIN not entered wrongly, 1: the last PIN entered was wrong.
EXPORT int EricGetPinStatus(void* handle, uint32_t* pinStatus, uint32_t keyType)
{
    INIT;
    auto z = zertifikate.find((uintptr_t)handle);
    if (z == zertifikate.end())
        return ERIC_CRYPT_E_INVALID_HANDLE;
    if (!pinStatus)
        return ERIC_GLOBAL_NULL_PARAMETER;
    *pinStatus = fehlversuche[z->second] > 0 ? 1 : 0;
    return ERIC_OK;
}

EXPORT int EricPruefeZertifikatPin(const char* pfad, const char* pin, uint32_t keyType)
{
    INIT;
    if (!pfad)
        return ERIC_GLOBAL_NULL_PARAMETER;
    return ladePse(pfad, pin, nullptr, nullptr);
}

EXPORT int EricHoleZertifikatEigenschaften(void* handle, const char* pin, void* rueckgabe)
{
    INIT;
    EVP_PKEY* schluessel = nullptr;
    X509* z = nullptr;
    int rc = ladeHandle(handle, pin, &schluessel, &z);
    if (rc != ERIC_OK)
        return rc;
    ASN1_INTEGER* nr = X509_get_serialNumber(z);
    BIGNUM* bn = ASN1_INTEGER_to_BN(nr, nullptr);
    char* hex = BN_bn2hex(bn);
    string xml = kopf("EricHoleZertifikatEigenschaften") + "<Signaturzertifikateigenschaften>"
        + el("Inhaber", nameText(X509_get_subject_name(z))) + el("Aussteller", nameText(X509_get_issuer_name(z)))
        + el("Seriennummer", hex) + el("AusgabeDatum", datum(X509_get0_notBefore(z))) + el("AblaufDatum", datum(X509_get0_notAfter(z)))
        + el("Schluessellaenge", std::to_string(EVP_PKEY_get_bits(schluessel))) + el("TokenTyp", "Software")
        + "</Signaturzertifikateigenschaften></EricHoleZertifikatEigenschaften>";
    OPENSSL_free(hex);
    BN_free(bn);
    X509_free(z);
    EVP_PKEY_free(schluessel);
    return schreibe(rueckgabe, xml);
}

// The SHA-1 fingerprint of the certificate and its SHA-256 signature with the certificate's key.
EXPORT int EricHoleZertifikatFingerabdruck(const VerschluesselungsParameter* crypto, void* fingerabdruck, void* signatur)
{
    INIT;
    if (!crypto)
        return ERIC_GLOBAL_NULL_PARAMETER;
    EVP_PKEY* schluessel = nullptr;
    X509* z = nullptr;
    int rc = ladeHandle(crypto->zertifikatHandle, crypto->pin, &schluessel, &z);
    if (rc != ERIC_OK)
        return rc;
    unsigned char md[EVP_MAX_MD_SIZE];
    unsigned int n = 0;
    X509_digest(z, EVP_sha1(), md, &n);
    string hex;
    for (unsigned int i = 0; i < n; i++)
    {
        char s[3];
        snprintf(s, sizeof s, "%02X", md[i]);
        hex += s;
    }
    EVP_MD_CTX* ctx = EVP_MD_CTX_new();
    size_t laenge = 0;
    std::vector<unsigned char> sig;
    if (EVP_DigestSignInit(ctx, nullptr, EVP_sha256(), nullptr, schluessel) == 1
        && EVP_DigestSign(ctx, nullptr, &laenge, md, n) == 1)
    {
        sig.resize(laenge);
        EVP_DigestSign(ctx, sig.data(), &laenge, md, n);
        sig.resize(laenge);
    }
    EVP_MD_CTX_free(ctx);
    X509_free(z);
    EVP_PKEY_free(schluessel);
    if (sig.empty())
        return ERIC_CRYPT_E_P12_DECODE;
    rc = schreibe(fingerabdruck, hex);
    return rc != ERIC_OK ? rc : schreibe(signatur, base64(sig.data(), sig.size()));
}

// The certificate's public key (SubjectPublicKeyInfo, base64), as used for the transfer header.
EXPORT int EricGetPublicKey(const VerschluesselungsParameter* crypto, void* rueckgabe)
{
    INIT;
    if (!crypto)
        return ERIC_GLOBAL_NULL_PARAMETER;
    EVP_PKEY* schluessel = nullptr;
    X509* z = nullptr;
    int rc = ladeHandle(crypto->zertifikatHandle, crypto->pin, &schluessel, &z);
    if (rc != ERIC_OK)
        return rc;
    unsigned char* der = nullptr;
    int n = i2d_PUBKEY(X509_get0_pubkey(z), &der);
    string b64 = base64(der, n);
    OPENSSL_free(der);
    X509_free(z);
    EVP_PKEY_free(schluessel);
    return schreibe(rueckgabe, b64);
}

EXPORT int EricCreateKey(const char* pin, const char* pfad, const ZertifikatParameter* info)
{
    INIT;
    if (!pin || !pfad || !info)
        return ERIC_GLOBAL_NULL_PARAMETER;
    if (!istVerzeichnis(pfad))
        return ERIC_CRYPT_ZERTIFIKATSPFAD_KEIN_VERZEICHNIS;
    string p12 = string(pfad) + "/eric_private.p12", cer = string(pfad) + "/eric_public.cer";
    if (existiert(p12) || existiert(cer))
        return ERIC_CRYPT_ZERTIFIKATSDATEI_EXISTIERT_BEREITS;
    if (!nurAscii(pin))
        return ERIC_CRYPT_PIN_ENTHAELT_UNGUELTIGE_ZEICHEN;
    if (strlen(pin) < 4)
        return ERIC_CRYPT_PIN_STAERKE_NICHT_AUSREICHEND;
    EVP_PKEY* schluessel = EVP_RSA_gen(2048);
    X509* z = X509_new();
    X509_set_version(z, 2);
    unsigned char seriennummer[8];
    RAND_bytes(seriennummer, sizeof seriennummer);
    seriennummer[0] &= 0x7f;
    BIGNUM* bn = BN_bin2bn(seriennummer, sizeof seriennummer, nullptr);
    BN_to_ASN1_INTEGER(bn, X509_get_serialNumber(z));
    BN_free(bn);
    X509_gmtime_adj(X509_getm_notBefore(z), 0);
    X509_gmtime_adj(X509_getm_notAfter(z), 3L * 365 * 24 * 3600);
    X509_set_pubkey(z, schluessel);
    X509_NAME* name = X509_get_subject_name(z);
    const std::pair<const char*, const char*> teile[] = { { "C", info->land }, { "L", info->ort }, { "street", info->adresse },
        { "O", info->organisation }, { "OU", info->abteilung }, { "CN", info->name }, { "emailAddress", info->email }, { "description", info->beschreibung } };
    for (auto& t : teile)
        if (t.second && *t.second)
            X509_NAME_add_entry_by_txt(name, t.first, MBSTRING_UTF8, (const unsigned char*)t.second, -1, -1, 0);
    X509_set_issuer_name(z, name);
    int rc = X509_sign(z, schluessel, EVP_sha256()) ? speicherePse(p12, pin, schluessel, z) : ERIC_CRYPT_ERROR_CREATE_KEY;
    if (rc == ERIC_OK)
    {
        FILE* f = fopen(cer.c_str(), "wb");
        if (!f || !i2d_X509_fp(f, z))
            rc = ERIC_CRYPT_ERROR_CREATE_KEY;
        if (f)
            fclose(f);
    }
    X509_free(z);
    EVP_PKEY_free(schluessel);
    logge(rc == ERIC_OK ? LOG_INFO : LOG_ERROR, "eric.crypt", "Schlüssel erzeugt in " + string(pfad) + ": " + std::to_string(rc));
    return rc;
}

static int schreibeNeu(const char* pfad, const char* pin, const char* neuePin)
{
    EVP_PKEY* schluessel = nullptr;
    X509* z = nullptr;
    int rc = ladePse(pfad, pin, &schluessel, &z);
    if (rc == ERIC_OK)
        rc = speicherePse(pseDatei(pfad), neuePin, schluessel, z);
    X509_free(z);
    EVP_PKEY_free(schluessel);
    return rc;
}

EXPORT int EricChangePassword(const char* psePfad, const char* altePin, const char* neuePin)
{
    INIT;
    if (!psePfad || !altePin || !neuePin)
        return ERIC_GLOBAL_NULL_PARAMETER;
    if (!nurAscii(neuePin))
        return ERIC_CRYPT_PIN_ENTHAELT_UNGUELTIGE_ZEICHEN;
    if (strlen(neuePin) < 4)
        return ERIC_CRYPT_PIN_STAERKE_NICHT_AUSREICHEND;
    return schreibeNeu(psePfad, altePin, neuePin);
}

// Writes the key store again in the current format (PBKDF2/AES as OpenSSL writes it now).
EXPORT int EricKonvertiereZertifikat(const char* pin, const char* pse)
{
    INIT;
    if (!pin || !pse)
        return ERIC_GLOBAL_NULL_PARAMETER;
    return schreibeNeu(pse, pin, pin);
}

// ---------------------------------------------------------------- data

EXPORT int EricDekodiereDaten(void* handle, const char* pin, const char* eingabe, void* rueckgabe)
{
    INIT;
    if (!eingabe)
        return ERIC_GLOBAL_NULL_PARAMETER;
    string b64;
    for (const char* c = eingabe; *c; c++)
        if (!isspace((unsigned char)*c))
            b64 += *c;
    std::vector<unsigned char> daten(b64.size() / 4 * 3 + 3);
    int n = b64.size() % 4 == 0 ? EVP_DecodeBlock(daten.data(), (const unsigned char*)b64.data(), (int)b64.size()) : -1;
    if (n < 0)
        return ERIC_GLOBAL_ERR_DEKODIEREN;
    n -= (b64.size() > 0 && b64.back() == '=') + (b64.size() > 1 && b64[b64.size() - 2] == '=');
    string ergebnis((const char*)daten.data(), n);
    if (handle)
    {
        EVP_PKEY* schluessel = nullptr;
        X509* z = nullptr;
        int rc = ladeHandle(handle, pin, &schluessel, &z);
        if (rc != ERIC_OK)
            return rc;
        BIO* in = BIO_new_mem_buf(daten.data(), n);
        BIO* out = BIO_new(BIO_s_mem());
        CMS_ContentInfo* cms = d2i_CMS_bio(in, nullptr);
        rc = cms && CMS_decrypt(cms, schluessel, z, nullptr, out, 0) ? ERIC_OK : ERIC_CRYPT_E_DECRYPT;
        char* p;
        long laenge = BIO_get_mem_data(out, &p);
        ergebnis.assign(p, laenge);
        CMS_ContentInfo_free(cms);
        BIO_free(in);
        BIO_free(out);
        X509_free(z);
        EVP_PKEY_free(schluessel);
        if (rc != ERIC_OK)
            return rc;
    }
    return schreibe(rueckgabe, ergebnis);
}

EXPORT int EricCreateTH(const char* xml, const char* verfahren, const char* datenart, const char* vorgang, const char* testmerker,
                        const char* herstellerId, const char* datenLieferant, const char* versionClient, const char* publicKey, void* rueckgabe)
{
    INIT;
    if (!xml || !verfahren || !datenart || !vorgang || !herstellerId || !datenLieferant)
        return ERIC_GLOBAL_NULL_PARAMETER;
    xmlDocPtr doc = lies(xml);
    if (!doc)
        return ERIC_IO_PARSE_FEHLER;
    auto datenteil = suche(doc, "//*[local-name()='DatenTeil']");
    if (datenteil.empty())
    {
        xmlFreeDoc(doc);
        return ERIC_IO_DATENTEILNOTFOUND;
    }
    xmlBufferPtr b = xmlBufferCreate();
    xmlNodeDump(b, doc, datenteil[0], 0, 0);
    string teil = (const char*)xmlBufferContent(b);
    xmlBufferFree(b);
    xmlFreeDoc(doc);
    string th = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Elster xmlns=\"http://www.elster.de/elsterxml/schema/v11\"><TransferHeader version=\"11\">"
        + el("Verfahren", verfahren) + el("DatenArt", datenart) + el("Vorgang", vorgang)
        + (testmerker && *testmerker ? el("Testmerker", testmerker) : "") + el("HerstellerID", herstellerId) + el("DatenLieferant", datenLieferant)
        + "<Datei>" + el("Verschluesselung", "CMSEncryptedData") + el("Kompression", "GZIP")
        + (publicKey && *publicKey ? el("TransportSchluessel", publicKey) : "") + "</Datei>"
        + (versionClient && *versionClient ? el("VersionClient", versionClient) : "") + "</TransferHeader>" + teil + "</Elster>";
    return schreibe(rueckgabe, th);
}

EXPORT int EricGetErrormessagesFromXMLAnswer(const char* xml, void* ticket, void* rcTH, void* textTH, void* ndhXml)
{
    INIT;
    if (!xml)
        return ERIC_GLOBAL_NULL_PARAMETER;
    xmlDocPtr doc = lies(xml);
    if (!doc)
        return ERIC_IO_PARSE_FEHLER;
    const string th = "//*[local-name()='TransferHeader']";
    string fehler = kopf("EricGetErrormessagesFromXMLAnswer");
    for (xmlNodePtr r : suche(doc, "//*[local-name()='NutzdatenHeader']/*[local-name()='RC']/*[local-name()='Rueckgabe']"))
        fehler += "<Fehler>" + el("Code", wert(doc, "*[local-name()='Code']", r)) + el("Meldung", wert(doc, "*[local-name()='Text']", r)) + "</Fehler>";
    int rc = schreibe(ticket, wert(doc, th + "/*[local-name()='TransferTicket']"));
    if (rc == ERIC_OK)
        rc = schreibe(rcTH, wert(doc, th + "/*[local-name()='RC']/*[local-name()='Rueckgabe']/*[local-name()='Code']"));
    if (rc == ERIC_OK)
        rc = schreibe(textTH, wert(doc, th + "/*[local-name()='RC']/*[local-name()='Rueckgabe']/*[local-name()='Text']"));
    if (rc == ERIC_OK)
        rc = schreibe(ndhXml, fehler + "</EricGetErrormessagesFromXMLAnswer>");
    xmlFreeDoc(doc);
    return rc;
}

// ---------------------------------------------------------------- processing

EXPORT int EricBearbeiteVorgang(const char* daten, const char* datenartVersion, uint32_t flags, const DruckParameter* druck,
                                const VerschluesselungsParameter* crypto, uint32_t* transferHandle, void* rueckgabe, void* serverantwort)
{
    INIT;
    if (!daten || !datenartVersion)
        return ERIC_GLOBAL_NULL_PARAMETER;
    if (!(flags & (VALIDIERE | SENDE | DRUCKE)))
        return ERIC_GLOBAL_UNGUELTIGER_PARAMETER;
    logge(LOG_INFO, "eric.ctrl", string("Bearbeite Vorgang, Datenartversion ") + datenartVersion);
    melde(ID_EINLESEN, 0, 100);
    xmlDocPtr doc = lies(daten);
    if (!doc)
    {
        logge(LOG_ERROR, "eric.io", alleFehler());
        schreibe(rueckgabe, alleFehler());
        return ERIC_IO_PARSE_FEHLER;
    }
    melde(ID_EINLESEN, 100, 100);
    const string th = "/*[local-name()='Elster']/*[local-name()='TransferHeader']/*[local-name()='";
    string verfahren = wert(doc, th + "Verfahren']"), datenart = wert(doc, th + "DatenArt']"), testmerker = wert(doc, th + "Testmerker']");
    if (datenart.empty() || string(datenartVersion).compare(0, datenart.size(), datenart) != 0)
    {
        xmlFreeDoc(doc);
        return ERIC_GLOBAL_DATENARTVERSION_XML_INKONSISTENT;
    }
    auto bloecke = suche(doc, "//*[local-name()='Nutzdatenblock']");

    // Checks: the schema where one is installed, then the numbers the case carries.
    melde(ID_VALIDIEREN, 0, (uint32_t)bloecke.size() + 1);
    std::vector<string> schemaFehler;
    int rc = ERIC_OK;
    string xsd = pluginPfad + "/" + datenartVersion + ".xsd";
    if (existiert(xsd) && pruefeSchema(doc, datenartVersion, schemaFehler) != ERIC_OK)
        rc = ERIC_GLOBAL_PRUEF_FEHLER;
    string regelFehler;
    for (auto& f : schemaFehler)
        regelFehler += "<FehlerRegelpruefung>" + el("Text", f) + "</FehlerRegelpruefung>";
    for (size_t i = 0; i < bloecke.size(); i++)
    {
        string ticket = wert(doc, ".//*[local-name()='NutzdatenTicket']", bloecke[i]);
        for (xmlNodePtr n : suche(doc, ".//*[local-name()='Nutzdaten']//*[not(*)]", bloecke[i]))
        {
            string name = (const char*)n->name, w = text(n);
            int frc = name == "Steuernummer" || name == "StNr" ? pruefeSteuernummer(w)
                : name == "IdNr" || name == "Identifikationsnummer" ? pruefeIdNr(w)
                : name == "IBAN" ? pruefeIban(w) : name == "BIC" ? pruefeBic(w) : ERIC_OK;
            if (frc == ERIC_OK)
                continue;
            rc = ERIC_GLOBAL_PRUEF_FEHLER;
            regelFehler += "<FehlerRegelpruefung>" + el("Nutzdatenticket", ticket) + el("Feldidentifikator", pfadVon(n))
                + el("FachlicheFehlerId", std::to_string(frc)) + el("Text", fehlertexte.at(frc) + string(" (") + w + ")") + "</FehlerRegelpruefung>";
        }
        melde(ID_VALIDIEREN, (uint32_t)i + 1, (uint32_t)bloecke.size() + 1);
    }
    melde(ID_VALIDIEREN, (uint32_t)bloecke.size() + 1, (uint32_t)bloecke.size() + 1);
    if (rc != ERIC_OK)
    {
        logge(LOG_WARN, "eric.ctrl", "Plausibilitätsprüfung fehlgeschlagen");
        xmlFreeDoc(doc);
        schreibe(rueckgabe, kopf("EricBearbeiteVorgang") + regelFehler + "</EricBearbeiteVorgang>");
        return rc;
    }

    // The receipt: what was read from the case, with a checksum of each block's data.
    string quittung = kopf("EricBearbeiteVorgang") + "<Erfolg>" + el("Verfahren", verfahren) + el("DatenArt", datenart)
        + (testmerker.empty() ? "" : el("Testmerker", testmerker));
    std::vector<string> zeilen = { "Protokoll " + datenart + " (" + datenartVersion + ")", "Verfahren: " + verfahren,
                                   testmerker.empty() ? "Echtfall" : "Testfall, Testmerker " + testmerker, "" };
    for (xmlNodePtr b : bloecke)
    {
        xmlBufferPtr puf = xmlBufferCreate();
        auto nutzdaten = suche(doc, ".//*[local-name()='Nutzdaten']", b);
        if (!nutzdaten.empty())
            xmlNodeDump(puf, doc, nutzdaten[0], 0, 0);
        unsigned char md[32];
        EVP_Digest(xmlBufferContent(puf), xmlBufferLength(puf), md, nullptr, EVP_sha256(), nullptr);
        xmlBufferFree(puf);
        string ticket = wert(doc, ".//*[local-name()='NutzdatenTicket']", b), empfaenger = wert(doc, ".//*[local-name()='Empfaenger']", b);
        quittung += "<Nutzdatenblock>" + el("NutzdatenTicket", ticket) + el("Empfaenger", empfaenger) + el("Pruefsumme", base64(md, sizeof md)) + "</Nutzdatenblock>";
        zeilen.push_back("Nutzdatenticket " + ticket + ", Empfänger " + empfaenger);
        for (xmlNodePtr n : suche(doc, ".//*[local-name()='Nutzdaten']//*[not(*)]", b))
            zeilen.push_back("  " + string((const char*)n->name) + ": " + text(n));
    }
    quittung += "</Erfolg></EricBearbeiteVorgang>";
    xmlFreeDoc(doc);

    if (flags & DRUCKE)
    {
        melde(ID_DRUCKEN, 0, 1);
        if (druck && druck->fussText && *druck->fussText)
            zeilen.push_back(druck->fussText);
        string dokument = pdf(zeilen);
        if (pdfCallback && pdfCallback("Protokoll", (const unsigned char*)dokument.data(), (uint32_t)dokument.size(), pdfDaten) != 0)
            logge(LOG_WARN, "eric.print", "PDF-Callback meldet einen Fehler");
        if (druck && druck->pdfName && *druck->pdfName)
        {
            FILE* f = fopen(druck->pdfName, "wb");
            if (!f)
                return ERIC_PRINT_UNGUELTIGER_DATEI_PFAD;
            fwrite(dokument.data(), 1, dokument.size(), f);
            fclose(f);
        }
        melde(ID_DRUCKEN, 1, 1);
        logge(LOG_INFO, "eric.print", "Protokoll gedruckt, " + std::to_string(dokument.size()) + " Bytes");
    }

    if (flags & SENDE)
    {
        if (!crypto)
            return ERIC_GLOBAL_VERSCHLUESSELUNGS_PARAMETER_NICHT_ANGEGEBEN;
        melde(ID_VORBEREITEN, 0, 1);
        EVP_PKEY* schluessel = nullptr;
        X509* z = nullptr;
        rc = ladeHandle(crypto->zertifikatHandle, crypto->pin, &schluessel, &z);
        X509_free(z);
        EVP_PKEY_free(schluessel);
        if (rc != ERIC_OK)
            return rc;
        melde(ID_VORBEREITEN, 1, 1);
        melde(ID_SENDEN, 0, 1);
        // The ELSTER servers are never reachable from here.
        string proxy = einstellungen["http.proxy_host"];
        rc = proxy.empty() ? ERIC_TRANSFER_ERR_CONNECTSERVER : ERIC_TRANSFER_ERR_PROXYCONNECT;
        logge(LOG_ERROR, "eric.transfer", proxy.empty() ? "Zu den Servern konnte keine Verbindung aufgebaut werden"
                                                        : "Verbindung zum ProxyServer " + proxy + " konnte nicht aufgebaut werden");
        schreibe(serverantwort, "");
        return schreibe(rueckgabe, "") == ERIC_OK ? rc : ERIC_GLOBAL_UNGUELTIGER_PARAMETER;
    }
    return schreibe(rueckgabe, quittung);
}
