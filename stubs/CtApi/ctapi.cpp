// Stand-in for CTPCSC32.DLL, the CT-API driver of SCM Microsystems' PIN-pad readers, which can't be had
// here (AlleLio/Cryptography/SmartCard/Ctapi/CtapiReader.cs imports it, then CT32.DLL,
// CTRSCT32.DLL and CHYCTAPISP.DLL). Like such a driver it sits on PC/SC: it exports CT_init, CT_data and
// CT_close and works the reader through libpcsclite (pcscd, e.g. the virtual reader of vsmartcard-vpcd
// with the card of stubs/SeccosCard).
//  - CT_init(ctn, pn) opens port pn = the pn-th PC/SC reader (from 0) as card terminal ctn.
//  - CT_data with dad 0 (ICC 1): the APDU goes to the card as it is (SCardTransmit).
//  - CT_data with dad 1 (CT): the CT-BCS commands the code sends, answered from the reader's state:
//    RESET CT (20 11 00: CT, the card is reset and deactivated; 20 11 01: reset the card), REQUEST ICC
//    (20 12 01: activate the card, ATR on P2 = 01), GET STATUS (20 13 00 46: manufacturer data object,
//    20 13 00 80: ICC status 00 none / 01 present / 05 present and activated), INPUT (20 16: the pad) and
//    PERFORM VERIFICATION (20 18 01 00, data objects 50 text, 80 timeout, 52 control byte, insertion
//    position, command to the card): the PIN "typed" on the pad is put into the command (BCD or ASCII,
//    for a variable length with the length in the nibble before it, as in a format-2 PIN block) and the
//    command goes to the card, whose status words are the answer.
// The pad: CTAPI_PINPAD_PIN holds the digits the user types on it; unset, nobody types and the pad
// answers 64 00 (timeout) as it does to INPUT; a PIN the template can't take (not digits, too long, not
// the fixed length) ends as cancelled (64 01). CTAPI_PINPAD=no makes it a reader without a pad (69 00).
// CTAPI_TRACE=1 prints each command and answer to stderr.
// Build (Linux): g++ -shared -fPIC -O2 -o OUTDIR/CTPCSC32.DLL ctapi.cpp -I/usr/include/PCSC -lpcsclite

#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <mutex>
#include <string>
#include <vector>
#include <winscard.h>

typedef std::vector<unsigned char> Bytes;

// CT-API return codes
static const signed char OK = 0, ERR_INVALID = -1, ERR_CT = -8, ERR_TRANS = -10, ERR_MEMORY = -11, ERR_HTSI = -128;

struct Terminal
{
    bool open = false;
    std::string reader;
    SCARDCONTEXT context = 0;
    SCARDHANDLE card = 0;
    bool activated = false;
    DWORD protocol = 0;
};

static const int MaxTerminals = 16;
static Terminal terminals[MaxTerminals];
static std::mutex lock;

static Terminal *Find(unsigned short ctn)
{
    return ctn < MaxTerminals && terminals[ctn].open ? &terminals[ctn] : nullptr;
}

static Bytes Sw(unsigned int sw, Bytes data = Bytes())
{
    data.push_back((unsigned char)(sw >> 8));
    data.push_back((unsigned char)sw);
    return data;
}

static void Trace(const char *what, const unsigned char *data, size_t length)
{
    const char *trace = getenv("CTAPI_TRACE");
    if (trace == nullptr || strcmp(trace, "1") != 0)
        return;
    fprintf(stderr, "CTPCSC32 %s", what);
    for (size_t i = 0; i < length; i++)
        fprintf(stderr, " %02X", data[i]);
    fprintf(stderr, "\n");
}

static bool HasPad()
{
    const char *pad = getenv("CTAPI_PINPAD");
    return pad == nullptr || strcmp(pad, "no") != 0;
}

static void Deactivate(Terminal &t, DWORD disposition)
{
    if (t.activated)
        SCardDisconnect(t.card, disposition);
    t.activated = false;
    t.card = 0;
}

static bool CardPresent(Terminal &t)
{
    SCARD_READERSTATE state;
    memset(&state, 0, sizeof(state));
    state.szReader = t.reader.c_str();
    state.dwCurrentState = SCARD_STATE_UNAWARE;
    if (SCardGetStatusChange(t.context, 0, &state, 1) != SCARD_S_SUCCESS)
        return false;
    return (state.dwEventState & SCARD_STATE_PRESENT) != 0;
}

// The card's ATR while it is activated; an empty result when it was pulled meanwhile.
static Bytes Atr(Terminal &t)
{
    unsigned char atr[MAX_ATR_SIZE];
    DWORD atrLength = sizeof(atr), state, protocol, nameLength = 0;
    if (SCardStatus(t.card, nullptr, &nameLength, &state, &protocol, atr, &atrLength) != SCARD_S_SUCCESS)
    {
        Deactivate(t, SCARD_LEAVE_CARD);
        return Bytes();
    }
    return Bytes(atr, atr + atrLength);
}

