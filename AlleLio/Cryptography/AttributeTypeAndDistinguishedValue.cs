/*
 * Holds one attribute of a directory name as an ASN.1 SEQUENCE: an OBJECT IDENTIFIER type, a value
 * node of any kind, an optional BOOLEAN and an optional SET. SetChildNodes checks the shape of a
 * child array, fills the four fields and labels each node. GetChildNodes rebuilds the child array
 * from those fields in the same order. The display properties render the pair as "type: value"
 * from the type and value fields.
 */
using System;
using AlleLio.Base;


namespace AlleLio.Cryptography
{
	/// <summary>
	/// An attribute type with its value and the optional distinguished elements.
	/// </summary>
	public class AttributeTypeAndDistinguishedValue : AsnSequence
	{
		private AsnObjectIdentifier i_Type;
		private TLVNode i_Value;
		private AsnBoolean i_PrimaryDistinguished;
		private AsnSet i_ValuesWithContext;

		public AttributeTypeAndDistinguishedValue(TLVNode node) : base(node)
		{}

		protected override TLVNode[] GetChildNodes()
		{
			// The array starts at four slots and drops one per absent optional field; e.g. with
			// only the SET present there are 3 slots, and the SET lands at index 2.
			int elementCount = 4;
			if (i_PrimaryDistinguished == null)
			{
				elementCount--;
			}
			if (i_ValuesWithContext == null)
			{
				elementCount--;
			}
			TLVNode[] childNodes = new TLVNode[elementCount];
			childNodes[0] = i_Type;
			childNodes[1] = i_Value;
			int curPos = 2;
			if (i_PrimaryDistinguished != null)
			{
				childNodes[curPos++] = i_PrimaryDistinguished;
			}
			if (i_ValuesWithContext != null)
			{
				childNodes[curPos] = i_ValuesWithContext;
			}

			return childNodes;
		}

		protected override void SetChildNodes(TLVNode[] nodes)
		{
			// Type and value are both required, so an array shorter than two throws before any
			// field is changed.
			if (nodes == null || nodes.Length < 2)
			{
				throw new Exception("AttributeTypeAndDistinguishedValue muss mindestens Unterknoten haben.");
			}

			// Setze Typ
			if (nodes[0] is AsnObjectIdentifier)
			{
				i_Type = nodes[0] as AsnObjectIdentifier;
				i_Type.NodeName = "Typ";
			}
			else
			{
				throw new Exception("Das Type - Element in AttributeTypeAndDistinguishedValue muss vom Typ OBJECT IDENTIFIER sein.");
			}

			// Setze Wert
			i_Value = nodes[1];
			i_Value.NodeName = "Wert";
			i_Value.ValueIsText = true;

			// Setze die übrigen optionalen Elemente
			if (nodes.Length > 2)
			{
				// Optional elements are taken in a fixed order, BOOLEAN then SET, each at most
				// once; e.g. [OID, value, SET, BOOLEAN] skips the BOOLEAN test, takes the SET,
				// leaves i at 3 while the length is 4, and throws.
				int i = 2;
				if (nodes[i] is AsnBoolean)
				{
					i_PrimaryDistinguished = nodes[i++] as AsnBoolean;
					i_PrimaryDistinguished.NodeName = "PrimaryDistinguished";
				}
				if (nodes.Length > i && nodes[i] is AsnSet)
				{
					i_ValuesWithContext = nodes[i++] as AsnSet;
					i_ValuesWithContext.NodeName = "ValuesWithContext";
				}
				if (nodes.Length > i)
				{
					throw new Exception("Das Element AttributeTypeAndDistinguishedValue hat zu viele Unterknoten.");
				}
			}
		}

		public TLVNode DistinguishedValue
		{
			get
			{
				return i_Value;
			}
			// Unlike SetChildNodes, this setter leaves the NodeName and ValueIsText of the new
			// value node as they are.
			set
			{
				i_Value = value;
			}
		}

		public override ObjectTreeNode RepresentationTreeNode 
		{
			get
			{
				ObjectTreeNode oN = new ObjectTreeNode(ValueRepresentationString, (object) this);
				return oN;
			}
		}

		public override string RepresentationString 
		{
			get
			{
				return ValueRepresentationString;
			}
		}

		public override string ValueRepresentationString
		{
			get
			{
				return i_Type.ValueRepresentationString + ": " + i_Value.ValueRepresentationString;
			}
		}

		public override string ValueRepresentationMultilineString
		{
			get
			{
				return ValueRepresentationString + "\n\r";
			}
		}

	}
}
