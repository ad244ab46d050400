using System;
using System.Diagnostics;

namespace AlleLio.Cryptography.Remote
{
	/// <summary>
	/// Eine Anfrage an den Smartcarddienst: die Daten (DER), die Prozess-Id des Aufrufers, über
	/// die der Dienst die Session zu ihm aufbaut, und die Antwort, die der Dienst einträgt.
	/// Beim Anlegen wird die Schlüsseldatei (.xikey) des Aufrufers geschrieben, die der Dienst
	/// für die Session liest.
	/// </summary>
	public class BinaryInversionRequest : MarshalByRefObject
	{
		private byte[] i_Request;
		private byte[] i_Response;
		private int i_ProcessId;

		public BinaryInversionRequest(byte[] request)
		{
			i_Request = request;
			i_ProcessId = Process.GetCurrentProcess().Id;
			string keyFile = SessionManager.ApplicationKeyFile;
		}

		public int ProcessId
		{
			get { return i_ProcessId; }
		}

		public byte[] Request
		{
			get { return i_Request; }
		}

		public byte[] Response
		{
			get { return i_Response; }
			set { i_Response = value; }
		}
	}
}
