using System;
using AlleLio.Cryptography.X509;
using System.Collections.Generic;

namespace AlleLio.Cryptography
{
	//
	// This Class represents a signed CertificateList.
	//
	
	public class SignedCertificateList : Signed
	{		
		/// <summary>
		/// Keeps list order and duplicates; the dictionary below holds each distinct encoding once.
		/// </summary>
		private Certificate[] i_Certificates;
		private AsnInteger i_Version;
		// Dictionary mit Zertifikaten als Inhalt ist schneller und einfacher als eine Liste
		// aus Zertifikaten zu durchsuchen
		private Dictionary<string, Certificate> i_CertificateDictionary = new Dictionary<string, Certificate>();

		/// <summary>
		/// Every constructor ends with ThrowIfNotValid, so no instance leaves construction without
		/// passing that check.
		/// </summary>
		public SignedCertificateList() : base (GetDefaultNodes())
		{
			ThrowIfNotValid();
		}
		//
		public SignedCertificateList(byte[] derEncoded) : base (TLVNode.Create(derEncoded))
		{
			ThrowIfNotValid();
		}
		//
		public SignedCertificateList(TLVNode tlvNode) : base (tlvNode)
		{
			ThrowIfNotValid();
		}
		//
		public SignedCertificateList(string fileName) : base (fileName)
		{
			ThrowIfNotValid();
		}
		
		private static TLVNode[] GetDefaultNodes()
		{	
			return new TLVNode[]
				{
				new AsnSequence(new TLVNode[] {new AsnInteger(1), new AsnSet(new TLVNode[0])}),
				new AsnSequence(new TLVNode[] {new AsnObjectIdentifier("1.2.840.113549.1.1.5"), new AsnNull()}),
				new AsnBitString(new byte[0])
				};
		}

		/// <summary>
		/// returns the contents of the CertificateList as an AsnSequence.
		/// If the ToBeSigned returns a TLVNode not being an AsnSequence then
		/// an exception will be thrown.
		/// </summary>
		public AsnSequence UnsignedCertificateList
		{
			get
			{
				TLVNode toBeSigned = ToBeSigned;
				if(toBeSigned == null) // during construction
					return null;
				if(typeof(AsnSequence).IsInstanceOfType(toBeSigned))
					return toBeSigned as AsnSequence;
				throw new Exception("ToBeSigned muss in einer Zertifikatsliste vom Typ AsnSequence sein.");
			}
			set
			{
				ToBeSigned = value;
			}
		}
		
		public override TLVNode ToBeSigned
		{
			get
			{
				// Rebuilt on every read from i_Version and a copy of the certificate array, so
				// editing the returned node does not change this list.
				AsnSequence toBeSigned = new AsnSequence(new TLVNode[] {
					i_Version,
					new AsnSet(Certificates)});
				
				toBeSigned.NodeName = "Certificate List";
				
				return toBeSigned;
			}
			set
			{
				TLVNode.CheckNullAndNonvalid(value);
				
				if(!(typeof(AsnSequence).IsInstanceOfType(value)))
					throw new Exception("ToBeSigned muss in einer Zertifikatsliste vom Typ AsnSequence sein.");
				if(value.ChildCount != 2)
					throw new Exception("Die Anzahl der Knoten des unsignierten Teiles der Zertifikatsliste ist falsch.");
				// A first child of another type leaves i_Version as it was instead of throwing;
				// Valid stays false if it was never set.
				if(typeof(AsnInteger).IsInstanceOfType(value.ChildNodes[0]))
				{
					i_Version = value.ChildNodes[0] as AsnInteger;
					if(i_Version.IntValue.LongValue != 1)
						throw new Exception("Unbekannte Version der Zertifikatsliste! (Version: " + i_Version.IntValue + " ; Akzeptierte Versionen: 1)");
				}
				if(typeof(AsnSet).IsInstanceOfType(value.ChildNodes[1]))
				{						
					// A non-empty set rebuilds both the dictionary and the array from scratch.
					if(value.ChildNodes[1].ChildCount > 0)
					{
						this.i_CertificateDictionary.Clear();
						i_Certificates = new Certificate[value.ChildNodes[1].ChildCount];
						for (int i = 0; i<(value.ChildNodes[1].ChildCount); i++)
						{
							try
							{
								Certificate cert = new Certificate(value.ChildNodes[1].ChildNodes[i]);
								string certBase64 = cert.BinaryBase64String;
								// Entries with identical encoding share one dictionary key but
								// both stay in the array, so CertificatesCount counts duplicates
								// while Contains and Get see one.
								if (!i_CertificateDictionary.ContainsKey(certBase64))
								{
									i_CertificateDictionary.Add(cert.BinaryBase64String, cert);
								}
								i_Certificates[i] = cert;
							}
							catch(Exception e)
							{
								// One unparsable certificate aborts the whole assignment with the
								// cause attached; the dictionary and array are already cleared or
								// partly refilled at that point.
								throw new Exception("Die Zertifikatsliste ist fehlerhaft. Es enhält mindestens ein ungültiges Zertifikat.", e);
							}
						}
					}
				    else
					{
						i_Certificates = new Certificate[0];
						i_CertificateDictionary.Clear();
					}
				}
			}
		}

		public override bool Valid
		{
			get
			{
				// Both stay null until ToBeSigned has been assigned a sequence with a version and
				// a set.
				if(i_Version == null)	{ return false;}
				if(i_Certificates == null)	{ return false;}
				return base.Valid;
			}
		}
		
		/// <summary>
		/// Returns true if the CertificateList contains the certificate passed in, otherwise false.
		/// </summary>
		public bool Contains(Certificate certificate)
		{
			// Es reicht, die BinaryCodierung zu vergleichen
			string certBase64 = certificate.BinaryBase64String;
			return i_CertificateDictionary.ContainsKey(certBase64);
		}

		/// <summary>
		/// Returns the certificate indicated by serial and name if it is
		/// contained in the CertificateList, amd null otherwise.
		/// </summary>
		public Certificate Get(TLVNode name, TLVNode serial)
		{
			// Linear scan, because the dictionary key is the whole encoding, not issuer and
			// serial. The result of Clone is returned, not the stored instance.
			foreach(Certificate cert in i_CertificateDictionary.Values)
			{
				if(cert != null && cert.SerialNumber.Equals(serial) && cert.IssuerName.Equals(name))
					return cert.Clone() as Certificate;
			}
			return null;
		}
		/// <summary>
		/// Sucht im Zset der Zertifikate nach dem Zertifikat mit Subject Name name. null, falls
		/// nicht enthalten.
		/// </summary>
		/// <param name="name">X509Name</param>
		/// <returns>Zerifikat oder null</returns>
		public Certificate Get(X509Name name)
		{
			foreach(Certificate cert in i_CertificateDictionary.Values)
			{
				if(cert != null && cert.SubjectName.Equals(name))
					return cert.Clone() as Certificate;
			}
			return null;
		}

		public long CertificatesCount
		{
			get{ return i_Certificates.Length;}
		}
		
		public Certificate[] Certificates
		{
			// Array.Clone is shallow: a new array each call holding the stored Certificate
			// objects.
			get{ return i_Certificates.Clone() as Certificate[];}
		}
	}
}
