using System;
using System.Text;
using AlleLio.Cryptography;

namespace AlleLio.Cryptography
{
	/// <summary>
	/// Summary description for AsnNumericString.
	/// </summary>
	[Serializable]
	public class AsnNumericString : TLVNode
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert.</param>
		public AsnNumericString(byte[] derValue) : base(new byte[] {18},derValue) {}

		/// <summary>
		/// Prüft, ob üebrgebene Instanz gültig ist.
		/// </summary>
		public override bool Valid {get {return base.Valid&&Type[0]==18;}}
		/// <summary>
		/// Zeichenkettendarstellung der Instanz.
		/// </summary>
		public override string RepresentationString {get {return TypeDescription+": "+ValueString;}}
		/// <summary>
		/// Zeichenkettendarstellung des Wertes der Instanz.
		/// </summary>
		public override string ValueRepresentationString {get {return ValueString;}}
		/// <summary>
		/// Die Instanz als Zeichenkette.
		/// </summary>
		public string ValueString {get {if (Value==null || Value.Length==0) return string.Empty; else return System.Text.Encoding.UTF8.GetString(Value);}}
	}

	/// <summary>
	/// Summary description for AsnPrintableString.
	/// </summary>
	[Serializable]
	public class AsnPrintableString : TLVNode
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert.</param>
		public AsnPrintableString(byte[] derValue) : base(new byte[] {19},derValue) {}

		/// <summary>
		/// Prüft, ob üebrgebene Instanz gültig ist.
		/// </summary>
		public override bool Valid {get {return base.Valid&&Type[0]==19;}}
		/// <summary>
		/// Zeichenkettendarstellung der Instanz.
		/// </summary>
		public override string RepresentationString {get {return ValueString;}}
		/// <summary>
		/// Zeichenkettendarstellung des Wertes der Instanz.
		/// </summary>
		public override string ValueRepresentationString {get {return ValueString;}}
		/// <summary>
		/// Die Instanz als Zeichenkette.
		/// </summary>
		public string ValueString {get {if (Value==null || Value.Length==0) return string.Empty; else return System.Text.Encoding.UTF8.GetString(Value);}}
	}

	/// <summary>
	/// Summary description for AsnTeletexString.
	/// </summary>
	[Serializable]
	public class AsnTeletexString : TLVNode
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert.</param>
		public AsnTeletexString(byte[] derValue) : base(new byte[] {20},derValue) {}

		/// <summary>
		/// Prüft, ob üebrgebene Instanz gültig ist.
		/// </summary>
		public override bool Valid {get {return base.Valid&&Type[0]==20;}}
		/// <summary>
		/// Zeichenkettendarstellung der Instanz.
		/// </summary>
		public override string RepresentationString {get {return ValueString;}}
		/// <summary>
		/// Zeichenkettendarstellung des Wertes der Instanz.
		/// </summary>
		public override string ValueRepresentationString {get {return ValueString;}}
		/// <summary>
		/// Die Instanz als Zeichenkette.
		/// </summary>
		public string ValueString {get {if (Value==null || Value.Length==0) return string.Empty; else return System.Text.Encoding.GetEncoding("iso-8859-15").GetString(Value);}}
	}

	/// <summary>
	/// Summary description for AsnVideotexString.
	/// </summary>
	[Serializable]
	public class AsnVideotexString : TLVNode
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert.</param>
		public AsnVideotexString(byte[] derValue) : base(new byte[] {21},derValue) {}

		/// <summary>
		/// Prüft, ob üebrgebene Instanz gültig ist.
		/// </summary>
		public override bool Valid {get {return base.Valid&&Type[0]==21;}}
		/// <summary>
		/// Zeichenkettendarstellung der Instanz.
		/// </summary>
		public override string RepresentationString {get {return TypeDescription+": "+ValueString;}}
		/// <summary>
		/// Zeichenkettendarstellung des Wertes der Instanz.
		/// </summary>
		public override string ValueRepresentationString {get {return ValueString;}}
		/// <summary>
		/// Die Instanz als Zeichenkette.
		/// </summary>
		public string ValueString {get {if (Value==null || Value.Length==0) return string.Empty; else return System.Text.Encoding.UTF8.GetString(Value);}}
	}

	/// <summary>
	/// Summary description for AsnIA5String.
	/// </summary>
	[Serializable]
	public class AsnIA5String : TLVNode
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert.</param>
		public AsnIA5String(byte[] derValue) : base(new byte[] {22},derValue) {}
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="stringValue">Gibt den internen Wert auf die Astscii - Darstellung der Zeichenkette.</param>
		public AsnIA5String(string stringValue) : base(new byte[] {22},new byte[0]) {this.Value=System.Text.Encoding.ASCII.GetBytes(stringValue);}
		/// <summary>
		/// Prüft, ob üebrgebene Instanz gültig ist.
		/// </summary>
		public override bool Valid {get {return base.Valid&&Type[0]==22;}}
		/// <summary>
		/// Die Instanz als Zeichenkette.
		/// </summary>
		public string ValueString {get {if (Value==null || Value.Length==0) return string.Empty; else return System.Text.Encoding.UTF8.GetString(Value);}}
		/// <summary>
		/// Zeichenkettendarstellung der Instanz.
		/// </summary>
		public override string RepresentationString {get {return ValueString;}}
		/// <summary>
		/// Zeichenkettendarstellung des Wertes der Instanz.
		/// </summary>
		public override string ValueRepresentationString {get {return ValueString;}}
	}

	/// <summary>
	/// Summary description for AsnConstructed.
	/// </summary>
	[Serializable]
	public class AsnConstructed : TLVNode
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		public AsnConstructed()
		{
			this.SetType(48);
		}
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="node">Die Instanz wird die Eigenschaften von <code>node</code> übernehmen.</param>
		public AsnConstructed(TLVNode node) : base(node) {}
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="type">DER kodierter Typ der Instanz.</param>
		/// <param name="nodes">Unterknoten der Instanz. </param>
		public AsnConstructed(byte[] type,TLVNode[] nodes) : base(type, nodes) {}
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="type">DER kodierter Typ der Instanz.</param>
		/// <param name="derValue">DER kodierter Wert mit Unterknoten der Instanz. Er wird in Unterknoten decodiert.</param>
		public AsnConstructed(byte[] type,byte[] derValue) : base(type, derValue) {}
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="type">DER kodierter Typ der Instanz.</param>
		/// <param name="length">Enthält zur Rückgabe die Länge der verwendeten Bytes von <code>derValue</code>. Kann <code>null</code> sein.</param>
		/// <param name="derValue">DER kodierter Wert mit Unterknoten der Instanz. Er wird in Unterknoten decodiert.</param>
		public AsnConstructed(byte[] type,byte[] derValue,out int? length) : base(type,derValue,out length) {}
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="fileName">Der Wert der Instanz wird in die DER kodierung der Dateis geladen. </param>
		public AsnConstructed(string fileName) : base(fileName) {}
		/// <summary>
		/// Gibt alle untergeordneten Knoten der Instanz als Eigintschaft zurück.
		/// </summary>
		protected virtual TLVNode[] GetChildNodes()
		{
			return base.ChildNodes;
		}

		/// <summary>
		/// Legt alle untergeordneten Knoten der Instanz fest.
		/// </summary>
		protected virtual void SetChildNodes(TLVNode[] nodes)
		{
			base.ChildNodes=nodes;
		}

		#region AsnConstructed Members

		/// <summary>
		/// Alle untergeordneten Knoten der Instanz.
		/// </summary>
		public override sealed TLVNode[] ChildNodes
		{
			get
			{
				// The getter checks validity first, so reading ChildNodes on an invalid node
				// throws rather than returning a partial list.
				if (!this.Valid) throw new Exception("Mindestens ein Unterknoten ist ungültig.");
				return GetChildNodes();
			}
			set
			{
				// Each new child is checked before it is stored. The whole node is checked again
				// after storing, which catches rules that only the subclass can test, such as the
				// two-node layout of AsnAttribute. On that second failure the invalid children
				// stay stored.
				if (value!=null)
					foreach (TLVNode node in value)
						if (!node.Valid) throw new Exception("Mindestens ein Unterknoten ist ungültig.");

				SetChildNodes(value);
				if (!this.Valid) throw new Exception("Mindestens ein Unterknoten ist ungültig.");
			}
		}

		/// <summary>
		/// Der TLVNode als Baumdarstellung.
		/// </summary>
		public override AlleLio.Base.ObjectTreeNode RepresentationTreeNode
		{
			get
			{
				return new AlleLio.Base.ObjectTreeNode(this.TypeDescription, this.ChildRepresentationTreeNodes,this);
			}
		}

		/// <summary>
		/// Die Instanz als Baumdarstellung.
		/// </summary>
		protected virtual AlleLio.Base.ObjectTreeNode[] ChildRepresentationTreeNodes
		{
			get
			{
				AlleLio.Base.ObjectTreeNode[] result=new AlleLio.Base.ObjectTreeNode[this.ChildCount];
				TLVNode[] childs=this.ChildNodes;
				for (int i=0;i<this.ChildCount;i++)
					result[i]=childs[i].RepresentationTreeNode;
				return result;
			}
		}

		/// <summary>
		/// Zeichenkettendarstellung des wertes von <code>TLVNode</code>
		/// </summary>
		public override string ValueRepresentationString
		{
			get {StringBuilder sb=new StringBuilder(); sb.Append("{"); for (int i=0;i<this.ChildCount;i++) {sb.Append(ChildNodes[i].RepresentationString); if (i+1<this.ChildCount) sb.Append(", "); } sb.Append("}"); return sb.ToString();}
		}

		/// <summary>
		/// Die Instanz als Zeichenkettendarstellung.
		/// </summary>
		public override string ValueRepresentationMultilineString
		{
			get { StringBuilder sb=new StringBuilder(); for (int i=0;i<this.ChildCount;i++) {sb.Append(ChildNodes[i].RepresentationMultilineString);} return sb.ToString();} 
		}

		/// <summary>
		/// Zeichenkettendarstellung der Instanz.
		/// </summary>
		public override string RepresentationString
		{
			get { return this.ValueRepresentationString; } 
		}

		/// <summary>
		/// Prüft, ob die Instanz gültig ist.
		/// </summary>
		public override bool Valid
		{
			get
			{
				try
				{
					// Valid swallows every exception from the child checks and reports false, so a
					// failing child never throws from here.
					if (base.Valid && this.Constructed)
					{
						TLVNode[] childs= GetChildNodes();
						// A constructed node with no children, or with null children, counts as
						// valid.
						if (childs==null || childs.Length==0) return true;
						foreach(TLVNode child in childs)
							if (!child.Valid) return false;

						return true;
					}
					else return false;
				}
				catch
				{
					return false;
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Summary description for AsnSequence.
	/// </summary>
	[Serializable]
	public class AsnSequence : AsnConstructed
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		public AsnSequence():base()
		{
		}
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="node">Die Instanz wird die Eigenschaften von <code>node</code> übernehmen.</param>
		public AsnSequence(TLVNode node):base(node)
		{
			this.ThrowIfNotValid();
		}
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="nodes">Unterknoten der Instanz. </param>
		public AsnSequence(params TLVNode[] nodes): base(new byte[] {48},nodes)
		{
			this.ThrowIfNotValid();
		}
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="fileName">Der Wert der Instanz wird in die DER kodierung der Dateis geladen. </param>
		public AsnSequence(string fileName) : base(fileName)
		{
			this.ThrowIfNotValid();
		}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert mit Unterknoten der Instanz. Er wird in Unterknoten decodiert.</param>
		public AsnSequence(byte[] derValue) : base (new byte[] {48}, derValue)
		{
			this.ThrowIfNotValid();
		}
		
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert mit Unterknoten der Instanz. Er wird in Unterknoten decodiert.</param>
		public AsnSequence(byte[] derValue, out int? length) : base(new byte[] {48},derValue,out length) 
		{
			this.ThrowIfNotValid();
		}

		/// <summary>
		/// Prüfen ob die Instanz gültig ist.
		/// </summary>
		public override bool Valid
		{
			get
			{
				// Besides the universal SEQUENCE tag 48, any context-class tag is accepted (top
				// bits 10), so a context-tagged constructed node can be taken as a sequence.
				return base.Valid&&(Type[0]==48 || (Type[0]&192)==128);
			}
		}
	}

	/// <summary>
	/// Summary description for AsnSet.
	/// </summary>
	[Serializable]
	public class AsnSet : AsnConstructed
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="node">Die Instanz wird die Eigenschaften von <code>node</code> übernehmen.</param>
		public AsnSet(TLVNode node):base(node.Type,node.ChildNodes)	{}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="nodes">Unterknoten der Instanz. </param>
		public AsnSet(TLVNode[] nodes): base(new byte[] {49},nodes)	{}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert mit Unterknoten der Instanz. Er wird in Unterknoten decodiert.</param>
		public AsnSet(byte[] derValue) : base(new byte[] {49}, derValue) {}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert mit Unterknoten der Instanz. Er wird in Unterknoten decodiert.</param>
		public AsnSet(byte[] derValue,out int? length) : base(new byte[] {49},derValue,out length) {}

		/// <summary>
		/// Prüfen ob die Instanz gültig ist.
		/// </summary>
		public override bool Valid
		{
			get
			{
				return base.Valid&&Type[0]==49;
			}
		}
	}


	/// <summary>
	/// Summary description for AsnContext.
	/// </summary>
	[Serializable]
	public partial class AsnContext : AsnConstructed 
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		public AsnContext():base()
		{
			this.SetType(160);
		}
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="node">Die Instanz wird die Eigenschaften von <code>node</code> übernehmen.</param>
		public AsnContext(TLVNode node):base(node)
		{
		}
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="firstNode">Erster Unterknoten der Instanz. </param>
		public AsnContext(TLVNode firstNode, byte contextNumber) : this(new TLVNode[] {firstNode},contextNumber){}
		private TLVNode i_Actor;
		/// <summary>
		/// Der Knoten der die Instanz annehmen soll.
		/// </summary>
		public void ActAs(TLVNode node)
		{
			i_Actor=node;
			// Only the children are passed to the actor; its type stays as it was. Afterwards the
			// multiline text comes from the actor, not from this node.
			i_Actor.ChildNodes=this.ChildNodes;
		}

		/// <summary>
		/// Prüft ob die Instanz gültig ist.
		/// </summary>
		public override bool Valid
		{
			get
			{
				// The mask keeps the high nibble, so 0xA0..0xAF pass and ContextNumber can only be
				// 0..15.
				return base.Valid&&((Type[0]&0xF0)==160);
			}
		}
		/// <summary>
		/// Die Kontext Nummer.
		/// </summary>
		public byte ContextNumber
		{
			get
			{
				return (byte)(this.Type[0]&0x0F);
			}
		}
		/// <summary>
		/// Weitere Beschreibung des Typs.
		/// </summary>
		public override string TypeDescription
		{
			get
			{
				return base.TypeDescription+" ["+ContextNumber.ToString()+"]";
			}
		}
		/// <summary>
		/// Die Instanz als Zeichenkettendarstellung.
		/// </summary>
		public override string ValueRepresentationMultilineString
		{
			get { if (i_Actor==null) return base.ValueRepresentationMultilineString; else return i_Actor.ValueRepresentationMultilineString;} 
		}
	}


	/// <summary>
	/// Summary description for AsnUtcTime.
	/// </summary>
	public class AsnUtcTime : TLVNode
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="dateTime">Zeitpunkt, der die Instanz repräsentiert.</param>
		public AsnUtcTime(DateTime dateTime)
		{
			this.SetType(23);
			this.DateTime=dateTime;
		}
		/// <summary>
		/// Konstruktor.
		/// </summary>
		public AsnUtcTime():this(System.DateTime.Now)
		{
		}
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert.</param>
		public AsnUtcTime(byte[] derValue):base(new byte[] {23},derValue)
		{
		}
		/// <summary>
		/// Der Zeitpunkt, der die Instanz repräsentiert.
		/// </summary>
		public DateTime DateTime
		{
			get
			{
				if (!this.Valid) throw new Exception("Die ASN.1 Struktur UTC Time ist ungültig.");
				string cvalue=System.Text.Encoding.ASCII.GetString(this.Value);
				int year=int.Parse(cvalue.Substring(0,2));
				// A two-digit year below 50 maps to 20xx and any other to 19xx. Example:
				// "491231235959Z" is 2049, "500101000000Z" is 1950.
				if (year<50) year+=2000; else year+=1900;
				// The DateTime is built with an unspecified kind, so ToLocalTime treats it as
				// local time and does not convert it the way UTC input would be converted.
				DateTime dateTime=new DateTime(year,int.Parse(cvalue.Substring(2,2)),int.Parse(cvalue.Substring(4,2)),int.Parse(cvalue.Substring(6,2)),int.Parse(cvalue.Substring(8,2)),int.Parse(cvalue.Substring(10,2)));
				//Tiemzone
				dateTime=dateTime.ToLocalTime();

				return dateTime;
			}
			set
			{
				DateTime dateTime=value.ToUniversalTime();
				// The value is stored in UTC as YYMMDDhhmmssZ, which is 13 ASCII bytes and matches
				// the length that Valid requires.
				string xvalue=dateTime.ToString("yyMMddHHmmss")+"Z";
				this.Value=System.Text.Encoding.ASCII.GetBytes(xvalue);
			}
		}

		/// <summary>
		/// Zeichenkettendarstellung der Instanz.
		/// </summary>
		public override string RepresentationString
		{
			get
			{
				return this.TypeDescription+": "+DateTime.ToLongDateString()+" "+(DateTime).ToLongTimeString();; 
			}
		}

		/// <summary>
		/// Zeichenkettendarstellung des Wertes der Instanz.
		/// </summary>
		public override string ValueRepresentationString
		{
			get
			{
				return DateTime.ToLongDateString()+" "+(DateTime).ToLongTimeString();
			}
		}

		/// <summary>
		/// Prüft, ob die Instanz gültig ist.
		/// </summary>
		public override bool Valid
		{
			get
			{
				// Only the form with seconds and a trailing Z is accepted; offsets such as +0100
				// fail the length and position checks.
				if (base.Valid && Type[0]==23 && Value!=null && Value.Length==13)
				{
					string cvalue=System.Text.Encoding.ASCII.GetString(this.Value);
					if (cvalue.IndexOf("Z")==12)
						try
						{
							int year=int.Parse(cvalue.Substring(0,2));
							Byte month=Byte.Parse(cvalue.Substring(2,2));
							if (month>12 || month<1) return false;
							Byte day=Byte.Parse(cvalue.Substring(4,2));
							// Day is checked only against 1..31, so dates such as 31 February pass
							// Valid and then throw in the DateTime getter.
							if (day<1 || day>31) return false;
							Byte hour=Byte.Parse(cvalue.Substring(6,2));
							if (hour<0 || hour>23) return false;
							Byte min=Byte.Parse(cvalue.Substring(8,2));
							if (min<0 || min>59) return false;
							Byte sec=Byte.Parse(cvalue.Substring(10,2));
							if (sec<0 || sec>59) return false;
						}
						catch
						{
							return false;
						}
					else
						return false;
					return true;
				}
				else
					return false;
			}
		}
	}


	/// <summary>
	/// Summary description for AsnGeneralizedTime.
	/// </summary>
	public class AsnGeneralizedTime : TLVNode
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="dateTime">Zeitpunkt, der die Instanz repräsentiert.</param>
		public AsnGeneralizedTime(DateTime dateTime)
		{
			this.SetType(24);
			this.DateTime=dateTime;
		}
		/// <summary>
		/// Konstruktor.
		/// </summary>
		public AsnGeneralizedTime():this(System.DateTime.Now)
		{
		}
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert.</param>
		public AsnGeneralizedTime(byte[] derValue):base(new byte[] {24},derValue)
		{
		}
		/// <summary>
		/// Der Zeitpunkt, der die Instanz repräsentiert.
		/// </summary>
		public DateTime DateTime
		{
			get
			{
				if (!this.Valid) throw new Exception("Die ASN.1 Struktur GeneralizedTime ist ungültig.");
				string cvalue=System.Text.Encoding.ASCII.GetString(this.Value);
				cvalue=cvalue.Replace("Z","");
				int ms=0;
				// The fraction is padded with zeros and cut to three digits, so ".5" gives 500 ms
				// and ".123456" gives 123 ms.
				if (cvalue.IndexOf(".")==14) ms=int.Parse((cvalue.Substring(15)+"00").Substring(0,3));
				DateTime dateTime=new DateTime(int.Parse(cvalue.Substring(0,4)),int.Parse(cvalue.Substring(4,2)),int.Parse(cvalue.Substring(6,2)),int.Parse(cvalue.Substring(8,2)),int.Parse(cvalue.Substring(10,2)),int.Parse(cvalue.Substring(12,2)),ms);
				//Timezone
				dateTime=dateTime.ToLocalTime();

				return dateTime;
			}
			set
			{
				DateTime dateTime=value.ToUniversalTime();
				string ms=string.Empty;
				if (dateTime.Millisecond!=0)
				{
					ms=dateTime.Millisecond.ToString("000");
					// Trailing zeros are dropped from the fraction, so 120 ms is written as ".12".
					// A time with 0 ms is written with no fraction at all.
					ms="."+ms.TrimEnd('0');
				}
				string xvalue=dateTime.ToString("yyyyMMddHHmmss");
				xvalue=xvalue+ms+"Z";
				this.Value=System.Text.Encoding.ASCII.GetBytes(xvalue);
			}
		}

		/// <summary>
		/// Zeichenkettendarstellung der Instanz.
		/// </summary>
		public override string RepresentationString
		{
			get
			{
				return this.TypeDescription+": "+DateTime.ToLongDateString()+" "+(DateTime	).ToLongTimeString();; 
			}
		}
		/// <summary>
		/// Zeichenkettendarstellung des Wertes der Instanz.
		/// </summary>
		public override string ValueRepresentationString
		{
			get
			{
				return DateTime.ToLongDateString()+" "+(DateTime).ToLongTimeString();;
			}
		}

		/// <summary>
		/// Prüft, ob die Instanz gültig ist.
		/// </summary>
		public override bool Valid
		{
			get
			{
				if (base.Valid && Type[0]==24)
				{
					string cvalue=System.Text.Encoding.ASCII.GetString(this.Value);
					// The Z must be the last character. A value without a Z also fails here,
					// because IndexOf returns -1.
					if (cvalue.IndexOf("Z")==cvalue.Length-1)
						try
						{
							// YYYYMMDDhhmmssZ
							Int32.Parse(cvalue.Substring(0,4)); //year
							byte month=Byte.Parse(cvalue.Substring(4,2));
							if (month>12 || month<1) return false;
							byte day=Byte.Parse(cvalue.Substring(6,2));
							if (day<1 || day>31) return false;
							byte hour=Byte.Parse(cvalue.Substring(8,2));
							if (hour<0 || hour>23) return false;
							byte min=Byte.Parse(cvalue.Substring(10,2));
							if (min<0 || min>59) return false;
							byte sec=Byte.Parse(cvalue.Substring(12,2));
							if (sec<0 || sec>59) return false;
							
							cvalue=cvalue.Replace("Z","");
							// YYYYMMDDhhmmss.90Z
							if (cvalue.Length >14)
							{
								if (cvalue[14]!='.') return false;
								// Only a '.' followed by digits may come after the seconds. The
								// check runs after the Z has been removed, so "...59.Z" leaves an
								// empty fraction, which fails to parse and so fails Valid.
								Int32.Parse(cvalue.Substring(15));  // mili
							}
						}
						catch
						{
							return false;
						}
					else
						return false;
					return true;
				}
				else
					return false;
			}
		}
	}
	
	/// <summary>
	/// Summary description for AsnGraphicString.
	/// </summary>
	[Serializable]
	public class AsnGraphicString : TLVNode
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert.</param>
		public AsnGraphicString(byte[] derValue):base(new byte[] {25},derValue){}
		
		/// <summary>
		/// Prüft, ob üebrgebene Instanz gültig ist.
		/// </summary>
		public override bool Valid
		{
			get
			{
				return base.Valid&&Type[0]==25;
			}
		}

		/// <summary>
		/// Die Instanz als Zeichenkette.
		/// </summary>
		public string ValueString
		{
			get
			{
				if (this.Value==null || Value.Length==0) return string.Empty;
				else return System.Text.Encoding.UTF8.GetString(this.Value);
			}
		}
	}

	/// <summary>
	/// Summary description for AsnVisibleString.
	/// </summary>
	[Serializable]
	public class AsnVisibleString : TLVNode
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert.</param>
		public AsnVisibleString(byte[] derValue):base(new byte[] {26},derValue){}
	
		/// <summary>
		/// Prüft, ob üebrgebene Instanz gültig ist.
		/// </summary>
		public override bool Valid
		{
			get
			{
				return base.Valid&&Type[0]==26;
			}
		}
		/// <summary>
		/// Die Instanz als Zeichenkette.
		/// </summary>
		public string ValueString
		{
			get
			{
				if (this.Value==null || Value.Length==0) return string.Empty;
				else return System.Text.Encoding.UTF8.GetString(this.Value);
			}
		}
	}

	/// <summary>
	/// Summary description for AsnGeneralString.
	/// </summary>
	[Serializable]
	public class AsnGeneralString : TLVNode
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert.</param>
		public AsnGeneralString(byte[] derValue):base(new byte[] {27},derValue) {}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="stringValue">Gibt den internen Wert auf die Astscii - Darstellung der Zeichenkette.</param>
		public AsnGeneralString(string stringValue):base(new byte[] {27},new byte[0]){this.Value=System.Text.Encoding.ASCII.GetBytes(stringValue);}
		
		/// <summary>
		/// Zeichenkettendarstellung der Instanz.
		/// </summary>
		public override string RepresentationString
		{
			get
			{
				return this.TypeDescription+": "+ValueString;
			}
		}

		/// <summary>
		/// Zeichenkettendarstellung des Wertes der Instanz.
		/// </summary>
		public override string ValueRepresentationString
		{
			get
			{
				return ValueString;
			}
		}

		/// <summary>
		/// Prüft, ob üebrgebene Instanz gültig ist.
		/// </summary>
		public override bool Valid
		{
			get
			{
				return base.Valid&&Type[0]==27;
			}
		}

		/// <summary>
		/// Die Instanz als Zeichenkette.
		/// </summary>
		public string ValueString
		{
			get
			{
				if (this.Value==null || Value.Length==0) return string.Empty;
				else return System.Text.Encoding.UTF8.GetString(this.Value);
			}
		}
	}

	/// <summary>
	/// Summary description for AsnUniversalString.
	/// </summary>
	[Serializable]
	public class AsnUniversalString : TLVNode
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert.</param>
		public AsnUniversalString(byte[] derValue):base(new byte[] {28},derValue){}
	
		/// <summary>
		/// Prüft, ob üebrgebene Instanz gültig ist.
		/// </summary>
		public override bool Valid
		{
			get
			{
				return base.Valid&&Type[0]==28;
			}
		}
		/// <summary>
		/// Zeichenkettendarstellung der Instanz.
		/// </summary>
		public override string RepresentationString
		{
			get
			{
				return ValueString;
			}
		}

		/// <summary>
		/// Zeichenkettendarstellung des Wertes der Instanz.
		/// </summary>
		public override string ValueRepresentationString
		{
			get
			{
				return ValueString;
			}
		}

		/// <summary>
		/// Die Instanz als Zeichenkette.
		/// </summary>
		public string ValueString
		{
			get
			{
				if (this.Value==null || Value.Length==0) return string.Empty;
				else return new System.Text.UTF32Encoding(true, false).GetString(this.Value);
			}
		}
	}

	/// <summary>
	/// Summary description for AsnBmpString.
	/// </summary>
	[Serializable]
	public class AsnBmpString : TLVNode
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert.</param>
		public AsnBmpString(byte[] derValue):base(new byte[] {30},derValue){}
	
		/// <summary>
		/// Prüft, ob üebrgebene Instanz gültig ist.
		/// </summary>
		public override bool Valid
		{
			get
			{
				return base.Valid&&Type[0]==30;
			}
		}
		/// <summary>
		/// Die Instanz als Zeichenkette.
		/// </summary>
		public string ValueString
		{
			get
			{
				if (this.Value==null || this.Value.Length==0) return string.Empty;
				else return System.Text.Encoding.BigEndianUnicode.GetString(this.Value);
			}
		}

		/// <summary>
		/// Zeichenkettendarstellung der Instanz.
		/// </summary>
		public override string RepresentationString
		{
			get
			{
				return ValueString;
			}
		}
		/// <summary>
		/// Zeichenkettendarstellung des Wertes der Instanz.
		/// </summary>
		public override string ValueRepresentationString
		{
			get
			{
				return ValueString;
			}
		}
	}

	/// <summary>
	/// Summary description for AsnContextSpecific.
	/// </summary>
	public class AsnContextSpecific : TLVNode 
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		public AsnContextSpecific():base(new byte[] {0x80},new byte[0])
		{
		}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		public AsnContextSpecific(byte[] valueBytes):base(new byte[] {0x80},valueBytes)
		{
		}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		public AsnContextSpecific(TLVNode node):base(node.Type,node.Value)
		{
		}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		public AsnContextSpecific(byte[] valueBytes,byte index):base(new byte[] {(byte)((byte)0x80+index)},valueBytes)
		{
		}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		public AsnContextSpecific(byte[] valueBytes,byte index,out int? length):base(new byte[] {(byte)((byte)0x80+index)},valueBytes,out length)
		{
		}

		private TLVNode i_Actor;
		/// <summary>
		/// Der Knoten der die Instanz annehmen soll.
		/// </summary>
		public void ActAs(TLVNode node)
		{
			i_Actor=node;
			// Only the raw value is given to the actor. From then on the tree view and the text
			// forms come from the actor, while Valid and Type still come from this node.
			i_Actor.Value=this.Value;
		}

		/// <summary>
		/// Der TLVNode als Baumdarstellung.
		/// </summary>
		public override AlleLio.Base.ObjectTreeNode RepresentationTreeNode
		{
			get
			{
				if (i_Actor!=null) return i_Actor.RepresentationTreeNode;
				else return base.RepresentationTreeNode;
			}
		}
		/// <summary>
		/// Zeichenkettendarstellung der Instanz.
		/// </summary>
		public override string RepresentationString
		{
			get
			{
				if (i_Actor!=null) return i_Actor.RepresentationString;
				else return base.RepresentationString;
			}
		}
		/// <summary>
		/// Zeichenkettendarstellung des wertes von <code>TLVNode</code>
		/// </summary>
		public override string ValueRepresentationString
		{
			get
			{
				if (i_Actor!=null) return i_Actor.ValueRepresentationString;
				else return base.ValueRepresentationString;
			}
		}
		/// <summary>
		/// Prüft, ob die Instanz gültig ist.
		/// </summary>
		public override bool Valid
		{
			get
			{
				// Only primitive context tags 0x80..0x8F are accepted. An index above 15 in the
				// constructors yields a tag outside this range.
				return base.Valid && Type[0]>=0x80 && Type[0]<=0x8F;
			}
		}
	}

    #region Pkcs1Padding

    /// <summary>
	/// Klasse für ein Pkcs1 - Padding Block.
	/// </summary>
	/// <example>Folgendes Beispiel zeigt die Eigenschaft <see cref="PaddedValue"/> einer PaddingelemtnPkcs1 Instanz:
	/// <code>
	/// 00 01 FF FF FF ... FF FF FF 00 30 .. 04 08 DER Codierung des Wertes in der Instanz
	/// </code></example>
	public class Pkcs1Padding
	{
		private byte[] i_Value;
		private string i_DigestAlgorithm;
		/// <summary>
		/// 128 is only the starting value; every constructor shown overwrites it, either from the
		/// padded array length or from the explicit length argument.
		/// </summary>
		private int i_Length=128;
	
		/// <summary>
		/// Konstruktor
		/// </summary>
		public Pkcs1Padding(byte[] paddedValue)
		{
			// The length must be set before PaddedValue is assigned, because the setter sizes the
			// extracted value as i_Length minus the header.
			i_Length=paddedValue.Length;
			PaddedValue=paddedValue;
		}

		/// <summary>
		/// Konstruktor
		/// </summary>
		public Pkcs1Padding(byte[] valueBytes,int length)
		{
			i_Length=length;
			Value=valueBytes;
		}

		/// <summary>
		/// Konstruktor. Fügt optional noch den DigestAlgorithm Identifier hinzu.
		/// </summary>
		public Pkcs1Padding(byte[] paddedValue, string digestAlgorithm)
		{
			i_DigestAlgorithm=digestAlgorithm;
			i_Length=paddedValue.Length;
			PaddedValue=paddedValue;
		}

		/// <summary>
		/// Die Länge des Paddings
		/// </summary>
		public int PaddingLength
		{
			get
			{
				return i_Length;
			}
			set
			{
				i_Length=value;
			}
		}

		/// <summary>
		/// Wert zur Ausgabe mit Padding
		/// </summary>
		public byte[] PaddedValue
		{
			get
			{
				byte[] padded=new byte[i_Length];
				padded[0]=0x01;
				// Padding layout: byte 0 is 0x01, bytes 1..paddinglength-2 are 0xFF, byte
				// paddinglength-1 is 0x00, then the value. Example: i_Length 128 and a 35-byte
				// value give paddinglength 93, FF at indexes 1..91, 00 at 92 and the value at
				// 93..127. The leading 00 shown in the class example is not part of this array.
				int paddinglength=i_Length-i_Value.Length;
				for (int i=0;i<paddinglength-2;i++) padded[i+1]=0xFF;
				padded[paddinglength-1]=0x00;
				i_Value.CopyTo(padded,paddinglength);
				return padded;
			}
			set
			{
				try
				{
					if (value[0]==0x01) // Public
					{
						int p=1;
						// Skips the 0xFF run after the 0x01 marker. If the array holds only 0xFF
						// after the marker, indexing runs past the end and the
						// IndexOutOfRangeException is wrapped by the catch below.
						for (;value[p]==0xFF;p++);
						// Without the 0x00 separator nothing is assigned and i_Value keeps its
						// earlier contents, so a malformed block does not raise an error on this
						// path.
						if(value[p]==0x00)
						{
							p=p+1;
							i_Value=new byte[i_Length-p];
							Array.Copy(value,p,i_Value,0,i_Length-p);
						}
					}
					else
					{
						// The second form is taken only when the top two bits of the first byte
						// are 01 and the last byte is 0xBC; anything else is rejected as a padding
						// fault.
						if ((value[0] & 0xC0)==0x40 && value[value.Length-1]==0xBC)
						{
							byte[] val=null;
							//Default OID Behandlung
							int p=1;
							// Skips leading zero bytes up to the 0x01 marker. The 9 bytes that
							// follow the marker are stepped over unread, and the rest, minus the
							// trailing 0xBC, is taken as the raw hash.
							for (;value[p]==0x00;p++);
							if (value[p]==0x01)
							{
								p=p+9;
								// Example: a 64-byte block with the 0x01 marker at index 1 gives
								// p=10 and b=64-10-1=53 hash bytes, copied from index 10.
								int b=value.Length-p-1;
								val=new Byte[b];
								Array.Copy(value,value.Length-b-1,val,0,b);
								// A digest algorithm given to the constructor wins; only when none
								// was given is it guessed from the hash length. Any length other
								// than 16, 20 or 32 leaves it null for the AsnObjectIdentifier
								// below.
								if (i_DigestAlgorithm==null)
								{
									switch(val.Length)
									{
										case 16:
											i_DigestAlgorithm="1.3.36.3.2.2"; // RIPEMD-128
											break;
										case 20:
											i_DigestAlgorithm="1.3.36.3.2.1"; // RIPEMD-160
											break;
										case 32:
											i_DigestAlgorithm="1.3.36.3.2.3"; // RIPEMD-256
											break;
									}
								}
								// The raw hash is rewrapped as SEQUENCE { SEQUENCE { OID, NULL },
								// OCTET STRING }, so Value then has the same shape in both forms
								// of padding.
								i_Value=new AsnSequence(new TLVNode[]{new AsnSequence(new TLVNode[]{
																			  new AsnObjectIdentifier(i_DigestAlgorithm),
																			  new AsnNull()}),
																		  new AsnOctetString(val)}).Binary;
							}
							else throw new ApplicationException("PKCS #1 / DINSIG Padding fault.");
						}
						else throw new ApplicationException("PKCS #1 / DINSIG Padding fault.");
					}
				}
				catch(Exception ex)
				{
					// Every failure in the setter, including range errors from a short array,
					// comes out as this one exception with the cause kept as InnerException.
					throw new Exception("Error reading the Pkcs1 value.",ex);
				}
			}
		}
		/// <summary>
		/// Die Länge eines Digests Algoritmus.
		/// </summary>
		/// <returns></returns>
		private int GetHashLength()
		{
			// Maps a digest OID to its hash length in bytes. A null OID and an unlisted OID both
			// throw the same exception.
			if(i_DigestAlgorithm==null) throw new ApplicationException("No PKCS #1 Padding and Digest unknown.");
			switch(i_DigestAlgorithm)
			{
				case "2.16.840.1.101.3.4.2.1": // SHA-256
					return 32;
				case "2.16.840.1.101.3.4.2.2": // SHA-384
					return 48;
				case "2.16.840.1.101.3.4.2.3": // SHA-512
					return 64;
				case "1.3.36.3.2.1": // RIPEMD-160
					return 20;
				case "1.3.36.3.2.2": // RIPEMD-128
					return 16;
				case "1.3.36.3.2.3": // RIPEMD-256
					return 32;
				case "1.3.14.3.2.26": // SHA-1
					return 20;
			}
			throw new ApplicationException("No PKCS #1 Padding and Digest unknown.");
		}
		/// <summary>
		/// Wert
		/// </summary>
		public byte[] Value
		{
			get
			{
				return i_Value;
			}
			set
			{
				// The check keeps at least two bytes for the 0x01 marker and the 0x00 separator,
				// but a value whose length is exactly i_Length-2 leaves no room for any 0xFF byte;
				// with that length PaddedValue writes 0x00 over the 0x01 at index 0.
				if (i_Length-value.Length<2) throw new Exception("Das Array ist zu groß für ein Padding mit "+i_Length.ToString()+" Bytes.");
				i_Value=value;
			}
		}
	}
    #endregion

    #region Attribut

    /// <summary>
    /// ASN.1 Klasse für eine Attribut.
    /// </summary>
    /// <example>Folgendes Beispiel zeigt die Baumansicht einer Instanz::
    /// <code>
    /// {
    ///		AsnObjectIdentifier {1.2.840.113549.1.9.4}
    ///		AsnSet
    ///		{
    ///			{
    ///				Octet-Folge ...
    ///			}
    ///		}
    /// }
    /// </code></example>
    public class AsnAttribute : AsnSequence
    {
        private AsnObjectIdentifier i_Oid;
        private TLVNode i_AttributeValue;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public AsnAttribute()
        {
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="node">Die Instanz wird die Eigenschaften von <code>node</code> übernehmen.</param>
        public AsnAttribute(TLVNode node)
            : base(node)
        {
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="fileName">Der Wert der Instanz wird in die DER kodierung der Dateis geladen. </param>
        public AsnAttribute(string fileName)
            : base(fileName)
        {
        }

        #region AsnAttribute - Eigenschaften

        /// <summary>
        /// Prüft, ob üebrgebene Instanz gültig ist.
        /// </summary>
        public override bool Valid { get { return base.Valid && this.i_Oid != null && this.i_AttributeValue != null; } }

        /// <summary>
        /// Gibt alle untergeordneten Knoten der Instanz als Eigintschaft zurück.
        /// </summary>
        protected override TLVNode[] GetChildNodes()
        {
            return new TLVNode[] { this.i_Oid, this.i_AttributeValue };
        }

        /// <summary>
        /// Legt alle untergeordneten Knoten der Instanz fest.
        /// </summary>
        protected override void SetChildNodes(TLVNode[] nodes)
        {
            // An attribute is exactly two nodes: the OID node and the value node, normally a SET.
            if (nodes == null || nodes.Length != 2) throw new Exception("Ein Attribut muss zwei Knoten haben.");
            if (nodes[0] == null || nodes[1] == null) throw new Exception("Einer der Knoten ist null.");
            try
            {
                // Converting the first node throws on anything that is not an object identifier.
                // That error is replaced by this message, which drops the original cause.
                this.i_Oid = new AsnObjectIdentifier(nodes[0]);
            }
            catch { throw new Exception("Der erste Knoten muss vom Type AsnObjectIdentifier."); };

            // 0.3.1 Besonderheit: Holen der korrekten Message Digest für das Zertifikat:
            for (int i = 0; i < nodes[1].ChildCount; i++)
                nodes[1].ChildNodes[i] = this.i_Oid.CreateOIDValue(nodes[1].ChildNodes[i]);
            i_AttributeValue = nodes[1];
        }
        /// <summary>
        /// Die Objekt - ID des Attributes.
        /// </summary>
        public AsnObjectIdentifier Oid
        {
            get
            {
                return i_Oid;
            }
            set
            {
                CheckNullAndNonvalid(value, "Die OID ist ungültig. Zuweisung nicht durchgeführt.");

                i_Oid = value;
            }
        }
        /// <summary>
        /// Der Wert des Attributes.
        /// </summary>
        public TLVNode AttributeValue
        {
            get
            {
                return i_AttributeValue;
            }
            set
            {
                CheckNullAndNonvalid(value, "Der Attributewert ist ungültig. Zuweisung nicht durchgeführt.");

                i_AttributeValue = value;
            }
        }

        #endregion

        /// <summary>
        /// Erzeugt bzw. kocvertiert (cast) ein TLVNode in eine AsnAttribute.
        /// Ist das TLVNode von einem typ, sodass eine der derzeit implemtentierte Attribute AsnObjectAttribute, AsnCmsAttribute oder AsnOcspAttribute
        /// ist, wird diese Implemtenierung geliefert.
        /// </summary>
        /// <param name="node">Kodierte ASN1-Struktur, auch anderer Typ von AsnAttribute möglich.</param>
        /// <returns>Instanz von AsnAttribute</returns>
        public static AsnAttribute Create(TLVNode node)
        {
            AsnAttribute cast = null;

            try
            {
                if (node is AsnAttribute) cast = (AsnAttribute)node;
                else cast = new AsnAttribute(node);
            }
            catch (Exception ex)
            {
                throw new Exceptions.AsnFormatException(AlleLio.Cryptography.SmallCsp.RM.Get("AsnAttributeFormatFault"), ex);
            }
            // The resource lookup is keyed by the OID. A result that still begins with the key
            // prefix means no class is mapped to that OID.
            string classtype = AlleLio.Cryptography.SmallCsp.RM.Get("#c#" + cast.Oid.OidString);

            if (classtype != null && !classtype.StartsWith("#c#"))
            {
                // The mapped class needs a public constructor that takes a TLVNode and must derive
                // from AsnAttribute; otherwise the plain attribute is returned.
                Type type = System.Type.GetType(classtype);
                if (type != null)
                {
                    System.Reflection.ConstructorInfo ci = type.GetConstructor(new Type[] { typeof(TLVNode) });
                    if (ci != null)
                    {
                        object objnode = ci.Invoke(new Object[] { cast });
                        if (objnode is AsnAttribute)
                            return (AsnAttribute)objnode;
                    }
                }
            }
            else
            {
                // Ist es eines der bekannten Attribute, so übernehmen deren Klassen den AttributeValue - Node
                cast.Oid.CreateOIDValue(cast.AttributeValue);
            }
            return cast;
        }
    }
}
#endregion
