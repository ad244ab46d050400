using System;
using AlleLio.Base;

namespace AlleLio.Cryptography.X509
{
	#region 
	/*
	 * http://www.imc.org/ietf-pkix/mail-archive/msg03010.html
	 * GeneralName ::= CHOICE {
	 *		otherName	[0]	OtherName, //IMPLICIT_TAG
	 *		rfc822Name	[1]	IA5String, //IMPLICIT_TAG
	 *		dNSName		[2]	IA5String, //IMPLICIT_TAG
	 *		x400Address	[3]	ORAddress, //IMPLICIT_TAG
	 *		directoryName   [4]	Name, //IMPLICIT_TAG
	 *		ediPartyName
	 *		[5]	IMPLICIT SEQUENCE {
	 *			nameAssigner	[0] DirectoryString OPTIONAL,
	 *			partyName	[1] DirectoryString
	 *		},
	 *		uniformResourceIdentifier [6] IA5String, //IMPLICIT_TAG
	 *		iPAddress OCTET STRING, //IMPLICIT_TAG
	 *		registeredID OBJECT IDENTIFIER //IMPLICIT_TAG
	 *	}
	 * 
	 *	OtherName ::= SEQUENCE {
	 *		type-id     OBJECT IDENTIFIER,
	 *		value       [0] EXPLICIT ANY DEFINED BY type-id
	 *	}
	 */

	/*
	 * GeneralNames ::= SEQUENCE SIZE (1..MAX) OF GeneralName
	 */
	#endregion

	/// <summary>
	/// Summary description for GeneralNames.
	/// </summary>
	public class GeneraNameFactory
	{
		public static TLVNode CreateGeneralName(TLVNode node)
		{
			try
			{
				// The low five bits of the tag give the GeneralName choice; choices 0, 3 and 5 are
				// left as parsed.
				switch(node.Type[0] & 0x1f)
				{
					case 0: // otherName
						break;
					case 1: // rfc822Name
					case 2: // dNSName
						AsnIA5String str = new AsnIA5String(node.Value);
						((AsnContextSpecific)node).ActAs(str);
						break;
					case 3: // x400Address
						break;
					case 4: // directoryName
						node.ChildNodes[0] = new X509Name(node.ChildNodes[0]);
						break;
					case 5: // ediPartyName
						break;
					case 6: // uniformResourceIdentifier
						str = new AsnIA5String(node.Value);
						((AsnContextSpecific)node).ActAs(str);
						break;
					case 7: // iPAddress
						AsnOctetString oct = new AsnOctetString(node.Value);
						((AsnContextSpecific)node).ActAs(oct);
						break;
					case 8: // registeredID
						AsnObjectIdentifier oid = new AsnObjectIdentifier(node.Value);
						((AsnContextSpecific)node).ActAs(oid);
						break;
				}
			}
			catch
			{
				// simply return a naked node if something went wrong
			}
			// Always returns the same node, wrapped when possible, raw when parsing failed.
			return node;
		}
	}

	public class GeneralNames : AsnSequence
	{
		private TLVNode[] i_Names;

		public GeneralNames():base(new AsnSequence()){}
		public GeneralNames(TLVNode node):base(node){}
		public GeneralNames(TLVNode[] nodes) : base(nodes){}

		public TLVNode[] GeneralName
		{
			get
			{
				return i_Names;
			}
		}

		/// <summary>
		/// Throws unless exactly one directoryName is present; the loop keeps the last match, which
		/// is the only one in that case.
		/// </summary>
		public X509Name X509Name
		{
			get
			{
				int directoryNameCount = 0;
				int firstDirectoryName = 0;
				for (int i = 0; i < GeneralName.Length; i++)
				{
					if ((GeneralName[i].Type[0] & 0x1f) == 4)
					{
						directoryNameCount++;
						firstDirectoryName = i;
					}
				}

				if (directoryNameCount != 1)
				{
					throw new Exception("Issuer of the Attribute Certificate V1 must contain exactly one directoryName element.");
				}

				return new X509Name(GeneralName[firstDirectoryName].ChildNodes[0]);
			}
		}
		#region TLVNode

		protected override TLVNode[] GetChildNodes()
		{
			return i_Names;
		}

		/// <summary>
		/// Each element becomes a GeneralName; if one throws, the whole list is cleared and a new
		/// exception is raised.
		/// </summary>
		protected override void SetChildNodes(TLVNode[] nodes)
		{
			if (nodes == null)
			{
				i_Names = null;
				return;
			}
			try
			{
				i_Names = new TLVNode[nodes.Length];
				for(int i=0; i<nodes.Length; ++i)
				{
					i_Names[i] = GeneraNameFactory.CreateGeneralName(nodes[i]);
				}
			}
			catch
			{
				i_Names = null;
				throw new Exception("Mindestens ein Element von GeneralNames ist fehlerhaft. Es entspricht nicht dem Typ GeneralName.");
			}
		}
		#endregion
	}
}