static bool Activate(Terminal &t, bool reset)
{
    if (t.activated)
        return reset ? SCardReconnect(t.card, SCARD_SHARE_EXCLUSIVE, SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1, SCARD_RESET_CARD, &t.protocol) == SCARD_S_SUCCESS : true;
    if (SCardConnect(t.context, t.reader.c_str(), SCARD_SHARE_EXCLUSIVE, SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1, &t.card, &t.protocol) != SCARD_S_SUCCESS)
        return false;
    t.activated = true;
    return true;
}

// The answer to a reset or request: P2 = 01 the ATR, 00 nothing; an asynchronous card answers 90 01.
static Bytes ResetAnswer(Terminal &t, unsigned char p2)
{
    Bytes atr = Atr(t);
    if (atr.empty())
        return Sw(0x6400);
    if ((p2 & 0x0F) == 0x01)
        return Sw(0x9001, atr);
    if ((p2 & 0x0F) == 0x00)
        return Sw(0x9001);
    return Sw(0x6A00);
}

static signed char Transmit(Terminal &t, const Bytes &command, Bytes &answer)
{
    if (!t.activated)
        return ERR_TRANS;
    Bytes buffer(65538);
    DWORD length = buffer.size();
    const SCARD_IO_REQUEST *pci = t.protocol == SCARD_PROTOCOL_T0 ? SCARD_PCI_T0 : SCARD_PCI_T1;
    LONG rv = SCardTransmit(t.card, pci, command.data(), command.size(), nullptr, buffer.data(), &length);
    if (rv != SCARD_S_SUCCESS)
    {
        if (rv == SCARD_W_REMOVED_CARD || rv == SCARD_E_NO_SMARTCARD)
            Deactivate(t, SCARD_LEAVE_CARD);
        return ERR_TRANS;
    }
    buffer.resize(length);
    answer = buffer;
    return OK;
}

// PERFORM VERIFICATION: the pad reads the PIN and builds the command to the card from the template.
static signed char PerformVerification(Terminal &t, const Bytes &command, Bytes &answer)
{
    if (!HasPad())
    {
        answer = Sw(0x6900);
        return OK;
    }
    if (command.size() < 5 || command.size() < 5u + command[4])
    {
        answer = Sw(0x6700);
        return OK;
    }
    if (command[2] != 0x01 || command[3] != 0x00)
    {
        answer = Sw(0x6A00);
        return OK;
    }
    Bytes perform;
    unsigned char control = 0, position = 0;
    for (size_t i = 5; i + 1 < 5u + command[4]; i += 2 + command[i + 1])
    {
        if (i + 2 + command[i + 1] > 5u + command[4])
            break;
        if (command[i] == 0x52 && command[i + 1] >= 2 + 5)
        {
            control = command[i + 2];
            position = command[i + 3];
            perform.assign(command.begin() + i + 4, command.begin() + i + 2 + command[i + 1]);
        }
    }
    // Position counts from 1 over the whole command; 6 is the first byte after Lc.
    if (perform.empty() || position < 6 || position > perform.size() || (control & 0x0F) > 1)
    {
        answer = Sw(0x6A80);
        return OK;
    }
    const char *typed = getenv("CTAPI_PINPAD_PIN");
    if (typed == nullptr || typed[0] == 0)
    {
        answer = Sw(0x6400);
        return OK;
    }
    std::string pin(typed);
    bool ascii = (control & 0x0F) == 1;
    size_t fixed = control >> 4, at = position - 1;
    size_t room = (perform.size() - at) * (ascii ? 1 : 2);
    if (pin.find_first_not_of("0123456789") != std::string::npos || pin.size() > room || pin.size() > 15 || (fixed != 0 && pin.size() != fixed))
    {
        answer = Sw(0x6401);
        return OK;
    }
    for (size_t i = 0; i < pin.size(); i++)
    {
        unsigned char digit = (unsigned char)(pin[i] - '0');
        if (ascii)
            perform[at + i] = (unsigned char)pin[i];
        else if (i % 2 == 0)
            perform[at + i / 2] = (unsigned char)((digit << 4) | (perform[at + i / 2] & 0x0F));
        else
            perform[at + i / 2] = (unsigned char)((perform[at + i / 2] & 0xF0) | digit);
    }
    if (!ascii && fixed == 0 && at > 5)
        perform[at - 1] = (unsigned char)((perform[at - 1] & 0xF0) | pin.size());
    if (!Activate(t, false))
    {
        answer = Sw(0x6400);
        return OK;
    }
    Trace("pad ->", perform.data(), 5);
    return Transmit(t, perform, answer);
}

