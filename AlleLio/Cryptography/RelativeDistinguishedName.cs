/*
 * Holds a SET in which every element is parsed into an AttributeTypeAndDistinguishedValue:
 * SetChildNodes builds that typed array and GetChildNodes hands it back. When the set has exactly
 * one element, the tree node and the display string are taken from that element, so a
 * single-valued name part shows as "type: value" instead of as a set.
 */
using System;
using AlleLio.Base;


namespace AlleLio.Cryptography
{
	/// <summary>
	/// A set of AttributeTypeAndDistinguishedValue elements.
	/// </summary>
	public class RelativeDistinguishedName : AsnSet
	{
		private AttributeTypeAndDistinguishedValue[] i_AttributeTypeAndDistinguishedValue;

		public RelativeDistinguishedName(TLVNode node) : base(node)
		{}
		public RelativeDistinguishedName(TLVNode[] nodes) : base(nodes)
		{}

		protected override TLVNode[] GetChildNodes()
		{
			// Array covariance lets the typed array pass as TLVNode[]; it returns the same array,
			// not a copy.
			TLVNode[] nodes = i_AttributeTypeAndDistinguishedValue;
			return nodes;
		}

		protected override void SetChildNodes(TLVNode[] nodes)
		{
			// A null or empty array throws. Otherwise each SEQUENCE child becomes a new element at
			// the same index, and any other node type aborts the whole call with an exception.
			if (nodes == null || nodes.Length == 0)
			{
				throw new Exception("Ein RelativeDistinguishedName muss mindestens zwei Element enthalten.");
			}

			i_AttributeTypeAndDistinguishedValue = new AttributeTypeAndDistinguishedValue[nodes.Length];
			for (int i = 0; i < nodes.Length; i++)
			{
				if (nodes[i] is AsnSequence)
				{
					i_AttributeTypeAndDistinguishedValue[i] = new AttributeTypeAndDistinguishedValue(nodes[i]);
				}
				else
				{
					throw new Exception("Jedes Element von RelativeDistinguishedName muss vom Typ SEQUENCE sein.");
				}
			}
		}

		public override ObjectTreeNode RepresentationTreeNode
		{
			get
			{
				if (i_AttributeTypeAndDistinguishedValue != null &&
					i_AttributeTypeAndDistinguishedValue.Length == 1)
				{
					return i_AttributeTypeAndDistinguishedValue[0].RepresentationTreeNode;
				}
				else
				{
					return base.RepresentationTreeNode;
				}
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
				if (i_AttributeTypeAndDistinguishedValue != null &&
					i_AttributeTypeAndDistinguishedValue.Length == 1)
				{
					return i_AttributeTypeAndDistinguishedValue[0].RepresentationString;
				}
				else
				{
					return base.ValueRepresentationString;
				}
			}
		}
	}
}
