using System;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using AlleLio.Base.Small;

namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Delegate für Smartcard - Ereignisse.
    /// </summary>
    public delegate void StateChangedDelegate(SCStateInfo state);

    /// <summary>
    /// Kernelobjekt des SmallSCC.   
    /// </summary>
    public class SmallSCardResourceManager: IDisposable
    {
        /// <summary>
        /// Diese privaten Member bilden den Status dieser Instanz ab.
        /// </summary>
        private bool i_Disposed;
        /// <summary>
        /// The context stays zero until EstablishContext runs; the constructor does not open one.
        /// Until then ListReaders returns 0, so the monitor loop only sleeps one timeout per pass.
        /// </summary>
        private IntPtr i_Context = IntPtr.Zero;
        private System.Threading.Thread i_MonitorThread;

        private SCardContextScope i_ContextScope = SCardContextScope.Global;

        public event StateChangedDelegate StateChangedEvent;

        /// <summary>
        /// Aktueller Smartcard - Kontext.
        /// </summary>
        public IntPtr Context
        {
            get { return i_Context; }
        }

        /// <summary>
        /// true, wenn die Instanz freigegeben wurde.
        /// </summary>
        public bool Disposed
        {
            get { return i_Disposed; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SmallSCardResourceManager()
        {
            // The thread is a foreground thread by default, so it keeps the process alive until
            // Dispose aborts it or i_Disposed ends its loop.
            i_MonitorThread = new System.Threading.Thread(new System.Threading.ThreadStart(MonitorReaders));
            i_MonitorThread.Start();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~SmallSCardResourceManager()
        {
            // The running monitor thread holds this instance through its start delegate, so the
            // finalizer can only run after that thread has ended.
            Dispose();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Den Monitoring Thread abbrechen.
            i_MonitorThread.Abort();
			
            // Releases all resources held by the object.
            if (!i_Disposed)
            {
                if (i_Context != IntPtr.Zero)
                {
                    // Cancelling first makes a blocked SCardGetStatusChange return
                    // SCARD_E_CANCELLED before the context it uses is released.
                    WinSCard.SCardCancel(i_Context);
                    WinSCard.SCardReleaseContext(i_Context);
                    i_Context = IntPtr.Zero;
                }
                // Setting this flag also ends both loops in MonitorReaders.
                i_Disposed = true;
            }
        }

        /// <summary>
        /// Diese Methode überwacht die an der Maschine angeschlossenen Smartcard-Leser.
        /// Sie wird als Thread gestartet.
        /// Wenn ein Kartenereignis auftritt, wird das Ereignis StateChangedEvent ausgelöst.
        /// </summary>
        public void MonitorReaders()
        {
            do
            {
                try
                {
                    // Discovery runs on every tenth pass. Each pass waits up to 1000 ms, so a
                    // newly attached reader shows up after roughly 10 s at most.
                    int discoverReadersInterval = 10;    // in cycles
                    int timeOut = 1000;                  // in milliseconds

                    int counter = 0;
                    // The parameter is caseInsensitive, so false makes reader-name keys match
                    // case-sensitively.
                    HybridDictionary readers = new HybridDictionary(false /* not case sensitive */);
                    ArrayList dispList = new ArrayList();
                    SCStateInfo[] states = null;

                    while (!i_Disposed)
                    {
                        try
                        {
                            // Geraete suchen und im Array eintragen.
                            if (counter == 0)
                            {
                                counter = discoverReadersInterval;
                                dispList.Clear();
                                ListReaders(dispList);

                                // Alle bekannten Reader mit Status registrieren.
                                foreach (string name in dispList)
                                {
                                    // Readers are only ever added here. A reader that disappears
                                    // stays in the table until a restart clears it.
                                    if (!readers.Contains(name))
                                    {
                                        // Unaware as the starting state makes the first wait
                                        // report the reader's real state at once, so cards already
                                        // inserted at startup raise an event.
                                        SCStateInfo scs = new SCStateInfo(name, SCStates.Unaware);
                                        readers.Add(name, scs);
                                        EventLogger.WriteInfo("Kartenlesegerät wurde gefunden: " + name);
                                    }
                                }

                                // Hashtabelle in Array übertragen, damit dieses an GetStatusChange übergeben
                                // werden kann.
                                states = new SCStateInfo[readers.Count];
                                // SCStateInfo is a value type, so this array holds copies. Changes
                                // made to it must be written back into readers, or the next
                                // rebuild restores the old values.
                                readers.Values.CopyTo(states, 0);
                            }
                            // Together with the reset above, this makes the counter hit zero every
                            // tenth pass.
                            --counter;

                            // Wenn SmartcardLeser vorhanden sind, dann auf deren Ereignisse warten.
                            if (readers.Count > 0)
                            {
                                if (GetStatusChange(timeOut, states))
                                {
                                    for (int index = 0; index < states.Length; ++index)
                                    {
                                        if ((states[index].EventState & SCStates.Changed) > 0)
                                        {
                                            // Changes seen while another application holds the
                                            // card exclusively are not reported, but they are
                                            // still recorded below.
                                            if ((states[index].EventState & SCStates.Exclusive) == 0)
                                            {
                                                // Handlers run on the monitor thread, not the UI
                                                // thread.
                                                if (StateChangedEvent != null) StateChangedEvent(states[index]);
                                            }
                                            states[index].UpdateState();
                                            // This is the write-back that survives the next
                                            // rebuild of states.
                                            readers[states[index].ReaderName] = states[index];
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Warten, bevor erneut nach Lesern gesucht wird.
                                System.Threading.Thread.Sleep(timeOut);
                            }
                        }
                        // Wenn der Smartcard-Dienst gerade neu gestartet wurde, meldet sich GetStatusChange nicht.
                        // Der Fehler liegt in der WinScard.dll.
                        catch(System.InvalidProgramException ex)
                        {
                            // Any unexpected PC/SC result surfaces here as
                            // InvalidProgramException. Clearing readers makes the loop sleep
                            // instead of waiting on stale names until the next discovery pass.
                            EventLogger.WriteWarning("Neustart der Überwachung.", ex);
                            readers.Clear();
                            // If this throws, the exception leaves the inner loop; the outer catch
                            // tries once more and then starts the loop again.
                            ReestablishContext();
                        }
                        catch(Exception ex)
                        {
                            // A ThreadAbortException is raised again at the end of any catch
                            // block, so returning is the only clean exit.
                            if (ex is System.Threading.ThreadAbortException)
                            {
                                EventLogger.WriteInfo("Die Smartcardsüberwachung wurde abgebrochen.");
                                i_Disposed = true;
                                return;
                            }
                            EventLogger.WriteError("Fehler bei der Überwachung der Smartcards. (Cycle)", ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ex is System.Threading.ThreadAbortException)
                    {
                        EventLogger.WriteInfo("Die Überwachung der Smartcards wurde abgebrochen.");
                        i_Disposed = true;
                        return;
                    }
                    try
                    {
                        EventLogger.WriteWarning("Fehler bei der Smartcardüberwachung. Neustart der Überwachung.", ex);
                        // Every other failure reopens the context, and the do-while restarts
                        // monitoring with fresh local tables.
                        ReestablishContext();
                    }
                    catch
                    {
                        EventLogger.WriteError("Fehler bei der Überwachung der Smartcards.", ex);
                    }
                }
            }
            while (!i_Disposed); // Überwachungsthread
            EventLogger.WriteInfo("Das Smartcard-Monitoring wurde beendet.");
        }

        private void WaitAtLeast(int milliSeconds, DateTime started)
        {
            DateTime now = DateTime.Now;
            int elapsed = (int)(now.Ticks - started.Ticks)/10000;
            if (milliSeconds > elapsed)
            {
                System.Threading.Thread.Sleep(milliSeconds - elapsed);
            }
        }

        /// <summary>
        /// ReestablishContext
        /// </summary>
        public void ReestablishContext()
        {
            // Release must come first, because EstablishContext throws while a context is still
            // held. The scope reused is the last one requested.
            ReleaseContext();
            EstablishContext(i_ContextScope);
        }

        /// <summary>
        /// EstablishContext. Läuft der Smartcardservice nicht, wird er gestartet und ein neuer Versuch unternommen.
        /// </summary>
        /// <param name="scope"></param>
        public void EstablishContext(SCardContextScope scope)
        {
            if (i_Disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // One context per instance; call ReleaseContext before establishing a new one.
            if (i_Context != IntPtr.Zero)
            {
                throw new System.InvalidOperationException();
            }

            // The scope is stored before the call, so ReestablishContext reuses it even if this
            // attempt fails.
            i_ContextScope = scope;
            uint r = WinSCard.SCardEstablishContext((uint)scope, IntPtr.Zero, IntPtr.Zero, out i_Context);
            
            // Smartcardservice ist nicht aktiv
            if (r == 0x8010001D)
            {
                // Only one retry is made. StartSmartCardService logs its own failures instead of
                // throwing, so the second result decides.
                InstallationTester.StartSmartCardService();
                r = WinSCard.SCardEstablishContext((uint)scope, IntPtr.Zero, IntPtr.Zero, out i_Context);
            }
            
            if (r != 0)
            {
                throw new Exception(string.Format("SCardEstablishContext failed: 0x{0:X8}", r));
            }

            EventLogger.WriteInfo("Smartcard - Überwachung gestartet.");
        }

        /// <summary>
        /// ReleaseContext
        /// </summary>
        public void ReleaseContext()
        {
            if (i_Disposed)
            {
                return;
            }

            if (i_Context == IntPtr.Zero)
            {
                return;
            }

            // Unlike Dispose, this does not cancel a pending wait first.
            WinSCard.SCardReleaseContext(i_Context);
            i_Context = IntPtr.Zero;

            EventLogger.WriteInfo("Smartcard - Überwachung angehalten.");
        }

        /// <summary>
        /// Prüft, ob Kontext (lt. winscard.dll) gültig ist.
        /// </summary>
        /// <returns></returns>
        public bool IsValidContext()
        {
            if (i_Disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (i_Context == IntPtr.Zero)
            {
                throw new System.InvalidOperationException();
            }

            // Any nonzero result counts as invalid.
            uint r = WinSCard.SCardIsValidContext(i_Context);
            
            if (r == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Abbrechen der Statusüberwachung
        /// </summary>
        public void Cancel()
        {
            if (i_Context == IntPtr.Zero)
            {
                throw new System.InvalidOperationException();
            }
            // A GetStatusChange blocked on this context then returns false.
            WinSCard.SCardCancel(i_Context);
        }

        /// <summary>
        /// GetStatusChange - blockierend
        /// </summary>
        /// <param name="timeout">Warten in Millisekunden.</param>
        /// <param name="states">Reader - Status - Infostruktur.</param>
        /// <returns>true, wenn eine Änderung eingetreten ist.</returns>
        public bool GetStatusChange(int timeout, SCStateInfo[] states)
        {
            if (states == null) throw new ArgumentNullException(nameof(states));
            if (i_Context == IntPtr.Zero)
            {
                // Sleeping the full timeout keeps a caller's loop from spinning while no context
                // exists.
                System.Threading.Thread.Sleep(timeout);
                return false;
            }

            int readers = states.Length;

            WinSCard.SCARD_READERSTATE[] rest = new WinSCard.SCARD_READERSTATE[readers];
            for (int index = 0; index < readers; ++index)
            {
                rest[index].szReader = states[index].ReaderName;
                rest[index].pvUserData = IntPtr.Zero;
                // The service compares this value with the reader's actual state and returns as
                // soon as they differ.
                rest[index].dwCurrentState = (uint)states[index].CurrentState;
                rest[index].dwEventState = 0;
                rest[index].cbAtr = 0;
                rest[index].rgbAtr = null;
            }

            // Blockiert bis ein Ereignis auftritt.
            uint r = WinSCard.SCardGetStatusChange(i_Context, (uint)timeout, rest, (uint)readers);

            if (r == 0) // S_OK
            {
                for (int index = 0; index < readers; ++index)
                {
                    states[index].EventState = (SCStates)rest[index].dwEventState;
                    if (rest[index].cbAtr > 0 && rest[index].rgbAtr != null)
                    {
                        states[index].Atr = new byte[(int)rest[index].cbAtr];
                        Buffer.BlockCopy(rest[index].rgbAtr, 0, states[index].Atr, 0, (int)rest[index].cbAtr);
                    }
                    else
                    {
                        // An empty array, never null, marks a reader without an ATR.
                        states[index].Atr = new byte[0];
                    }
                }

                return true;
            }
            // Timeout and cancel both mean "no change" and are not errors.
            if (r == 0x8010000A || // SCARD_E_TIMEOUT
                r == 0x80100002) // SCARD_E_CANCELLED
            {
                return false;
            }

            // The monitor loop treats this exception as a restart of the smart card service.
            throw new System.InvalidProgramException();
        }

        /// <summary>
        /// GetStatusChange für einen Einzelreader blockierend
        /// </summary>
        /// <param name="timeout">Wartezeit in Milisekunden</param>
        /// <param name="stateInfo">Informationen</param>
        /// <returns>true falls eine Statusänderung
        /// aufgetreten war, false falls die Zeit
        /// abgelaufen bzw. ein Abbruch erfolgt ist.</returns>
        public bool GetStatusChange(int timeout, ref SCStateInfo stateInfo)
        {
            // Statusstruktur aufbauen
            SCStateInfo[] rs = new SCStateInfo[1];
            rs[0] = stateInfo;
            bool r =  GetStatusChange(timeout, rs);
            // The array element is a copy of the struct, so the updated value must be copied back
            // into the ref parameter.
            stateInfo = rs[0];
            return r;
        }

        /// <summary>
        /// GetStatusChange für einen Einzelreader blockierend
        /// </summary>
        /// <param name="timeout">Wartezeit in Milisekunden</param>
        /// <param name="readerName">Leser Name</param>
        /// <param name="currentState">Letzter bekannter Status</param>
        /// <param name="eventState">Aktueller Status</param>
        /// <returns>true falls eine Statusänderung
        /// aufgetreten war, false falls die Zeit
        /// abgelaufen bzw. ein Abbruch erfolgt ist.</returns>
        public bool GetStatusChange(int timeout, String readerName, SCStates currentState, out SCStates eventState)
        {
            // Statusstruktur aufbauen
            SCStateInfo states;
            states.ReaderName	= readerName;
            states.CurrentState = currentState;
            states.EventState	= SCStates.Unaware;
            states.Atr			= null;
            bool r =  GetStatusChange(timeout, ref states);
            eventState = states.EventState;
            return r;
        }

        /// <summary>
        /// Listet die Reader-Gruppen auf.
        /// </summary>
        /// <param name="readerGroupsList">Auflistung der Reader - Gruppen.</param>
        /// <returns>Anzahl Gruppen.</returns>
        public int ListReaderGroups(IList readerGroupsList)
        {
            if (i_Disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (i_Context == IntPtr.Zero)
            {
                throw new System.InvalidOperationException();
            }

            int groups = 0;
            IntPtr grpDisp = IntPtr.Zero;
            // This value asks winscard to allocate the buffer itself. len then comes back as the
            // character count including the terminating nulls, and the buffer must go through
            // SCardFreeMemory.
            uint len = 0xFFFFFFFF;
            uint r = WinSCard.SCardListReaderGroups(i_Context, ref grpDisp, ref len);

            if (r == 0)
            {
                string s = Marshal.PtrToStringAuto(grpDisp, (int)len);
                groups = MultiString.Split(s, readerGroupsList);

                // The string has already been copied, so freeing the buffer here is safe for the
                // returned data.
                r = WinSCard.SCardFreeMemory(i_Context, grpDisp);
                return groups;
            }
            if (r == 0x8010002E) // SCARD_E_NO_READERS_AVAILABLE
            {
                return 0;
            }

            // Any other error yields 0, just like having no groups.
            return groups;
        }

        /// <summary>
        /// Listet alle lesbaren Reader auf.
        /// </summary>
        /// <param name="readersList">Leserliste.</param>
        /// <returns>Anzahl Reader.</returns>
        public int ListReaders(IList readersList)
        {
            return ListReaders((string[])null, readersList);
        }

        /// <summary>
        /// Listet die Reader einer vorgegebenen Gruppe auf.
        /// </summary>
        /// <param name="group">Gruppenbezeichnung</param>
        /// <param name="readersList">Auflistung</param>
        /// <returns>Anzahl Reader.</returns>
        public int ListReaders(string group, IList readersList)
        {
            // An empty name is rejected the same way as null.
            if (group == null || group.Length == 0)
            {
                throw new System.ArgumentNullException();
            }

            String[] groupNames = new String[1];
            groupNames[0] = group;
            return ListReaders(groupNames, readersList);
        }

        /// <summary>
        /// Listet die Reader einer vorgegebenen Gruppe auf.
        /// </summary>
        /// <param name="groups"></param>
        /// <param name="readersList"></param>
        /// <returns>Anzahl Reader.</returns>
        public int ListReaders(string[] groups, IList readersList)
        {
            if (i_Disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (i_Context == IntPtr.Zero)
            {
                // Unlike ListReaderGroups, a missing context yields 0 instead of throwing; the
                // monitor loop depends on this before a context exists.
                return 0;
            }

            int readers = 0;
            string groupNames = MultiString.ToMultiString(groups);
            IntPtr rdrDisp = IntPtr.Zero;
            uint len = 0xFFFFFFFF;
            uint r = WinSCard.SCardListReaders(i_Context, groupNames, ref rdrDisp, ref len);

            if (r == 0)
            {
                string s = Marshal.PtrToStringAuto(rdrDisp, (int)len);
                readers = MultiString.Split(s, readersList);

                r = WinSCard.SCardFreeMemory(i_Context, rdrDisp);
                return readers;
            }
            if (r == 0x8010002E) // SCARD_E_NO_READERS_AVAILABLE
            {
                return 0;
            }

            // The monitor loop treats this exception as a restart of the smart card service.
            throw new System.InvalidProgramException();
        }
    }
}
