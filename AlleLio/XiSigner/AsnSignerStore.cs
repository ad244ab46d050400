using System;
using System.Collections;
using System.Collections.Specialized;
using AlleLio.Cryptography;

namespace AlleLio.XiSigner
{
	/// <summary>
	/// The XiSigner store as ASN.1:
	/// <code>
	/// AsnSignerStore ::= SEQUENCE {
	///   tixCount  INTEGER,
	///   signers   SEQUENCE OF SEQUENCE { signer Certificate | NULL (global), authorized SEQUENCE OF Certificate },
	///   capicom   SEQUENCE OF SEQUENCE { signer Certificate, authorized SEQUENCE OF Certificate } }
	/// </code>
	/// "signers" holds the lists of card signers (and the global list under NULL), "capicom" those
	/// of signers whose key is in the Windows certificate store. Signers are compared by their
	/// DER encoding.
	/// </summary>
	public class AsnSignerStore
	{
		private long i_TixCount = 0;
		/// <summary>
		/// Hex of the signer's DER -> Entry, in insertion order.
		/// </summary>
		private OrderedDictionary i_Signers = new OrderedDictionary();
		private OrderedDictionary i_CapicomSigners = new OrderedDictionary();

		private class Entry
		{
			public TLVNode Signer;
			public ArrayList Authorized;

			public Entry(TLVNode signer, ArrayList authorized)
			{
				Signer = signer;
				Authorized = authorized;
			}
		}

		public AsnSignerStore()
		{
		}

		/// <summary>
		/// Reads a store written by Binary.
		/// </summary>
		public AsnSignerStore(byte[] binary)
		{
			TLVNode store = TLVNode.Create(binary);
			i_TixCount = ((AsnInteger)store.ChildNodes[0]).IntValue.LongValue;
			Read(store.ChildNodes[1], i_Signers);
			Read(store.ChildNodes[2], i_CapicomSigners);
		}

		/// <summary>
		/// An empty SEQUENCE has no child nodes (null).
		/// </summary>
		private static TLVNode[] Children(TLVNode node)
		{
			return node.ChildNodes == null ? new TLVNode[0] : node.ChildNodes;
		}

		private static void Read(TLVNode list, OrderedDictionary entries)
		{
			foreach (TLVNode entry in Children(list))
			{
				TLVNode signer = entry.ChildNodes[0];
				if (!(signer is AsnNull))
				{
					signer = new Certificate(signer);
				}
				ArrayList authorized = new ArrayList();
				foreach (TLVNode cert in Children(entry.ChildNodes[1]))
				{
					authorized.Add(new Certificate(cert));
				}
				entries[signer.BinaryHexString] = new Entry(signer, authorized);
			}
		}

		private static TLVNode Write(OrderedDictionary entries)
		{
			TLVNode[] list = new TLVNode[entries.Count];
			int i = 0;
			foreach (Entry entry in entries.Values)
			{
				list[i++] = new AsnSequence(new TLVNode[] { entry.Signer, new AsnSequence((TLVNode[])entry.Authorized.ToArray(typeof(TLVNode))) });
			}
			return new AsnSequence(list);
		}

		/// <summary>
		/// DER encoding of the whole store.
		/// </summary>
		public byte[] Binary
		{
			get
			{
				return new AsnSequence(new TLVNode[] { new AsnInteger(i_TixCount), Write(i_Signers), Write(i_CapicomSigners) }).Binary;
			}
		}

		public long TixCount
		{
			get { return i_TixCount; }
			set { i_TixCount = value; }
		}

		/// <summary>
		/// True if the signer has a list of authorized certificates, as card or CAPICOM signer.
		/// </summary>
		public bool Contains(Certificate signerCert)
		{
			string key = signerCert.BinaryHexString;
			return i_Signers.Contains(key) || i_CapicomSigners.Contains(key);
		}

		public void RemoveCapicomCertificate(Certificate signerCert)
		{
			i_CapicomSigners.Remove(signerCert.BinaryHexString);
		}

		/// <summary>
		/// Replaces the list of a card signer, or the global list when signer is an AsnNull.
		/// </summary>
		public void SetCertificates(TLVNode signer, ArrayList authorized)
		{
			i_Signers[signer.BinaryHexString] = new Entry(signer, new ArrayList(authorized));
		}

		public void SetCapicomCertificates(Certificate signerCert, ArrayList authorized)
		{
			i_CapicomSigners[signerCert.BinaryHexString] = new Entry(signerCert, new ArrayList(authorized));
		}

		/// <summary>
		/// The list of a card signer (or the global one for an AsnNull); null when there is none.
		/// </summary>
		public ArrayList GetCertificates(TLVNode signer)
		{
			Entry entry = i_Signers[signer.BinaryHexString] as Entry;
			return entry == null ? null : new ArrayList(entry.Authorized);
		}

		/// <summary>
		/// The list of a CAPICOM signer; empty when there is none.
		/// </summary>
		public ArrayList GetCapicomCertificates(Certificate signerCert)
		{
			Entry entry = i_CapicomSigners[signerCert.BinaryHexString] as Entry;
			return entry == null ? new ArrayList() : new ArrayList(entry.Authorized);
		}

		/// <summary>
		/// The CAPICOM signers that have a list.
		/// </summary>
		public ICollection GetCapicomCertificates()
		{
			ArrayList signers = new ArrayList();
			foreach (Entry entry in i_CapicomSigners.Values)
			{
				signers.Add(entry.Signer);
			}
			return signers;
		}

		/// <summary>
		/// The (card or CAPICOM) signer whose list holds the authorized certificate; null when none
		/// does.
		/// </summary>
		public Certificate GetSignerCertificate(Certificate authorizedCert)
		{
			foreach (OrderedDictionary entries in new OrderedDictionary[] { i_Signers, i_CapicomSigners })
			{
				foreach (Entry entry in entries.Values)
				{
					if (entry.Signer is Certificate && entry.Authorized.Contains(authorizedCert))
					{
						return (Certificate)entry.Signer;
					}
				}
			}
			return null;
		}
	}
}
