/*
 * XML variant of NetworkDataPackage. The user data is written as XML text by an XmlSerializer for
 * its runtime type and stored in a wrapper together with the account id or an ExceptionXML. The
 * wrapper itself is XML-serialized into the octet string set as ToBeSigned. Reading reverses these
 * steps and needs the caller to pass the user data type, because the bytes name no type. The
 * Simple type is rejected on reading.
 */
using System;
using AlleLio.Cryptography;
using AlleLio.Cryptography.X509;
using AlleLio.Xml;
using AlleLio.Processing;
using System.Xml.Serialization;
using System.IO;

namespace AlleLio.Tix
{
	/// <summary>
	/// Summary description for NetworkDataPackage.
	/// </summary>
	/// 
	[System.Serializable()]
	public class DataWithAccountIDAsnXml
	{
		public string AccountID;
		public string UserData;
	}

	/// <summary>
	/// XmlInclude makes ErpClient.AccountBookings known to the XmlSerializer built for this
	/// wrapper.
	/// </summary>
	[System.Serializable()]
	[XmlInclude(typeof(ErpClient.AccountBookings))]
	public class DataWithExceptionAsnXml
	{
		public ExceptionXML PackedException;
		public string UserData;
	}

	public class NetworkDataPackageAsnXml
	{
		protected NetworkDataType	i_NetworkDataType;
		protected object			i_Userdata;
		protected string			i_AccountID; 
		protected Signed			i_Signed;
		protected ExceptionXML		i_PackedException;
	
		public object Userdata
		{
			get{return this.i_Userdata;}
		}
		
		public string AccountID
		{
			get{return this.i_AccountID; }
		}

		public Signed SignedData
		{
			get{return this.i_Signed;}
		}	
	
		// constructor from network
		public NetworkDataPackageAsnXml(NetworkDataType l_NetworkDataType, byte[] networkdata, Type userDataType)
		{
			this.i_NetworkDataType = l_NetworkDataType;
						
			// Get the signed data out
			this.i_Signed = new Signed();

			this.i_Signed.Binary = networkdata;

			if(!(this.i_Signed.ToBeSigned is AsnOctetString))
				throw new Exceptions.DataFormatException();
			MemoryStream ms = new MemoryStream(((AsnOctetString)this.i_Signed.ToBeSigned).Value);
			XmlSerializer serializer = null;
			// The wrapper type follows from NetworkDataType alone, and only AccountID and
			// TransportException have one.
			switch(l_NetworkDataType)
			{
				case  NetworkDataType.AccountID:
				{
					serializer = new XmlSerializer(typeof(DataWithAccountIDAsnXml));
					break;
				}
				case NetworkDataType.TransportException:
				{
					serializer = new XmlSerializer(typeof(DataWithExceptionAsnXml));
					break;
				}
				case NetworkDataType.Simple:
				{
					throw new ApplicationException("NetworkDataType Simple not spuuorted any more");
				}
			}
			object o = serializer.Deserialize(ms);
			
			// Extract the data from the object created
			if(i_NetworkDataType == NetworkDataType.AccountID)
			{
				// now unpack the actual Userdata
				try
				{
					// With a null userDataType the nested XML is not read and Userdata stays null,
					// but AccountID is still taken. For example, a writer packing an object of
					// type X stores XML with root element X, and reading with typeof(X) rebuilds
					// that object.
					if(userDataType != null)
					{
						StringReader sr = new StringReader(((DataWithAccountIDAsnXml)o).UserData);
						XmlSerializer uSerialzer = new XmlSerializer(userDataType);
						this.i_Userdata = uSerialzer.Deserialize(sr);
					}
					this.i_AccountID = ((DataWithAccountIDAsnXml)o).AccountID;
				}
				catch
				{
					// Any failure of the cast or of the nested deserialization ends here, without
					// the inner exception.
					throw new Exception("NetworkDataPackage error.");
				}
			}
			else
			{
				if(this.i_NetworkDataType == NetworkDataType.Simple)
				{
					throw new ApplicationException("NetworkDataType Simple not supported any more");
				}
				else if(this.i_NetworkDataType == NetworkDataType.TransportException)
				{
					// try to parse Userdata
					if(userDataType != null && ((DataWithExceptionAsnXml)o).UserData != null)
					{
						StringReader sr = new StringReader(((DataWithExceptionAsnXml)o).UserData);						
						XmlSerializer uSerialzer = new XmlSerializer(userDataType);
						this.i_Userdata = uSerialzer.Deserialize(sr);
					}
				
					// take saved exception
					this.i_PackedException = ((DataWithExceptionAsnXml)o).PackedException;
					
					// if available immediately throw it
					if(this.i_PackedException != null)
					{
						// The exception is thrown only when ExceptionXML yields an exception
						// object, and the constructor then does not return; otherwise Userdata
						// holds the parsed user data.
						Exception ex;
						ex = this.i_PackedException.ExceptionObject;
						if(ex != null)
							throw ex;
					}
				}
			}			
		}
			
		public NetworkDataPackageAsnXml(object userdata, string AccountID)
		{
			this.i_Userdata = userdata;
			this.i_AccountID = AccountID;
			this.i_NetworkDataType = NetworkDataType.AccountID;
			DataWithAccountIDAsnXml data = new DataWithAccountIDAsnXml();
			data.AccountID = AccountID;
			// The user data is serialized by its runtime type, so a reader must pass that same
			// type to rebuild it. Null user data leaves UserData null in the wrapper.
			if(userdata != null)
				data.UserData = AlleLio.Xml.Serializer.GetOuterXml(userdata, new System.Xml.Serialization.XmlSerializer(userdata.GetType()));
			else
				data.UserData = null;
			this.i_Signed = this.CreateSignedFromObject(data);
		}

		public NetworkDataPackageAsnXml(object userdata, Exception ex, string AccountID = null)
		{
			this.i_Userdata = userdata;
			this.i_AccountID = AccountID;
			this.i_NetworkDataType = NetworkDataType.TransportException;
			// The exception goes into the wrapper through ExceptionXML. AccountID is again kept on
			// this instance only, because the wrapper has no field for it.
			ExceptionXML eXml = new ExceptionXML();
			eXml.ExceptionObject = ex;
			DataWithExceptionAsnXml data = new DataWithExceptionAsnXml();
			data.PackedException   = eXml;
			if(userdata != null)
				data.UserData = AlleLio.Xml.Serializer.GetOuterXml(userdata, new System.Xml.Serialization.XmlSerializer(userdata.GetType()));
			else
				data.UserData = null;
			this.i_Signed = this.CreateSignedFromObject(data);
		}

		private Signed CreateSignedFromObject(object l_ob)
		{			
			// XmlSerializer.Serialize writes to a stream as UTF-8 by default, and the reading
			// constructor deserializes the same bytes.
			XmlSerializer s = new XmlSerializer(l_ob.GetType());
				
			MemoryStream bytestream = new MemoryStream();
			s.Serialize(bytestream, l_ob);
			AsnOctetString aos = new AsnOctetString(bytestream.ToArray());
			
			// Wrap it in a SIGNED datatype
			Signed signed = new Signed();
			signed.ToBeSigned = aos;
				
			return signed;
		}
	}
}
