/*
 * Finds the CT-API smart-card reader whose card holds a given certificate, and then sends terminal
 * and card commands to it through a native driver DLL. A static probe loads each known driver DLL
 * once and keeps the ones that load. The constructor then tries every kept driver on ports 0 to 7:
 * it opens the port, resets the terminal and reads the card's certificate, and stops at the first
 * port that matches and passes the pinpad check, leaving that port open. Every command goes
 * through Data, which uses i_Ctapi and i_ReaderNumber, so both must be set before any command is
 * sent. The sealed classes at the end wrap one DLL each behind ICtapiDriver.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using AlleLio.Base;
using AlleLio.Cryptography;
using AlleLio.Cryptography.SmartCard.PcSc;

namespace AlleLio.Cryptography.SmartCard.Ctapi
{
	/// <summary>
	/// Direct invocation of a CTAPI IFD (PC reader).
	/// </summary>
	public class CtapiReader
	{
		// Singleton
		private static ArrayList s_Drivers = ArrayList.Synchronized(new ArrayList());
		/// <summary>
		/// Guards the one-time probe. It is set only after all four probes have run, under the lock
		/// on s_Drivers.SyncRoot.
		/// </summary>
		private static bool s_Initialized = false;

		/// <summary>
		/// Used as both terminal number and port number when the port is opened; every later CtData
		/// and CtClose targets it.
		/// </summary>
		private ushort i_ReaderNumber;
		/// <summary>
		/// Driver whose port matched in the constructor. On a constructed reader it is the driver
		/// that returned from the search.
		/// </summary>
		private ICtapiDriver i_Ctapi;

		static CtapiReader()
		{
			// Fills the driver list before any reader is built, so the constructor sees the probed
			// drivers.
			InitializeDrivers();
		}

		public static void InitializeDrivers()
		{
			lock(s_Drivers.SyncRoot)
			{
				// s_Initialized is never reset, so later calls do nothing and a DLL that becomes
				// available after the first probe is not added.
				if(s_Initialized==false)
				{
					s_Drivers.Clear();

					// Load drivers
					try
					{
						// This call pair makes the DLL load. Only an exception, such as a missing
						// DLL, keeps the driver out; a nonzero return code still adds it.
						SCMx32Ctapi.CT_init(0, 0);
						SCMx32Ctapi.CT_close(0);
						s_Drivers.Add(new SCMx32Ctapi());
					}
					catch(Exception e)
					{
						EventLogger.WriteWarning("SCM Microsystems SPRx3x driver not available.", e);
					}

					try
					{
						KobilCtapi.CT_init(0, 0);
						KobilCtapi.CT_close(0);
						s_Drivers.Add(new KobilCtapi());
					}
					catch(Exception e)
					{
						EventLogger.WriteWarning("Kobil Kann Advanced driver not available.", e);
					}

					try
					{
						ReinerSctCtapi.CT_init(0, 0);
						ReinerSctCtapi.CT_close(0);
						s_Drivers.Add(new ReinerSctCtapi());
					}
					catch(Exception e)
					{
						EventLogger.WriteWarning("ReinerSCT cyberJack driver not available.", e);
					}

					try
					{
						CherryCtapi.CT_init(0, 0);
						CherryCtapi.CT_close(0);
						s_Drivers.Add(new CherryCtapi());
					}
					catch(Exception e)
					{
						EventLogger.WriteWarning("Cherry CT-API driver not available.", e);
					}

					s_Initialized=true;
				}
			}
		}

		/// <summary>
		/// Turns every constructor failure, including a null certificate or no matching reader,
		/// into a null result.
		/// </summary>
		public static CtapiReader GetReader(Certificate certificate)
		{
			try
			{
				return new CtapiReader(certificate);
			}
			catch
			{
				return null;
			}
		}
		
		/// <summary>
		/// Constructor (Certificate must be read from the card).
		/// </summary>
		public CtapiReader(Certificate certificate)
		{
			if(certificate==null)
			{
				throw new ArgumentNullException("certificate");
			}

			// The lock is held for the whole scan, so concurrent constructions run one after
			// another and do not open ports at the same time.
			lock(s_Drivers.SyncRoot)
			{
				foreach(ICtapiDriver driver in s_Drivers)
				{
					i_Ctapi=driver;

					// Drivers are tried in list order and ports 0 to 7 within each driver, and the
					// first match wins.
					for(ushort i=0;i<8;i++)
					{
						sbyte sRet=driver.CtInit(i, i);
						if(sRet==0)
						{
							try
							{
								// This must be set before ResetCT and ReadCertificate, which send
								// through i_ReaderNumber.
								i_ReaderNumber=i;
								ResetCT();
								
								i_Initialized=true;

								// Check, if this is the right reader
								Certificate readCert=ReadCertificate();
								if(readCert!=null)
								{
									// Both checks must pass. On success the port stays open, and
									// i_Ctapi and i_ReaderNumber keep this driver and port for all
									// later commands.
									if(TestPinpad()==true && readCert.Equals(certificate)==true)
									{
										// Found
										return;
									}
									else
									{
										// Only a card that was read but did not match gets this
										// reset. A null certificate, meaning no card or no ATR,
										// goes straight to CtClose.
										ResetCT();
									}
								}
								driver.CtClose(i);
							}
							catch
							{
								// Exceptions from ResetCT, ReadCertificate (for example an unknown
								// card OS) or TestPinpad are swallowed, and the scan moves on to
								// the next port.
								driver.CtClose(i);
							}
						}
						else
						{
							i_Initialized=false;
							sRet.ToString();
						}
					}
				}
				// Reached when no driver and port matched, including when the driver list is
				// empty.
				throw new Exception("Das Zertifikat " + certificate.ToString() + " ist in keinem CTAPI - fähigen Kartenleser zu finden.");
			}
		}

		/// <summary>
		/// CTAPI driver instance
		/// </summary>
		public ICtapiDriver Driver 
		{
			get 
			{
				return i_Ctapi;
			}
		}

		/// <summary>
		/// Check, if a card is present in the reader.
		/// </summary>
		public bool CardInserted
		{
			get
			{
				if(i_Ctapi==null)
				{
					return false;
				}
				byte[] iccStatus=GetIccStatus();
				if(iccStatus==null)
				{
					return false;
				}
				// Example: a status of 80 01 05 90 00 gives true because bit 0 of byte 2 is set,
				// while 80 01 04 90 00 gives false. The fifth byte is not checked.
				return (iccStatus.Length==5 && iccStatus[0]==0x80 && iccStatus[1]==0x01 && iccStatus[3]==0x90 && (iccStatus[2] & 0x01)>0);
			}
		}

		/// <summary>
		/// Get the ATR of the card in the reader.
		/// </summary>
		/// <returns>Card ATR</returns>
		public byte[] GetAtr()
		{
			if(i_Ctapi==null)
			{
				return null;
			}
			byte[] result=Data(true, XiBinary.FromHexString("201201010180"));
			if(result!=null && result.Length>=2)
			{
				// Only the first status byte is compared, so any status byte pair starting with
				// 0x90 passes. The slice stops before those two trailing status bytes.
				if(result[result.Length-2]==0x90)
				{
					return XiBinary.SubSet(result, 0, result.Length-3);
				}
			}
			return null;
		}

		/// <summary>
		/// Read the certificate from the card.
		/// </summary>
		/// <returns>X509 certificate</returns>
		public Certificate ReadCertificate()
		{
			try
			{
				byte[] atr=null;
				
				// A missing card or missing ATR returns null instead of throwing. The constructor
				// treats null as "not this reader".
				if(CardInserted==true)
				{
					atr=GetAtr();
				}

				if(atr==null)
				{
					return null;
				}

				// The card OS is chosen from the ATR. Each provider receives this reader and reads
				// the certificate through it, so the driver and port must already be set.
				string operatingSystem=SmartcardManager.GetOperatingSystem(atr);

				if(operatingSystem=="NetKey3")
				{
					XiCtapiNetKey3Provider provider=new XiCtapiNetKey3Provider(this);
                    return provider.Certificate;
				}
				else if(operatingSystem=="Seccos")
				{
					XiCtapiSeccosProvider provider=new XiCtapiSeccosProvider(this);
                    return provider.Certificate;
				}

				throw new Exception("Kein bekanntes Kartenbetriebssystem. (NETKEY3, SECCOS)");
			}
			catch(Exception exc)
			{
				// Every failure, including the unknown-OS exception, is rethrown as one exception
				// with the cause kept as the inner exception.
				throw new Exception("Fehler beim Einlesen des Zertifikates", exc);
			}
		}

		private bool i_Initialized=false;

		/// <summary>
		/// Has been the plugin initialized?
		/// </summary>
		public bool Initialized
		{
			get
			{
				return i_Initialized;
			}
		}

		/// <summary>
		/// Has the reader been connected?
		/// </summary>
		public bool Connected
		{
			get
			{
				return i_Ctapi!=null;
			}
		}

		/// <summary>
		/// Call the plugin's init function.
		/// </summary>
		/// <param name="port">Port (beginning at 0)</param>
		public bool Init(sbyte port)
		{
			// The sbyte port is cast to ushort and passed as both terminal and port number, as in
			// the constructor. A previously opened port is not closed first.
			if(i_Ctapi.CtInit((ushort)port, (ushort)port)==0)
			{
				i_ReaderNumber=(ushort)port;
				// The info response is discarded. If CT_data fails here, the exception propagates
				// before i_Initialized is set.
				CtInfo();
				i_Initialized=true;

				return true;
			}
			i_Initialized=false;

			return false;
		}

		/// <summary>
		/// Call the plugin's init function.
		/// </summary>
		public bool ReInit()
		{
			// Reopens the stored port. It returns true only when a card is present and an ATR can
			// be read; the result of ResetCT is ignored.
			if(Init((sbyte)i_ReaderNumber)==false)
			{
				return false;
			}

			ResetCT();

			byte[] atr=null;
			if(CardInserted==true)
			{
				atr=GetAtr();
			}
			else 
			{
				return false;
			}
			return (atr!=null);
		}

		/// <summary>
		/// Call the plugin's close function.
		/// </summary>
		public void Close()
		{
			i_Initialized=false;
			// The driver's return code is ignored, and i_Ctapi is kept, so Connected stays true
			// after closing.
			i_Ctapi.CtClose(i_ReaderNumber);
		}

		/// <summary>
		/// Check, if the pinpad is present.
		/// </summary>
		/// <returns>true, if the pinpad is present.</returns>
		public bool TestPinpad()
		{
			// Only an exact 69 00 response means no pinpad, and any other response counts as
			// present. A failed CT_data throws instead of returning false.
			if(XiBinary.IsEqual(Data(true, XiBinary.FromHexString("20160000")), new byte[] { 0x69, 0x00}) ==true)
			{
				// Wrong result
				return false;
			}
			return true;
		}

		public byte[] CtInfo() 
		{
			byte[] pData=XiBinary.FromHexString("2013004600");
			return Data(true , pData);
		}

		public bool ResetCT()
		{
			byte[] pData=XiBinary.FromHexString("2011000000");
			// Only an exact two-byte 90 00 counts as success; a response carrying data before the
			// status bytes returns false.
			if(XiBinary.IsEqual(Data(true, pData), new byte[] { 0x90, 0x00}) ==true)
			{
				return true;
			}
			return false;
		}

		public  byte[] GetIccStatus()
		{
			byte[] pData=XiBinary.FromHexString("2013008000");
			return Data(true, pData);
		}

		public  byte[] ResetICCwithATR()
		{
			byte[] pData=XiBinary.FromHexString("2011010100");
			return Data(true, pData);
		}

		public  byte[] RequestICC()
		{
			// Unlike GetAtr, this returns the raw response, with the status bytes still on it.
			byte[] command=new byte[]{0x20, 0x12, 0x01, 0x01, 0x03, 0x80, 0x01, 0x00};
			return Data(true, command);
		}

		public bool ResetICC()
		{
			if(XiBinary.IsEqual(Data(true, new byte[] { 0x20, 0x11, 0x01, 0x01, 0x00}), new byte[] { 0x90, 0x00}) ==true) 
			{
				return true;
			}
			return false;
		}

		public bool WaitForCard()
		{
			// Returns true only for an exact 90 00; data in front of the status bytes gives false.
			if(XiBinary.IsEqual(Data(true , XiBinary.FromHexString("2012010000")), new byte[] { 0x90, 0x00}) ==true)	   
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Send a command to the reader.
		/// </summary>
		/// <param name="command">Command</param>
		/// <returns>Response</returns>
		public byte[] Send(byte[] command)
		{
			// Sends with the destination set to the card, not the terminal, and returns the
			// response with its status bytes.
			return Data(false, command);
		}

		public byte[] Data(bool toTerminal, byte[] command)
		{
			try
			{
				// The 1000-byte buffer size is also passed in as length. The driver writes the
				// actual response length back into it.
				byte[] sReaderData=new byte[1000];
				byte sad=2;
				byte dad=1; 
				ushort length=1000;
			
				// Destination is 1 for the terminal and 0 for the card, and the source is fixed at
				// 2. Values the driver writes back into dad and sad are ignored.
				dad=(byte)(toTerminal==true ? 1 : 0);

				sbyte ret=i_Ctapi.CtData(i_ReaderNumber, ref dad, ref sad, (ushort)command.Length, command, ref length, sReaderData);
				if(ret!=0)
				{
					// A nonzero driver code becomes an exception that names the code and the
					// driver class.
					throw new Exception("CT_data ist fehlgeschlagen. Fehlercode: " + ret.ToString() + " Treiber: " + i_Ctapi.GetType().ToString());
				}
				// Cuts the buffer down to the length the driver reported.
				return XiBinary.SubSet(sReaderData, 0, length-1);
			}
			catch(Exception exc)
			{
				// Do not catch Exceptions, just report them
				throw exc;
			}
		}
	}

	#region Drivers
	/// <summary>
	/// Thin P/Invoke wrapper for one DLL. InitializeDrivers calls its static externs directly to
	/// probe the DLL, and the instance methods serve ICtapiDriver.
	/// </summary>
	internal sealed class SCMx32Ctapi : ICtapiDriver
	{
		// SCM Microsystems CTAPI driver
		[DllImport("CTPCSC32.DLL")]
		internal static extern sbyte CT_init(ushort ctn, ushort pn);
		[DllImport("CTPCSC32.DLL")]
		internal static extern sbyte CT_data(ushort ctn, ref byte dad, ref byte sad, ushort lenc, byte[] command, ref ushort lenr, byte[] response);
		[DllImport("CTPCSC32.DLL")]
		internal static extern sbyte CT_close(ushort ctn);

		public SCMx32Ctapi()
		{}

		public sbyte CtInit(ushort ctn, ushort pn)
		{
			return CT_init(ctn, pn);
		}

		public sbyte CtData(ushort ctn, ref byte dad, ref byte sad, ushort lenc, byte[] command, ref ushort lenr, byte[] response)
		{
			return CT_data(ctn, ref dad, ref sad, lenc, command, ref lenr, response);
		}

		public sbyte CtClose(ushort ctn)
		{
			return CT_close(ctn);
		}
	}

	/// <summary>
	/// Same wrapper as above, bound to a different DLL.
	/// </summary>
	internal sealed class KobilCtapi : ICtapiDriver
	{
		// Kobil CTAPI driver
		[DllImport("CT32.DLL")]
		internal static extern sbyte CT_init(ushort ctn, ushort pn);
		[DllImport("CT32.DLL")]
		internal static extern sbyte CT_data(ushort ctn, ref byte dad, ref byte sad, ushort lenc, byte[] command, ref ushort lenr, byte[] response);
		[DllImport("CT32.DLL")]
		internal static extern sbyte CT_close(ushort ctn);

		public KobilCtapi()
		{}

		public sbyte CtInit(ushort ctn, ushort pn)
		{
			return CT_init(ctn, pn);
		}

		public sbyte CtData(ushort ctn, ref byte dad, ref byte sad, ushort lenc, byte[] command, ref ushort lenr, byte[] response)
		{
			return CT_data(ctn, ref dad, ref sad, lenc, command, ref lenr, response);
		}

		public sbyte CtClose(ushort ctn)
		{
			return CT_close(ctn);
		}
	}

	/// <summary>
	/// Same wrapper as above, bound to a different DLL.
	/// </summary>
	internal sealed class ReinerSctCtapi : ICtapiDriver
	{
		// ReinerSCT CTAPI driver
		[DllImport("CTRSCT32.DLL")]
		internal static extern sbyte CT_init(ushort ctn, ushort pn);
		[DllImport("CTRSCT32.DLL")]
		internal static extern sbyte CT_data(ushort ctn, ref byte dad, ref byte sad, ushort lenc, byte[] command, ref ushort lenr, byte[] response);
		[DllImport("CTRSCT32.DLL")]
		internal static extern sbyte CT_close(ushort ctn);

		public ReinerSctCtapi()
		{}

		public sbyte CtInit(ushort ctn, ushort pn)
		{
			return CT_init(ctn, pn);
		}

		public sbyte CtData(ushort ctn, ref byte dad, ref byte sad, ushort lenc, byte[] command, ref ushort lenr, byte[] response)
		{
			return CT_data(ctn, ref dad, ref sad, lenc, command, ref lenr, response);
		}

		public sbyte CtClose(ushort ctn)
		{
			return CT_close(ctn);
		}
	}

	/// <summary>
	/// Same wrapper as above, bound to a different DLL.
	/// </summary>
	internal sealed class CherryCtapi : ICtapiDriver
	{
		// Cherry CTAPI driver
		[DllImport("CHYCTAPISP.DLL")]
		internal static extern sbyte CT_init(ushort ctn, ushort pn);
		[DllImport("CHYCTAPISP.DLL")]
		internal static extern sbyte CT_data(ushort ctn, ref byte dad, ref byte sad, ushort lenc, byte[] command, ref ushort lenr, byte[] response);
		[DllImport("CHYCTAPISP.DLL")]
		internal static extern sbyte CT_close(ushort ctn);

		public CherryCtapi()
		{}

		public sbyte CtInit(ushort ctn, ushort pn)
		{
			return CT_init(ctn, pn);
		}

		public sbyte CtData(ushort ctn, ref byte dad, ref byte sad, ushort lenc, byte[] command, ref ushort lenr, byte[] response)
		{
			return CT_data(ctn, ref dad, ref sad, lenc, command, ref lenr, response);
		}

		public sbyte CtClose(ushort ctn)
		{
			return CT_close(ctn);
		}
	}

	#endregion


}
