/*
 * Rebuilds a client-side exception from a SoapException by reading the child elements of its
 * Detail. A Type element and a Message element are lifted out, and every other element becomes a
 * name/value pair that can be read by name, by index or by enumeration. UnWrap is the only public
 * way to build one. Serialization writes and reads the same two keys, so the details and type
 * survive a round trip.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Web.Services.Protocols;
using System.Xml;

namespace AlleLio.Web.Exceptions
{
	/// <summary>
	/// This exception class is used to carry meaningfull information
	/// to client throught SoapException.Detail with very small overhead.
	/// </summary>
	[Serializable]
	public class WebServiceInvokationException : Exception, IEnumerable 
	{
		private NameValueCollection _Details;
		private string _Type;

		public string this[string name] { get { return this._Details[name]; } }
		public string this[int index]	{ get { return this._Details[index]; } }
		public string Type { get { return this._Type; } }
		
		///<summary>
		///Constructor exists only to ensure fulfilment of .net framework guidelines, e.g.
		///all exception must have serialization supports,  constructors that at least propagate parameters to base constructors,
		///and so on.
		///</summary>
		protected WebServiceInvokationException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) 
			: base( info, context ) {
			// These keys must match the ones written in GetObjectData.
			this._Details = (NameValueCollection)info.GetValue( "Details", typeof(NameValueCollection) );
			this._Type = info.GetString( "Type" );
		}

		public override void GetObjectData( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) {
			base.GetObjectData( info, context );
			info.AddValue( "Details", this._Details, typeof(NameValueCollection) );
			info.AddValue( "Type", this._Type );
		}


		private WebServiceInvokationException() {
		}

		private WebServiceInvokationException( string message, Exception innerException )
			: base( message, innerException ) {

		}

		/// <summary>
		/// Each child of Detail must be an XmlElement for the foreach cast to succeed. If there is
		/// no Type or Message element, the result gets empty strings for them.
		/// </summary>
		public static WebServiceInvokationException UnWrap( SoapException innerException ) {
			NameValueCollection d = new NameValueCollection();
			string message = "";			
			string type = "";

			if( innerException == null ) 
				throw new ArgumentException( "innerException must not be null", "innerException" );
			
			if( innerException.Detail == null ) 
				throw new ArgumentException( "Soap exception does not contain any usable information", "innerException" );

			foreach( XmlElement node in innerException.Detail.ChildNodes ) {
				// Names compare case-insensitively, so <TYPE> also matches. If several such
				// elements appear, the last one wins.
				if( string.Compare( node.LocalName, "Type", true ) == 0 ) {
					type = node.InnerText;
				}
				else if ( string.Compare( node.LocalName, "Message", true ) == 0 ) {
					message = node.InnerText;
				}
				else {
					// Repeated names are merged: two <Code> elements holding A and B make
					// this["Code"] return "A,B".
					d.Add( node.LocalName, node.InnerText );
				}
			}
			WebServiceInvokationException ret = new WebServiceInvokationException( message, innerException );
			ret._Details = d;
			ret._Type = type;

			return ret;
			
		}

		#region IEnumerable Members

		/// <summary>
		/// Enumerates the detail names, not their values, as NameValueCollection does.
		/// </summary>
		public IEnumerator GetEnumerator() {
			return this._Details.GetEnumerator();
		}

		#endregion
	}
}