static signed char CtBcs(Terminal &t, const Bytes &command, Bytes &answer)
{
    if (command.size() < 4)
    {
        answer = Sw(0x6700);
        return OK;
    }
    if (command[0] != 0x20)
    {
        answer = Sw(0x6E00);
        return OK;
    }
    unsigned char p1 = command[2], p2 = command[3];
    switch (command[1])
    {
        case 0x11: // RESET CT
            if (p1 == 0x00)
            {
                Deactivate(t, SCARD_RESET_CARD);
                answer = Sw(0x9000);
            }
            else if (p1 == 0x01)
                answer = CardPresent(t) && Activate(t, true) ? ResetAnswer(t, p2) : Sw(0x6400);
            else
                answer = Sw(0x6A00);
            return OK;
        case 0x12: // REQUEST ICC
            if (p1 != 0x01)
                answer = Sw(0x6A00);
            else if (!CardPresent(t))
                answer = Sw(0x6200);
            else if (t.activated && !Atr(t).empty())
                answer = Sw(0x6201);
            else
                answer = Activate(t, false) ? ResetAnswer(t, p2) : Sw(0x6400);
            return OK;
        case 0x13: // GET STATUS
            if (p1 != 0x00)
                answer = Sw(0x6A00);
            else if (p2 == 0x46)
            {
                // CTM (country, maker), CTT (type), CTSV (software version), then the PC/SC reader.
                std::string data = "DESCMCTPCS1.0.0" + t.reader;
                Bytes object = { 0x46, (unsigned char)data.size() };
                object.insert(object.end(), data.begin(), data.end());
                answer = Sw(0x9000, object);
            }
            else if (p2 == 0x80)
            {
                unsigned char status = 0x00;
                if (CardPresent(t))
                    status = t.activated && !Atr(t).empty() ? 0x05 : 0x01;
                answer = Sw(0x9000, Bytes{ 0x80, 0x01, status });
            }
            else
                answer = Sw(0x6A00);
            return OK;
        case 0x16: // INPUT: nobody types outside a PIN request
            answer = Sw(HasPad() ? 0x6400 : 0x6900);
            return OK;
        case 0x18: // PERFORM VERIFICATION
            return PerformVerification(t, command, answer);
        default:
            answer = Sw(0x6D00);
            return OK;
    }
}

extern "C" signed char CT_init(unsigned short ctn, unsigned short pn)
{
    std::lock_guard<std::mutex> guard(lock);
    if (ctn >= MaxTerminals || terminals[ctn].open)
        return ERR_INVALID;
    Terminal &t = terminals[ctn];
    if (SCardEstablishContext(SCARD_SCOPE_SYSTEM, nullptr, nullptr, &t.context) != SCARD_S_SUCCESS)
        return ERR_HTSI;
    DWORD length = 0;
    std::vector<char> names;
    if (SCardListReaders(t.context, nullptr, nullptr, &length) == SCARD_S_SUCCESS)
    {
        names.resize(length);
        if (SCardListReaders(t.context, nullptr, names.data(), &length) != SCARD_S_SUCCESS)
            names.clear();
    }
    const char *name = names.empty() ? "" : names.data();
    for (unsigned short i = 0; i < pn && *name; i++)
        name += strlen(name) + 1;
    if (*name == 0)
    {
        SCardReleaseContext(t.context);
        t.context = 0;
        return ERR_CT;
    }
    t.reader = name;
    t.open = true;
    return OK;
}

extern "C" signed char CT_data(unsigned short ctn, unsigned char *dad, unsigned char *sad, unsigned short lenc, unsigned char *command, unsigned short *lenr, unsigned char *response)
{
    std::lock_guard<std::mutex> guard(lock);
    Terminal *t = Find(ctn);
    if (t == nullptr || dad == nullptr || sad == nullptr || command == nullptr || lenr == nullptr || response == nullptr || *sad != 2)
        return ERR_INVALID;
    Bytes in(command, command + lenc), out;
    Trace(*dad == 1 ? "CT  <" : "ICC <", command, lenc);
    signed char result;
    if (*dad == 1)
        result = CtBcs(*t, in, out);
    else if (*dad == 0)
        result = Transmit(*t, in, out);
    else
        return ERR_INVALID;
    if (result != OK)
        return result;
    Trace("    >", out.data(), out.size());
    if (out.size() > *lenr)
        return ERR_MEMORY;
    memcpy(response, out.data(), out.size());
    *lenr = (unsigned short)out.size();
    *sad = *dad;
    *dad = 2;
    return OK;
}

extern "C" signed char CT_close(unsigned short ctn)
{
    std::lock_guard<std::mutex> guard(lock);
    Terminal *t = Find(ctn);
    if (t == nullptr)
        return ERR_INVALID;
    Deactivate(*t, SCARD_UNPOWER_CARD);
    SCardReleaseContext(t->context);
    *t = Terminal();
    return OK;
}
