/*
 * Parses a DER-encoded OCSP response into a tree of ASN.1 nodes and extracts the fields of its
 * basic response: status, responder, production time, embedded certificates and the status of the
 * first single response. SetChildNodes does all the work. It checks the outer sequence and unwraps
 * the [0] response bytes. It then decodes their OCTET STRING as a second DER tree and walks
 * ResponseData and the first SingleResponse, storing each part in a private field. The properties
 * only read those fields, so they mean something only after parsing has succeeded; validity is not
 * computed here but stored from outside through SetResponseValidity.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using AlleLio.Asn1;
using AlleLio.Cryptography.SmallCsp;
using AlleLio.Cryptography.X509;

namespace AlleLio.Cryptography
{
	/// <summary>
	/// Summary description for OCSPResponse.
	/// </summary>
	public class OcspResponse : AsnSequence
	{
		/// <summary>
		/// Raw ENUMERATED node of the response status; null means no status was parsed, which
		/// ResponseStatusEnum and GetChildNodes both check.
		/// </summary>
		AsnEnumerated i_ResponseStatus;
		OcspResponseStatus i_ResponseStatusEnum;

		/// <summary>
		/// Inner sequence of OID and OCTET STRING found inside the [0] wrapper; stays null for
		/// responses that carry only a status.
		/// </summary>
		AsnSequence i_ResponseBytes;

		/// <summary>
		/// Status of the first single response; reset to unknown at the start of every parse.
		/// </summary>
		OcspCertificateStatus i_CertStatus;

		CRLReason i_RevocationReason;
		/// <summary>
		/// Zero ticks means no revocation time was read; only a revoked status whose RevokedInfo
		/// starts with a GeneralizedTime replaces it.
		/// </summary>
		DateTime i_RevocationTime = new DateTime(0);

		/// <summary>
		/// Not touched by parsing; only SetResponseValidity writes it.
		/// </summary>
		OcspResponseValidity i_ResponseValidity;
		public OcspResponse(byte[] derBytes)
			:base(TLVNode.Create(derBytes))
		{
		}

		public OcspResponse(string fileName)
			:base(fileName)
		{
		}

		/// <summary>
		/// OID taken from ResponseBytes; parsing rejects any value other than the basic response
		/// type.
		/// </summary>
		AsnObjectIdentifier i_ResponseType;
		/// <summary>
		/// Second DER tree decoded from the OCTET STRING of ResponseBytes: ResponseData, signature
		/// algorithm, signature and optional certificates.
		/// </summary>
		AsnSequence i_BasicResponse;

		#region Properties
		/// <summary>
		/// The certStatus node when the status is revoked, otherwise null; its children hold the
		/// revocation time and the optional reason.
		/// </summary>
		public TLVNode RevokedInfo
		{
			get
			{
				return i_RevokedInfo;
			}
		}
		public AsnSequence CertId
		{
			get
			{
				return i_CertId;
			}
		}

        public OcspResponseValidity ResponseValidity
        {
            get
            {
                return i_ResponseValidity;
            }
        }

        public string ResponseValidityDescription
        {
            get
            {
                // Looks up a localized text whose key is the enum member name.
                return SmallCsp.RM.Get(ResponseValidity.ToString());
            }
        }

        public string ResponseStatusDescription
        {
            get
            {
                return SmallCsp.RM.Get(ResponseStatusEnum.ToString());
            }
        }
		/// <summary>
		/// Falls back to Exception when no status node exists, so callers always get an enum value.
		/// </summary>
		public OcspResponseStatus ResponseStatusEnum
		{
			get
			{
				if (i_ResponseStatus != null)
				{
					return i_ResponseStatusEnum;
				}
				else
				{
					return OcspResponseStatus.Exception;
				}
			}
		}
		
		public AsnSequence ResponseData
		{
			get
			{
				return i_ResponseData;
			}
		}
        public DateTime ThisUpdateDateTime
        {
            get
            {
                // Zero ticks is returned when no thisUpdate was parsed, the same "not set" value
                // that RevocationTime uses.
                if (i_ThisUpdate != null)
                {
                    return i_ThisUpdate.DateTime;
                }
                return new DateTime(0);
            }
        }

		public OcspCertificateStatus CertificateStatus
		{
			get
			{
				return i_CertStatus;
			}
		}
		/// <summary>
		/// The localized text is used only when a certStatus node was present; otherwise a fixed
		/// German message says the response contains no status statement.
		/// </summary>
		public string CertificateStatusDescription
		{
			get
			{
				if (i_CertStatusNode != null)
				{
                    return SmallCsp.RM.Get(CertificateStatus.ToString());
				}
				else
				{
					return "Die Aussage über den Zertifikatsstatus ist nicht in der Antwort enthalten.";
				}
			}
		}
		public AsnSequence ResponseBytes
		{
			get
			{
				return i_ResponseBytes;
			}
		}
		public AsnEnumerated ResponseStatus
		{
			get
			{
				return i_ResponseStatus;
			}
		}
		public AsnObjectIdentifier ResponseType
		{
			get
			{
				return i_ResponseType;
			}
		}
		public AsnSequence BasicResponse
		{
			get
			{
				return i_BasicResponse;
			}
		}
		public DateTime RevocationTime
		{
			get
			{
				return i_RevocationTime;
			}
		}
		public CRLReason RevocationReason
		{
			get
			{
				return i_RevocationReason;
			}
		}
		public string RevocationReasonString
		{
			get
			{
				// Returns null when the stored number is not a defined CRLReason member, for
				// example a reason byte outside the enum.
				return Enum.GetName(typeof(CRLReason), i_RevocationReason);
			}
		}

		public AsnSequence Certificates
		{
			get
			{
				// Null when the BasicResponse has no [0] certificate list.
				return i_SequenceOfCertificates;
			}
		}

		/// <summary>
		/// Needs a certificate sequence to be present; only children that already are Certificate
		/// objects are collected and other node types are skipped, so the array can be shorter than
		/// ChildCount.
		/// </summary>
		public IVerifiablePKICertificate[] CertificatesAsArray
		{
			get
			{
				System.Collections.ArrayList l = new System.Collections.ArrayList();

				foreach (TLVNode n in Certificates.ChildNodes)
				{
					IVerifiablePKICertificate c = null;

					if ((n != null) && (n is Certificate))
					{
						c = (Certificate)n;
						l.Add(c);
					}
				}

				return l.ToArray(typeof(IVerifiablePKICertificate)) as IVerifiablePKICertificate[];
			}
		}
		/// <summary>
		/// Treats the first embedded certificate as the signer and wraps it in a new Certificate;
		/// an absent or empty list, or any failure, yields null.
		/// </summary>
		public Certificate SignerCertificate
		{
			get
			{
				try
				{
					if ((Certificates != null) && (Certificates.ChildCount > 0))
					{
						return new Certificate(Certificates.ChildNodes[0]);
					}
				}
				catch
				{
				}

				return null;
			}
		}

		/// <summary>
		/// Builds a VerifiedCertificate for the signer from all embedded certificates and the
		/// current time, passing the given OCSP certificate through; any exception gives null
		/// instead of propagating.
		/// </summary>
		public VerifiedCertificate GetVerifiedSignerCertificate(IVerifiedCertificate ocspCertificate)
		{
			try
			{
				Certificate z = this.SignerCertificate;

				if (z != null)
				{
					return new VerifiedCertificate(z, false, LocationEnum.Signature, CertificatesAsArray, DateTime.Now, null, ocspCertificate);
				}
			}
			catch
			{
			}

			return null;
		}
		public AsnBitString Signature
		{
			get
			{
				return i_Signature;
			}
		}
		public AsnSequence SignatureAlgorithm
		{
			get
			{
				return i_SignatureAlgorithm;
			}
		}
		public AsnContext ResponderId
		{
			get
			{
				return i_ResponderId;
			}
		}
		public AsnGeneralizedTime ProducedAt
		{
			get
			{
				return i_ProducedAt;
			}
		}
		public AsnSequence FirstSingleResponse
		{
			get
			{
				// Null when no responses were parsed or the list is empty; a first child that is
				// not a SEQUENCE also gives null through the cast.
				if ((i_SingleResponses == null) || (i_SingleResponses.ChildCount == 0))
				{
					return null;
				}

				return i_SingleResponses.ChildNodes[0] as AsnSequence;
			}
		}
		#endregion
		#region Internal stuff
		/// <summary>
		/// Lets other code in the assembly record the validity decision, which ResponseValidity and
		/// ResponseValidityDescription then report.
		/// </summary>
		internal void SetResponseValidity(OcspResponseValidity validity)
		{
			this.i_ResponseValidity = validity;
		}
		/// <summary>
		/// Re-encodes only the outer structure: the status, plus the response bytes wrapped again
		/// in context [0] when present; without a status the object cannot be encoded.
		/// </summary>
		protected override TLVNode[] GetChildNodes()
		{
			if (i_ResponseStatus == null)
			{
				throw new Exception("Diese OCSPResponse ist nicht vollständig!");
			}

			if (i_ResponseBytes != null)
			{
				return new TLVNode[] {i_ResponseStatus,
										 new AsnContext(i_ResponseBytes, 0)};
			}
			else
			{
				return new TLVNode[] {i_ResponseStatus};
			}
		}
		/// <summary>
		/// Interprets the outer OCSPResponse children and fills every private field; each
		/// structural mismatch throws with a German message, and fields set before the throw keep
		/// their values.
		/// </summary>
		protected override void SetChildNodes(TLVNode[] nodes)
		{
			// This default stays in effect when the response has no bytes or when the certStatus
			// tag matches none of the switch cases.
			i_CertStatus = OcspCertificateStatus.OcspCertStatusUnknow;

			if ((nodes == null) || (nodes.Length == 0) || (nodes.Length > 2))
			{
				throw new Exception("OCSPResponse muss mindestens ein, maximal aber zwei Elemente enthalten.");
			}

			//responseStatus
			if (nodes[0] is AsnEnumerated)
			{
				i_ResponseStatus = nodes[0] as AsnEnumerated;

				// The status is the first content byte of the ENUMERATED, which covers every
				// single-byte status value.
				i_ResponseStatusEnum = (OcspResponseStatus)i_ResponseStatus.Value[0];
			}
			else
			{
				throw new Exception("Das erste Element in OCSPResponse muss vom Typ ENUMERATED sein.");
			}


			if (nodes.Length == 2)
			{
				if (nodes[1] is AsnContext)
				{
					AsnContext ctx = nodes[1] as AsnContext;
					if (ctx.ContextNumber != 0)
					{
						throw new Exception("Die Nummer des CONTEXT - Elementes in OCSPResponse ist nicht 0.");
					}
					if ((ctx.ChildCount != 1) || !(ctx.ChildNodes[0] is AsnSequence))
					{
						throw new Exception("Das Element ResponseBytes muss ein SEQUENCE - Element enthalten.");
					}
					i_ResponseBytes = ctx.ChildNodes[0] as AsnSequence;
					i_ResponseBytes.NodeName="ResponseBytes";
				}
				else
				{
					throw new Exception("Das zweite Element in OCSPResponse (ResponseBytes) muss vom Typ CONTEXT (0) sein.");
				}
			}
			else
			{
				// A response with only a status ends parsing here, leaving all body fields null.
				return;
			}

			//responseBytes
			if ((i_ResponseBytes.ChildNodes.Length != 2) ||
				!(i_ResponseBytes.ChildNodes[0] is AsnObjectIdentifier) ||
				!(i_ResponseBytes.ChildNodes[1] is AsnOctetString))
			{
				throw new Exception("ResponseBytes muss aus einem OBJECT IDENTIFIER (responseType) und einem OCTET STRING (response) bestehen.");
			}

			i_ResponseType = i_ResponseBytes.ChildNodes[0] as AsnObjectIdentifier;

			// Only the basic response type is understood; any other OID aborts with its
			// description in the message.
			if (i_ResponseType.OidString.CompareTo("1.3.6.1.5.5.7.48.1.1") != 0)
			{
				throw new Exception("Momentan können nur BasicResponse - Antworten interpretiert werden. In dieser Antwort wurde der unbekannte Antworttyp " + i_ResponseType.OidDescription + " verwendet. Eventuell kann dieses Problem durch ein Update behoben werden.");
			}

			try
			{
				// The OCTET STRING content is itself DER, so it is parsed into a new node tree; a
				// parse error is reported as a faulty BasicResponse.
				i_BasicResponse = TLVNode.Create(i_ResponseBytes.ChildNodes[1].Value) as AsnSequence;
			}
			catch
			{
				throw new Exception("Die in der OCSPResponse enthaltene BasicResponse ist fehlerhaft.");
			}

			//Test die BasicResponse
			if (i_BasicResponse.ChildNodes.Length < 3)
			{
				throw new Exception("BasicResponse muss mindestens drei Elemente enthalten.");
			}
			// The as casts leave a field null on a type mismatch, and the following check turns
			// that into an exception.
			i_ResponseData     = i_BasicResponse.ChildNodes[0] as AsnSequence;
			i_SignatureAlgorithm = i_BasicResponse.ChildNodes[1] as AsnSequence;
			i_Signature			= i_BasicResponse.ChildNodes[2] as AsnBitString;

			if ((i_ResponseData == null) || (i_SignatureAlgorithm == null) || (i_Signature == null))
			{
				throw new Exception("Das erste Element in BasicResponse (ResponseData) muss vom Typ SEQUENCE, das zweite (SignatureAlgorithm) vom Typ SEQUENCE und das dritte (signature) vom Typ BIT STRING sein.");
			}


			// A fourth child must be a [0] wrapper holding exactly one SEQUENCE of certificates.
			if (i_BasicResponse.ChildNodes.Length == 4)
			{
				AsnContext certs = i_BasicResponse.ChildNodes[3] as AsnContext;
				if ((certs == null) || (certs.ChildCount != 1) || (certs.ContextNumber != 0) || !(certs.ChildNodes[0] is AsnSequence))
				{
					throw new Exception("Das Element SequenceOfCertificates ist fehlerhaft.");
				}

				i_SequenceOfCertificates = certs.ChildNodes[0] as AsnSequence;
			}

			if (i_ResponseData.ChildCount < 3)
			{
				throw new Exception("ResponseData muss mindestens 3 Elemente enthalten.");
			}

			// Index of responderID within ResponseData: 0 without a version, 1 when an explicit
			// [0] version comes first.
			int nStart = 0;

			// Tag byte 0xA0 is a constructed context [0], which at this position can only be the
			// version.
			if ((i_ResponseData.ChildNodes[0] is AsnContext) && (i_ResponseData.ChildNodes[0].Type[0] == 0xA0))
			{
				//version vorhanden
				AsnContext version = i_ResponseData.ChildNodes[0] as AsnContext;
				if ((version.ChildCount == 1) && (version.ChildNodes[0] is AsnInteger))
				{
					i_Version = version.ChildNodes[0] as AsnInteger; 
				}
				else
				{
					throw new Exception("Die Versionsangabe in ResponseData ist fehlerhaft.");
				}
				nStart++;
			}

			if (!(i_ResponseData.ChildNodes[nStart] is AsnContext) && (i_ResponseData.ChildNodes[nStart].ChildCount == 1))
			{
				throw new Exception("Das erste Element in ResponseData muss vom Typ CONTEXT sein und einen Unterknoten haben.");
			}
			i_ResponderId = i_ResponseData.ChildNodes[nStart] as AsnContext;
            // Context [1] identifies the responder by name, so its child is replaced by an
            // X509Name view; [2] carries a key hash and is only labelled.
            if (i_ResponderId.ContextNumber == 1)
            {
                i_ResponderId.ChildNodes[0] = new X509Name(i_ResponderId.ChildNodes[0]);
            }
            else if (i_ResponderId.ContextNumber == 2)
            {
                i_ResponderId.ChildNodes[0].NodeName = "KeyHash";
            }
            else
            {
                throw new Exception("Die ResponderId ist fehlerhaft. Sie muss entweder vom Typ Name oder KeyHash sein.");
            }


			if (i_ResponseData.ChildNodes[nStart + 1] is AsnGeneralizedTime)
			{
				i_ProducedAt = i_ResponseData.ChildNodes[nStart + 1] as AsnGeneralizedTime;
			}
			else
			{
				throw new Exception("Das Element ProducedAt in ResponseData muss vom Typ GENERALIZED TIME sein.");
			}

			// Example: with a version and only three children, nStart is 1 and index 3 does not
			// exist, so the responses sequence is missing.
			if (nStart + 2 >= i_ResponseData.ChildCount)
			{
				throw new Exception("Die Sequenz der SingleResponses fehlt in ResponseData.");
			}

			if (i_ResponseData.ChildNodes[nStart + 2] is AsnSequence)
			{
				i_SingleResponses = i_ResponseData.ChildNodes[nStart + 2] as AsnSequence;
			}
			else
			{
				throw new Exception("Responses ist nicht vom Typ SEQUENCE.");
			}


			//ResponseData wurde verarbeitet. Jetzt nachsehen, ob es noch eine response extension gibt
			if (i_ResponseData.ChildNodes.Length == nStart + 4)
			{
				i_ResponseExtensions = i_ResponseData.ChildNodes[nStart + 3];
			}
			else
			{
				i_ResponseExtensions = null;
			}

			// More than one trailing child after the responses is rejected.
			if (i_ResponseData.ChildCount > nStart + 4)
			{
				throw new Exception("ResponseData ist fehlerhaft. Es enhält zu viele Unterknoten.");
			}

			//jetzt SingleResponses holen
			if (i_SingleResponses.ChildNodes.Length == 0)
			{
				throw new Exception("Responses darf nicht leer sein.");
			}

			//derzeit kann nur die erste SingleResponse interpretiert werden
			AsnSequence singleResponse = this.FirstSingleResponse;

			if (singleResponse.ChildNodes.Length < 3)
			{
				throw new Exception("SingleResponse muss mindestens drei Elemente enhalten.");
			}

			//certId
			i_CertId = singleResponse.ChildNodes[0] as AsnSequence;
			if (i_CertId == null)
			{
				throw new Exception("CertId muss vom Typ SEQUENCE sein.");
			}

			//certStatus
			i_CertStatusNode = singleResponse.ChildNodes[1];

			//Defaultwert
			this.i_RevokedInfo = null;
			// Masking with 0xDF clears the constructed bit, so primitive and constructed context
			// tags both match: revoked 0xA1 becomes 0x81, while good 0x80 stays 0x80.
			switch (i_CertStatusNode.Type[0] & 0xDF)
			{
				case 0x82: //unknow
					i_CertStatus = OcspCertificateStatus.OcspCertStatusUnknow;
					break;
				case 0x81: //revoked
					i_CertStatus = OcspCertificateStatus.OcspCertRevoked;					
					i_RevokedInfo = i_CertStatusNode;					
					break;
				case 0x80: // good
					i_CertStatus = OcspCertificateStatus.OcspCertGood;
					break;
			}


			//thisUpdate
			if (singleResponse.ChildNodes[2] is AsnGeneralizedTime)
			{
				i_ThisUpdate = singleResponse.ChildNodes[2] as AsnGeneralizedTime;
			}
			else
			{
				throw new Exception("Das Element ThisUpdate muss vom Typ GENERALIZED TIME sein.");
			}

			// A fourth child tagged 0xA0 is taken as nextUpdate; any other fourth child is taken
			// as singleExtensions.
			if (singleResponse.ChildNodes.Length > 3)
			{
				if (singleResponse.ChildNodes[3].Type[0] == 0xA0)
				{
					//optional
					i_NextUpdate = singleResponse.ChildNodes[3] as AsnGeneralizedTime;
				}
				else
				{
					i_SingleExtensions = singleResponse.ChildNodes[3];
				}
			}

			// With five children the last one is taken as singleExtensions.
			if (singleResponse.ChildNodes.Length == 5)
			{
				i_SingleExtensions = singleResponse.ChildNodes[4];
			}

			//Wenn das Zertifikat gesperrt ist, sollte man mehr erfahren:
			if (RevokedInfo != null)
			{
				if (RevokedInfo.ChildNodes.Length < 1)
				{
					throw new Exception("RevokedInfo muss mindestens ein Element enthalten.");
				}
				// A first child of another type leaves RevocationTime at zero ticks.
				if (RevokedInfo.ChildNodes[0] is AsnGeneralizedTime)
				{
					this.i_RevocationTime = ((AsnGeneralizedTime)RevokedInfo.ChildNodes[0]).DateTime;
				}

				//Optional der Sperrgrund
				if (RevokedInfo.ChildNodes.Length == 2)
				{
					TLVNode rR = RevokedInfo.ChildNodes[1];
					// rR is the [0] EXPLICIT wrapper; the reason is the first content byte of the
					// ENUMERATED inside it.
					i_RevocationReason = (CRLReason)rR.ChildNodes[0].Value[0];
				}
			}
		}

		/// <summary>
		/// These fields are filled by SetChildNodes from the BasicResponse and stay null when
		/// parsing stopped earlier.
		/// </summary>
		AsnSequence i_ResponseData;
		AsnSequence i_SignatureAlgorithm;
		AsnBitString i_Signature;

		AsnSequence i_SequenceOfCertificates;

		/// <summary>
		/// Set only when ResponseData begins with an explicit version.
		/// </summary>
		AsnInteger i_Version;
		AsnContext i_ResponderId;

		AsnGeneralizedTime i_ProducedAt;

		AsnSequence i_SingleResponses;

		/// <summary>
		/// Optional trailing child of ResponseData; null when absent.
		/// </summary>
		TLVNode i_ResponseExtensions;

		AsnSequence i_CertId;
		TLVNode		i_CertStatusNode;
		AsnGeneralizedTime i_ThisUpdate;
		AsnGeneralizedTime i_NextUpdate;

		TLVNode i_SingleExtensions;

		TLVNode i_RevokedInfo;
		#endregion
	}
}
