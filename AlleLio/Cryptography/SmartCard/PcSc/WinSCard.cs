/*
 * Forwards each PC/SC call either to winscard.dll or to libpcsclite.so.1, chosen once from the
 * platform in s_Pcsclite. Arguments and results are converted so every caller sees the Windows
 * shapes. Simple calls widen uint arguments to UIntPtr and narrow the native result with Result,
 * and the listing calls also translate the auto-allocate length through Dword.
 * SCardGetStatusChange builds the native reader-state array by hand in unmanaged memory, because
 * field widths and ATR size differ between the libraries, and then copies the results back into
 * the managed structs. SCardStatus reads into fixed buffers of its own and maps the pcsclite state
 * bitmask to a Windows state number.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Anbindung an den PC/SC-Dienst der Plattform: winscard.dll unter Windows, libpcsclite.so.1
    /// unter Linux, gewählt zur Laufzeit. Die Aufrufer sehen immer die Windows-Form (DWORD = uint,
    /// Rückgabewerte als uint, Zustände von SCardStatus als Windows-Aufzählungswert).
    /// Unter pcsclite sind DWORD, LONG und die Handles so breit wie ein Zeiger, SCARD_READERSTATE
    /// hat 33 statt 36 ATR-Bytes, SCardStatus liefert eine Bitmaske und SCARD_AUTOALLOCATE ist
    /// (DWORD)-1; das wird hier umgesetzt.
    /// </summary>
    internal static class WinSCard
    {
        /// <summary>
        /// Der Zustand eines Lesers für SCardGetStatusChange.
        /// </summary>
        public struct SCARD_READERSTATE
        {
            /// <summary>
            /// Copied into unmanaged memory before each SCardGetStatusChange call: as ANSI under
            /// pcsclite and as UTF-16 under Windows.
            /// </summary>
            public string szReader;
            /// <summary>
            /// Passed through unchanged to the native struct; this wrapper never reads it back.
            /// </summary>
            public IntPtr pvUserData;
            /// <summary>
            /// Only written to the native struct as input; it is not updated after the call.
            /// </summary>
            public uint dwCurrentState;
            /// <summary>
            /// Sent as input and overwritten with the service's result after the call.
            /// </summary>
            public uint dwEventState;
            /// <summary>
            /// After the call this is clamped to the native ATR array size, 33 or 36.
            /// </summary>
            public uint cbAtr;
            /// <summary>
            /// Replaced after the call by a new array of the full native ATR size, of which only
            /// cbAtr bytes are meaningful.
            /// </summary>
            public byte[] rgbAtr;
        }

        /// <summary>
        /// Protokollkopf für SCardTransmit.
        /// </summary>
        public struct SCARD_IO_REQUEST
        {
            public uint dwProtocol;
            /// <summary>
            /// Ignored by SCardTransmit, which sets the length itself.
            /// </summary>
            public uint cbPciLength;
        }

        /// <summary>
        /// The Windows auto-allocate length; Dword turns it into the all-ones value of the native
        /// pcsclite width.
        /// </summary>
        private const uint SCARD_AUTOALLOCATE = 0xFFFFFFFF;

        /// <summary>
        /// Fixed at type load: any platform reporting Unix uses pcsclite, and every other platform
        /// uses the Windows library.
        /// </summary>
        private static readonly bool s_Pcsclite = Environment.OSVersion.Platform == PlatformID.Unix;

        /// <summary>
        /// On pcsclite the scope is widened to the native DWORD width, and the returned code is
        /// narrowed to 32 bits by Result.
        /// </summary>
        public static uint SCardEstablishContext(uint scope, IntPtr reserved1, IntPtr reserved2, out IntPtr context)
        {
            if (s_Pcsclite)
                return Result(Pcsclite.SCardEstablishContext((UIntPtr)scope, reserved1, reserved2, out context));
            return Windows.SCardEstablishContext(scope, reserved1, reserved2, out context);
        }

        public static uint SCardReleaseContext(IntPtr context)
        {
            if (s_Pcsclite)
                return Result(Pcsclite.SCardReleaseContext(context));
            return Windows.SCardReleaseContext(context);
        }

        public static uint SCardIsValidContext(IntPtr context)
        {
            if (s_Pcsclite)
                return Result(Pcsclite.SCardIsValidContext(context));
            return Windows.SCardIsValidContext(context);
        }

        public static uint SCardCancel(IntPtr context)
        {
            if (s_Pcsclite)
                return Result(Pcsclite.SCardCancel(context));
            return Windows.SCardCancel(context);
        }

        public static uint SCardFreeMemory(IntPtr context, IntPtr memory)
        {
            if (s_Pcsclite)
                return Result(Pcsclite.SCardFreeMemory(context, memory));
            return Windows.SCardFreeMemory(context, memory);
        }

        /// <summary>
        /// Mit length = SCARD_AUTOALLOCATE legt der Dienst den Puffer an (freigeben mit
        /// SCardFreeMemory); length ist danach die Anzahl der Zeichen samt Nullen.
        /// </summary>
        public static uint SCardListReaderGroups(IntPtr context, ref IntPtr groups, ref uint length)
        {
            if (!s_Pcsclite)
                return Windows.SCardListReaderGroupsW(context, ref groups, ref length);
            // Dword keeps the auto-allocate marker as all ones at the native width; any other
            // length is simply widened.
            UIntPtr len = Dword(length);
            uint r = Result(Pcsclite.SCardListReaderGroups(context, ref groups, ref len));
            // The service replaces len with the actual character count, which is narrowed back
            // into the caller's variable.
            length = (uint)len;
            return r;
        }

        /// <summary>
        /// Wie SCardListReaderGroups; groups ist eine Mehrfachzeichenkette oder null für alle.
        /// </summary>
        public static uint SCardListReaders(IntPtr context, string groups, ref IntPtr readers, ref uint length)
        {
            if (!s_Pcsclite)
                return Windows.SCardListReadersW(context, groups, ref readers, ref length);
            // Same length handling as in SCardListReaderGroups.
            UIntPtr len = Dword(length);
            uint r = Result(Pcsclite.SCardListReaders(context, groups, ref readers, ref len));
            length = (uint)len;
            return r;
        }

        /// <summary>
        /// Wartet bis zu timeout ms auf eine Änderung eines der Leser. dwEventState, cbAtr und
        /// rgbAtr der Einträge werden danach gesetzt.
        /// </summary>
        public static uint SCardGetStatusChange(IntPtr context, uint timeout, SCARD_READERSTATE[] states, uint count)
        {
            // Native Form: szReader, pvUserData, 3 × DWORD, rgbAtr; Größe auf Zeigerbreite gerundet.
            int dword = s_Pcsclite ? IntPtr.Size : 4;
            // pcsclite declares rgbAtr with 33 bytes and Windows with 36; the ATR copied back
            // always has this many bytes.
            int atrSize = s_Pcsclite ? 33 : 36;
            // The ATR follows two pointers and three DWORDs. Example: on 64-bit pcsclite this is
            // 2*8 + 3*8 = 40; on 64-bit Windows it is 16 + 12 = 28.
            int atrOffset = 2 * IntPtr.Size + 3 * dword;
            // Rounds up to a multiple of the pointer size so each entry starts aligned. Example:
            // on 64-bit pcsclite, 40 + 33 = 73 rounds to 80; on 64-bit Windows, 28 + 36 = 64 stays
            // 64; on 32-bit Windows, 20 + 36 = 56 stays 56.
            int size = (atrOffset + atrSize + IntPtr.Size - 1) / IntPtr.Size * IntPtr.Size;

            // One block holds all count entries; count must not exceed states.Length, since both
            // loops index states up to count.
            IntPtr buffer = Marshal.AllocHGlobal(size * (int)count);
            // Keeps each unmanaged name copy so the finally block can free it; entries that are
            // still zero are ignored by FreeHGlobal.
            IntPtr[] names = new IntPtr[count];
            try
            {
                for (int i = 0; i < count; i++)
                {
                    IntPtr p = buffer + i * size;
                    // Zeroes the whole entry, including cbAtr, the ATR bytes and the alignment
                    // padding, so no leftover memory reaches the service.
                    for (int b = 0; b < size; b++)
                        Marshal.WriteByte(p, b, 0);
                    // The name is encoded to match the library, narrow for pcsclite and wide for
                    // the W entry point; a null name gives a zero pointer.
                    names[i] = s_Pcsclite ? Marshal.StringToHGlobalAnsi(states[i].szReader) : Marshal.StringToHGlobalUni(states[i].szReader);
                    Marshal.WriteIntPtr(p, 0, names[i]);
                    Marshal.WriteIntPtr(p, IntPtr.Size, states[i].pvUserData);
                    // DWORD fields are written at the native width: 8 bytes under 64-bit pcsclite,
                    // otherwise 4.
                    WriteDword(p, 2 * IntPtr.Size, dword, states[i].dwCurrentState);
                    WriteDword(p, 2 * IntPtr.Size + dword, dword, states[i].dwEventState);
                }

                // Results are copied back even when the call fails or times out, so the caller
                // must check the returned code before using them.
                uint r = s_Pcsclite
                    ? Result(Pcsclite.SCardGetStatusChange(context, (UIntPtr)timeout, buffer, (UIntPtr)count))
                    : Windows.SCardGetStatusChangeW(context, timeout, buffer, count);

                for (int i = 0; i < count; i++)
                {
                    IntPtr p = buffer + i * size;
                    states[i].dwEventState = ReadDword(p, 2 * IntPtr.Size + dword, dword);
                    // Clamps the reported ATR length so it never exceeds the copied array.
                    states[i].cbAtr = Math.Min(ReadDword(p, 2 * IntPtr.Size + 2 * dword, dword), (uint)atrSize);
                    states[i].rgbAtr = new byte[atrSize];
                    // Copies the whole native ATR array, not just cbAtr bytes.
                    Marshal.Copy(p + atrOffset, states[i].rgbAtr, 0, atrSize);
                }
                return r;
            }
            finally
            {
                // Frees the names and the block on every path, including when the native call
                // throws.
                foreach (IntPtr name in names)
                    Marshal.FreeHGlobal(name);
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static uint SCardConnect(IntPtr context, string reader, uint shareMode, uint preferredProtocols, out IntPtr card, out uint activeProtocol)
        {
            if (!s_Pcsclite)
                return Windows.SCardConnectW(context, reader, shareMode, preferredProtocols, out card, out activeProtocol);
            UIntPtr protocol;
            // Share mode and the protocol mask are widened, and the negotiated protocol comes back
            // at native width before it is narrowed to uint.
            uint r = Result(Pcsclite.SCardConnect(context, reader, (UIntPtr)shareMode, (UIntPtr)preferredProtocols, out card, out protocol));
            activeProtocol = (uint)protocol;
            return r;
        }

        public static uint SCardReconnect(IntPtr card, uint shareMode, uint preferredProtocols, uint initialization, out uint activeProtocol)
        {
            if (!s_Pcsclite)
                return Windows.SCardReconnect(card, shareMode, preferredProtocols, initialization, out activeProtocol);
            UIntPtr protocol;
            // Same widening and narrowing as in SCardConnect, with the initialization flag also
            // widened.
            uint r = Result(Pcsclite.SCardReconnect(card, (UIntPtr)shareMode, (UIntPtr)preferredProtocols, (UIntPtr)initialization, out protocol));
            activeProtocol = (uint)protocol;
            return r;
        }

        public static uint SCardDisconnect(IntPtr card, uint disposition)
        {
            if (s_Pcsclite)
                return Result(Pcsclite.SCardDisconnect(card, (UIntPtr)disposition));
            return Windows.SCardDisconnect(card, disposition);
        }

        public static uint SCardBeginTransaction(IntPtr card)
        {
            if (s_Pcsclite)
                return Result(Pcsclite.SCardBeginTransaction(card));
            return Windows.SCardBeginTransaction(card);
        }

        public static uint SCardEndTransaction(IntPtr card, uint disposition)
        {
            if (s_Pcsclite)
                return Result(Pcsclite.SCardEndTransaction(card, (UIntPtr)disposition));
            return Windows.SCardEndTransaction(card, disposition);
        }

        /// <summary>
        /// Sendet ein APDU. Gesendet wird der Protokollkopf des Protokolls aus sendPci mit seiner
        /// richtigen Länge; der Empfangskopf wird nicht gebraucht.
        /// </summary>
        public static uint SCardTransmit(IntPtr card, SCARD_IO_REQUEST sendPci, byte[] sendBuffer, uint sendLength, SCARD_IO_REQUEST recvPci, byte[] recvBuffer, ref uint recvLength)
        {
            if (!s_Pcsclite)
            {
                // The caller's cbPciLength is overwritten with the size of the managed struct, 8
                // bytes.
                sendPci.cbPciLength = (uint)Marshal.SizeOf(typeof(SCARD_IO_REQUEST));
                // Passing IntPtr.Zero for the receive header means no header is returned, so
                // recvPci is never used.
                return Windows.SCardTransmit(card, ref sendPci, sendBuffer, sendLength, IntPtr.Zero, recvBuffer, ref recvLength);
            }
            Pcsclite.SCARD_IO_REQUEST pci;
            pci.dwProtocol = (UIntPtr)sendPci.dwProtocol;
            // Under pcsclite the header has two native-width fields, so its length is 16 bytes in
            // a 64-bit process and 8 in a 32-bit one.
            pci.cbPciLength = (UIntPtr)Marshal.SizeOf(typeof(Pcsclite.SCARD_IO_REQUEST));
            // recvLength carries the buffer capacity in and the number of received bytes out.
            UIntPtr len = (UIntPtr)recvLength;
            uint r = Result(Pcsclite.SCardTransmit(card, ref pci, sendBuffer, (UIntPtr)sendLength, IntPtr.Zero, recvBuffer, ref len));
            recvLength = (uint)len;
            return r;
        }

        /// <summary>
        /// Liefert Lesername, Zustand (Windows-Aufzählungswert: 6 = SCARD_SPECIFIC), Protokoll und
        /// ATR der Verbindung. Lesername und ATR werden über eigene Puffer geholt und dann in
        /// readerName und atr kopiert.
        /// </summary>
        public static uint SCardStatus(IntPtr card, StringBuilder readerName, ref uint readerNameLength, out uint state, out uint protocol, byte[] atr, ref uint atrLength)
        {
            // 36 bytes is the larger of the two ATR limits, so this buffer fits both libraries.
            byte[] atrBuffer = new byte[36];
            uint r;
            if (s_Pcsclite)
            {
                // Fixed 1024-byte name buffer; the caller's readerNameLength is not read and only
                // receives the reported length.
                byte[] name = new byte[1024];
                UIntPtr nameLen = (UIntPtr)name.Length, atrLen = (UIntPtr)atrBuffer.Length, s, p;
                r = Result(Pcsclite.SCardStatus(card, name, ref nameLen, out s, out p, atrBuffer, ref atrLen));
                // state stays 0 if none of bits 1 to 6 is set, including when only bit 0 is set.
                state = 0;
                // pcsclite: SCARD_UNKNOWN 0x01 ... SCARD_SPECIFIC 0x40, darüber ein Ereigniszähler.
                for (uint bit = 6; bit > 0; bit--)
                {
                    // The highest set bit from 6 down to 1 gives the state. Example: s = 0x34 has
                    // bits 2, 4 and 5 set, so the result is 5.
                    if (((ulong)s & (1UL << (int)bit)) != 0)
                    {
                        state = bit;
                        break;
                    }
                }
                // If the state is then 4 or higher and a protocol is active, it is raised to 6.
                // Example: state 5 with protocol 2 becomes 6.
                protocol = (uint)p;
                // pcsclite meldet auch nach ausgehandeltem Protokoll nur NEGOTIABLE; Windows
                // meldet dann SPECIFIC.
                if (state >= 4 && protocol != 0)
                    state = 6;
                // The length includes the terminating zero, so one byte less is decoded; a length
                // of 0 decodes nothing.
                readerNameLength = (uint)nameLen;
                // The name is decoded as UTF-8, and only on success; on failure readerName keeps
                // its contents.
                if (r == 0 && readerName != null)
                    readerName.Clear().Append(Encoding.UTF8.GetString(name, 0, Math.Max(0, (int)readerNameLength - 1)));
                // On input atrLength is the caller's capacity; the result is the smaller of that
                // and the reported length. Example: a capacity of 36 and a reported 19 give 19.
                atrLength = Math.Min((uint)atrLen, atrLength);
            }
            else
            {
                // The Windows name buffer is likewise fixed at 1024 characters, independent of the
                // caller's builder.
                StringBuilder name = new StringBuilder(1024);
                uint nameLen = (uint)name.Capacity, atrLen = (uint)atrBuffer.Length;
                r = Windows.SCardStatusW(card, name, ref nameLen, out state, out protocol, atrBuffer, ref atrLen);
                readerNameLength = nameLen;
                if (r == 0 && readerName != null)
                    readerName.Clear().Append(name.ToString());
                atrLength = Math.Min(atrLen, atrLength);
            }
            // On any error no ATR bytes are copied, so atr keeps its contents and atrLength
            // reports 0.
            if (r != 0)
                atrLength = 0;
            // atr must be at least as long as the atrLength passed in, because up to that many
            // bytes are copied.
            Array.Copy(atrBuffer, atr, (int)atrLength);
            return r;
        }

        /// <summary>
        /// Keeps the low 32 bits of the native LONG, so callers always get a Windows-style uint.
        /// Example: a 64-bit value of -1 becomes 0xFFFFFFFF.
        /// </summary>
        private static uint Result(IntPtr pcscLong)
        {
            return unchecked((uint)pcscLong.ToInt64());
        }

        /// <summary>
        /// Example in a 64-bit process: 0xFFFFFFFF becomes 0xFFFFFFFFFFFFFFFF, while any other
        /// value, such as 0xFFFFFFFE, is only zero-extended.
        /// </summary>
        private static UIntPtr Dword(uint value)
        {
            if (value == SCARD_AUTOALLOCATE)
                return UIntPtr.Size == 8 ? (UIntPtr)ulong.MaxValue : (UIntPtr)uint.MaxValue;
            return (UIntPtr)value;
        }

        /// <summary>
        /// An 8-byte field receives the value zero-extended, because converting uint to long never
        /// sign-extends.
        /// </summary>
        private static void WriteDword(IntPtr p, int offset, int size, uint value)
        {
            if (size == 8)
                Marshal.WriteInt64(p, offset, value);
            else
                Marshal.WriteInt32(p, offset, unchecked((int)value));
        }

        /// <summary>
        /// Keeps only the low 32 bits of an 8-byte field.
        /// </summary>
        private static uint ReadDword(IntPtr p, int offset, int size)
        {
            return size == 8 ? unchecked((uint)Marshal.ReadInt64(p, offset)) : unchecked((uint)Marshal.ReadInt32(p, offset));
        }

        /// <summary>
        /// Uses the wide-character entry points wherever strings are passed; DWORD and LONG are 32
        /// bits here at any process width.
        /// </summary>
        private static class Windows
        {
            private const string Lib = "winscard.dll";

            [DllImport(Lib)]
            public static extern uint SCardEstablishContext(uint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext);
            [DllImport(Lib)]
            public static extern uint SCardReleaseContext(IntPtr hContext);
            [DllImport(Lib)]
            public static extern uint SCardIsValidContext(IntPtr hContext);
            [DllImport(Lib)]
            public static extern uint SCardCancel(IntPtr hContext);
            [DllImport(Lib)]
            public static extern uint SCardFreeMemory(IntPtr hContext, IntPtr pvMem);
            [DllImport(Lib, CharSet = CharSet.Unicode)]
            public static extern uint SCardListReaderGroupsW(IntPtr hContext, ref IntPtr mszGroups, ref uint pcchGroups);
            [DllImport(Lib, CharSet = CharSet.Unicode)]
            public static extern uint SCardListReadersW(IntPtr hContext, string mszGroups, ref IntPtr mszReaders, ref uint pcchReaders);
            [DllImport(Lib, CharSet = CharSet.Unicode)]
            public static extern uint SCardGetStatusChangeW(IntPtr hContext, uint dwTimeout, IntPtr rgReaderStates, uint cReaders);
            [DllImport(Lib, CharSet = CharSet.Unicode)]
            public static extern uint SCardConnectW(IntPtr hContext, string szReader, uint dwShareMode, uint dwPreferredProtocols, out IntPtr phCard, out uint pdwActiveProtocol);
            [DllImport(Lib)]
            public static extern uint SCardReconnect(IntPtr hCard, uint dwShareMode, uint dwPreferredProtocols, uint dwInitialization, out uint pdwActiveProtocol);
            [DllImport(Lib)]
            public static extern uint SCardDisconnect(IntPtr hCard, uint dwDisposition);
            [DllImport(Lib)]
            public static extern uint SCardBeginTransaction(IntPtr hCard);
            [DllImport(Lib)]
            public static extern uint SCardEndTransaction(IntPtr hCard, uint dwDisposition);
            [DllImport(Lib)]
            public static extern uint SCardTransmit(IntPtr hCard, ref SCARD_IO_REQUEST pioSendPci, byte[] pbSendBuffer, uint cbSendLength, IntPtr pioRecvPci, byte[] pbRecvBuffer, ref uint pcbRecvLength);
            [DllImport(Lib, CharSet = CharSet.Unicode)]
            public static extern uint SCardStatusW(IntPtr hCard, StringBuilder szReaderName, ref uint pcchReaderLen, out uint pdwState, out uint pdwProtocol, byte[] pbAtr, ref uint pcbAtrLen);
        }

        /// <summary>
        /// pcsclite: DWORD und LONG sind unsigned long und long, als UIntPtr und IntPtr deklariert.
        /// </summary>
        private static class Pcsclite
        {
            /// <summary>
            /// The library is resolved at the first call, so a system without it fails only when
            /// one of these functions is first used.
            /// </summary>
            private const string Lib = "libpcsclite.so.1";

            /// <summary>
            /// Two native-width fields, matching the pcsclite header that SCardTransmit builds.
            /// </summary>
            public struct SCARD_IO_REQUEST
            {
                public UIntPtr dwProtocol;
                public UIntPtr cbPciLength;
            }

            [DllImport(Lib)]
            public static extern IntPtr SCardEstablishContext(UIntPtr dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext);
            [DllImport(Lib)]
            public static extern IntPtr SCardReleaseContext(IntPtr hContext);
            [DllImport(Lib)]
            public static extern IntPtr SCardIsValidContext(IntPtr hContext);
            [DllImport(Lib)]
            public static extern IntPtr SCardCancel(IntPtr hContext);
            [DllImport(Lib)]
            public static extern IntPtr SCardFreeMemory(IntPtr hContext, IntPtr pvMem);
            [DllImport(Lib, CharSet = CharSet.Ansi)]
            public static extern IntPtr SCardListReaderGroups(IntPtr hContext, ref IntPtr mszGroups, ref UIntPtr pcchGroups);
            [DllImport(Lib, CharSet = CharSet.Ansi)]
            public static extern IntPtr SCardListReaders(IntPtr hContext, string mszGroups, ref IntPtr mszReaders, ref UIntPtr pcchReaders);
            [DllImport(Lib)]
            public static extern IntPtr SCardGetStatusChange(IntPtr hContext, UIntPtr dwTimeout, IntPtr rgReaderStates, UIntPtr cReaders);
            [DllImport(Lib, CharSet = CharSet.Ansi)]
            public static extern IntPtr SCardConnect(IntPtr hContext, string szReader, UIntPtr dwShareMode, UIntPtr dwPreferredProtocols, out IntPtr phCard, out UIntPtr pdwActiveProtocol);
            [DllImport(Lib)]
            public static extern IntPtr SCardReconnect(IntPtr hCard, UIntPtr dwShareMode, UIntPtr dwPreferredProtocols, UIntPtr dwInitialization, out UIntPtr pdwActiveProtocol);
            [DllImport(Lib)]
            public static extern IntPtr SCardDisconnect(IntPtr hCard, UIntPtr dwDisposition);
            [DllImport(Lib)]
            public static extern IntPtr SCardBeginTransaction(IntPtr hCard);
            [DllImport(Lib)]
            public static extern IntPtr SCardEndTransaction(IntPtr hCard, UIntPtr dwDisposition);
            [DllImport(Lib)]
            public static extern IntPtr SCardTransmit(IntPtr hCard, ref SCARD_IO_REQUEST pioSendPci, byte[] pbSendBuffer, UIntPtr cbSendLength, IntPtr pioRecvPci, byte[] pbRecvBuffer, ref UIntPtr pcbRecvLength);
            /// <summary>
            /// The reader name is taken as raw bytes so the wrapper can decode it as UTF-8 itself.
            /// </summary>
            [DllImport(Lib)]
            public static extern IntPtr SCardStatus(IntPtr hCard, byte[] szReaderName, ref UIntPtr pcchReaderLen, out UIntPtr pdwState, out UIntPtr pdwProtocol, byte[] pbAtr, ref UIntPtr pcbAtrLen);
        }
    }
}
