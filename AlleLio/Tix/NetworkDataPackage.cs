/*
 * Packs user data, optionally with an account id or an exception, into a Signed value for the
 * network, and unpacks it again. The writing constructors serialize a wrapper object with
 * BinaryFormatter into an octet string set as ToBeSigned. The reading constructor takes the Signed
 * bytes, deserializes the octet string through DeserializationBinder and picks the fields by
 * NetworkDataType. Reader and writer must agree on that type, because it is not stored in the
 * bytes.
 */
using System;
using AlleLio.Cryptography;
using AlleLio.Cryptography.X509;
using AlleLio.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;

namespace AlleLio.Tix
{
	/// <summary>
	/// Summary description for NetworkDataPackage.
	/// </summary>

	[System.Serializable()]
	public class DataWithAccountID
	{
		public string AccountID;
		public object UserData;
	}

	public class DeserializationBinder : SerializationBinder
	{
		/// <summary>
		/// Resolves types only from the assemblies named DraraRia or QuaroVo, from this assembly or
		/// from the core library. The match uses the name before the first comma, so "QuaroVo,
		/// Culture=neutral" gives "QuaroVo". For DraraRia and QuaroVo only that short name is used
		/// to load the type; for the others the full assembly name is used.
		/// </summary>
		public override Type BindToType(string ass, string type)
		{
			Type ttype = null;
			try
			{		
				string[] assParts = ass.Split(new char[] { ',' });
				if(assParts[0] == "DraraRia")
				{
					ttype = Type.GetType($"{type}, {"DraraRia"}");
				}
				else if(assParts[0] == "QuaroVo")
				{
					ttype = Type.GetType($"{type}, {"QuaroVo"}");
				}
				else if(assParts[0] == typeof(DeserializationBinder).Assembly.GetName().Name || assParts[0] == typeof(object).Assembly.GetName().Name)
				{
					ttype = Type.GetType($"{type}, {ass}");
				}


			}
			catch(Exception){ }
			// Unknown assemblies and any exception while resolving both end here, so
			// deserialization stops at the first type that is not resolved.
			if(ttype == null)
				throw new SerializationException("Type not permitted for deserialization: " + type);
			return ttype;
		}
	}

	[System.Serializable()]
	public class DataWithException
	{
		public Exception PackedException;
		public object UserData;
	}

	public class NetworkDataPackage
	{
		protected NetworkDataType	i_NetworkDataType;
		protected object			i_Userdata;
		protected string			i_AccountID; 
		protected Signed			i_Signed;
		protected Exception			i_PackedException;
	
		public object Userdata
		{
			get{return this.i_Userdata; }
		}
		
		public string AccountID
		{
			get{return this.i_AccountID; }
		}

		public Signed SignedData
		{
			get{return this.i_Signed; }
		}
	
		// constructor from network
		public NetworkDataPackage(NetworkDataType l_NetworkDataType, byte[] networkdata)
		{
			this.i_NetworkDataType = l_NetworkDataType;
						
			// Get the signed data out
			this.i_Signed = new Signed();

			this.i_Signed.Binary = networkdata;

			if(!(this.i_Signed.ToBeSigned is AsnOctetString))
				throw new Exceptions.DataFormatException();
			MemoryStream ms = new MemoryStream(((AsnOctetString)this.i_Signed.ToBeSigned).Value);
			IFormatter formatter = new BinaryFormatter();
			((BinaryFormatter)formatter).AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
			((BinaryFormatter)formatter).Binder = new DeserializationBinder();
			// Every type in the object graph passes through the binder, so a graph naming a type
			// outside those assemblies fails with SerializationException.
			object o = formatter.Deserialize(ms);
			
			// Extract the data from the object created
			if(i_NetworkDataType == NetworkDataType.AccountID)
			{
				// now unpack the actual Userdata
				try
				{
					this.i_Userdata = ((DataWithAccountID)o).UserData;
					this.i_AccountID = ((DataWithAccountID)o).AccountID;
				}
				catch
				{
					// A wrong wrapper type and a null payload both arrive here; the original
					// exception is not kept.
					throw new Exception("NetworkDataPackage contains no AccountID information.");
				}
			}
			else
			{
				if(this.i_NetworkDataType == NetworkDataType.Simple)
				{
					this.i_Userdata = o;
				}
				else if(this.i_NetworkDataType == NetworkDataType.TransportException)
				{
					// try to parse Userdata
					this.i_Userdata = ((DataWithException)o).UserData;
					
					// take saved exception
					this.i_PackedException = ((DataWithException)o).PackedException;
					
					// if available immediately throw it
					if(this.i_PackedException != null)
						throw this.i_PackedException;
				}
			}
		}
			
		public NetworkDataPackage(object userdata, string AccountID)
		{
			this.i_Userdata = userdata;
			this.i_AccountID = AccountID;
			this.i_NetworkDataType = NetworkDataType.AccountID;
			DataWithAccountID o = new DataWithAccountID();
			o.AccountID = AccountID;
			o.UserData = userdata;
			this.i_Signed = this.CreateSignedFromObject(o);
		}

		/// <summary>
		/// AccountID is kept on this instance only; DataWithException has no field for it, so a
		/// reader never gets it back.
		/// </summary>
		public NetworkDataPackage(object userdata, Exception ex, string AccountID = null)
		{
			this.i_Userdata = userdata;
			this.i_AccountID = AccountID;
			this.i_NetworkDataType = NetworkDataType.TransportException;
			DataWithException o = new DataWithException();
			o.PackedException = ex;
			o.UserData = userdata;
			this.i_Signed = this.CreateSignedFromObject(o);
		}

		private Signed CreateSignedFromObject(object l_ob)
		{
			BinaryFormatter bf = new BinaryFormatter();
			bf.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
			bf.Binder = new DeserializationBinder();
			MemoryStream bytestream = new MemoryStream();
			bf.Serialize(bytestream, l_ob);
			AsnOctetString aos = new AsnOctetString(bytestream.ToArray());
			// Wrap it in a SIGNED datatype
			Signed signed = new Signed();
			signed.ToBeSigned = aos;
				
			return signed;
		}
	}
}
