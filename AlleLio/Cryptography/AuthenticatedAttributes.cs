/*
 * Represents the authenticated (signed) attributes of a CMS signer as a context-tagged ASN.1 node
 * whose children are AsnAttribute objects kept in i_Attributes. GetChildNodes and SetChildNodes
 * bind the base node's children to that array. Every typed accessor finds its attribute by
 * scanning the array with GetAttributeByOid, so accessors throw or report absence until the array
 * is filled. The default constructor builds content type, signing time and an empty message
 * digest, and the Add methods append further attributes. The two digest properties hash the node's
 * encoding after rewriting its leading tag byte to the SET tag 0x31.
 */
using System;
using System.Linq;
using System.Text;

namespace AlleLio.Cryptography
{
    [Serializable()]
    public class AuthenticatedAttributes : AsnContext
    {
        /// <summary>
        /// Backing store for the attribute children; null until children are set or an Add method
        /// runs, and searched in order, so the first attribute with a given OID wins every lookup.
        /// </summary>
        private AsnAttribute[] i_Attributes;

        public AuthenticatedAttributes()
        {
            // 160 is 0xA0, the context-specific constructed tag [0] under which these attributes
            // sit inside a signer info.
            this.SetType((byte)160);

            AsnAttribute contentType = new AsnAttribute();
            contentType.Oid = new AsnObjectIdentifier("1.2.840.113549.1.9.3"); //content type
            // Each attribute value is a SET; here its single element is the OID for plain data
            // content.
            AsnSet attributeValueSet = new AsnSet(new TLVNode[] { new AsnObjectIdentifier("1.2.840.113549.1.7.1") }); //data
            contentType.AttributeValue = attributeValueSet;

            AsnAttribute signingTime = new AsnAttribute();
            signingTime.Oid = new AsnObjectIdentifier("1.2.840.113549.1.9.5"); //signingTime
            // The time comes from the local clock when this object is constructed, not when the
            // signature is made, and is stored as UTCTime.
            AsnSet signingTimeValueSet = new AsnSet(new TLVNode[] { new AsnUtcTime(DateTime.Now) });
            signingTime.AttributeValue = signingTimeValueSet;

            AsnAttribute messageDigest = new AsnAttribute();
            messageDigest.Oid = new AsnObjectIdentifier("1.2.840.113549.1.9.4"); //MessageDigest
            // The digest starts as an empty OCTET STRING; the caller must fill it through
            // MessageDigest before the attributes are hashed or encoded.
            AsnSet messageDigestValueSet = new AsnSet(new TLVNode[] { new AsnOctetString() });
            messageDigest.AttributeValue = messageDigestValueSet;

            // All three attributes replace any existing children in one assignment, in this fixed
            // order.
            this.ChildNodes = new AsnAttribute[] { contentType, signingTime, messageDigest };
        }

        public AuthenticatedAttributes(TLVNode node) : base(node)
        {

        }

        public bool MessageDigestExists
        {
            get
            {
                if (this.GetAttributeByOid("1.2.840.113549.1.9.4") == null)//MessageDigest
                {
                    return false;
                }

                return true;
            }
        }

        public byte[] MessageDigest
        {
            get
            {
                AsnAttribute messageDigestAttribute = this.GetAttributeByOid("1.2.840.113549.1.9.4");

                if (messageDigestAttribute == null)
                {
                    throw new Exception("The MessageDigest attribute does not exists.");
                }

                // Child 0 of an attribute is its OID and child 1 its value SET; this returns the
                // raw bytes of the first element of that set.
                return messageDigestAttribute.ChildNodes[1].ChildNodes[0].Value;
            }
            set
            {
                AsnAttribute messageDigestAttribute = this.GetAttributeByOid("1.2.840.113549.1.9.4");

                if (messageDigestAttribute == null)
                {
                    throw new Exception("The MessageDigest attribute does not exists.");
                }

                // Writes into the existing first value node instead of creating a new one, so the
                // node stays an OCTET STRING.
                messageDigestAttribute.ChildNodes[1].ChildNodes[0].Value = value;
            }
        }

        public byte[] SignRestriction
        {
            get
            {
                AsnAttribute signatureRestrictionAttribute = this.GetAttributeByOid("1.3.36.8.3.8");

                if (signatureRestrictionAttribute == null)
                {
                    throw new Exception("The SignRestriction attribute does not exist.");
                }

                // Same layout as MessageDigest: the bytes of the first element of the value set,
                // which AddSignRestriction creates as a UTF8String.
                return signatureRestrictionAttribute.ChildNodes[1].ChildNodes[0].Value;
            }
            set
            {
                AsnAttribute signatureRestrictionAttribute = this.GetAttributeByOid("1.3.36.8.3.8");

                if (signatureRestrictionAttribute == null)
                {
                    throw new Exception("The SignRestriction attribute does not exist.");
                }

                signatureRestrictionAttribute.ChildNodes[1].ChildNodes[0].Value = value;
            }
        }

        /// <summary>
        /// Appends a new attribute carrying the text as a UTF8String and returns it; calling twice
        /// adds two attributes, and the getters then see only the first.
        /// </summary>
        public AsnAttribute AddSignRestriction(string restrictionText)      //1.3.36.8.3.8
        {
            AsnAttribute signatureRestrictionAttribute = new AsnAttribute();
            signatureRestrictionAttribute.Oid = new AsnObjectIdentifier("1.3.36.8.3.8"); //Signature Restriction
            AsnSet attributeValueSet = new AsnSet(new TLVNode[] { new AsnUtf8String(restrictionText) });
            signatureRestrictionAttribute.AttributeValue = attributeValueSet;

            System.Collections.ArrayList list;

            // A null or empty array starts a new list, so the first Add also works on a node that
            // has no children yet.
            if (i_Attributes != null && i_Attributes.Length > 0)
            {
                list = new System.Collections.ArrayList(i_Attributes);
            }
            else
            {
                list = new System.Collections.ArrayList();
            }

            list.Add(signatureRestrictionAttribute);

            i_Attributes = list.ToArray(typeof(AsnAttribute)) as AsnAttribute[];

            return signatureRestrictionAttribute;
        }

        public AsnAttribute AddSigningFor(string nameOrId) //1.3.36.8.3.2
        {
            AsnAttribute signinForAttribute = new AsnAttribute();
            signinForAttribute.Oid = new AsnObjectIdentifier("1.3.36.8.3.2"); //signing for

            X509Name seqNode = new X509Name();
            seqNode.AddAttribute("2.5.4.65");
            byte[] DN = System.Text.Encoding.UTF8.GetBytes(nameOrId);
            seqNode.Pseudonym.DistinguishedValue = new AsnUtf8String(DN);

            // The name is nested in AsnContext nodes numbered 4 and then 3 and wrapped in a
            // SEQUENCE, which becomes the single element of the attribute's value SET.
            TLVNode context4 = new AsnContext(seqNode, 4);
            TLVNode seq = new AsnSequence(new TLVNode[] { new AsnContext(context4, 3) });

            AsnSet attributeValueSet = new AsnSet(new TLVNode[] { seq });
            signinForAttribute.AttributeValue = attributeValueSet;

            System.Collections.ArrayList list;

            if (i_Attributes != null && i_Attributes.Length > 0)
            {
                list = new System.Collections.ArrayList(i_Attributes);
            }
            else
            {
                list = new System.Collections.ArrayList();
            }

            list.Add(signinForAttribute);

            i_Attributes = list.ToArray(typeof(AsnAttribute)) as AsnAttribute[];

            return signinForAttribute;
        }

        public bool SigningTimeExists
        {
            get
            {
                if (this.GetAttributeByOid("1.2.840.113549.1.9.5") == null)//SigningTime
                {
                    return false;
                }

                return true;
            }
        }

        public DateTime SigningTime
        {
            get
            {
                AsnAttribute attribute = this.GetAttributeByOid("1.2.840.113549.1.9.5");

                if (attribute == null)
                {
                    throw new Exception("SigningTime attribute does not exists.");
                }

                // A signing time attribute must carry exactly one value; zero or several values
                // make the getter throw.
                if (attribute.AttributeValue.ChildCount != 1)
                {
                    throw new Exception("Das Attribut SigningTime ist fehlerhaft.");
                }

                // Both UTCTime and GeneralizedTime are accepted when reading, but the setter below
                // always writes UTCTime.
                if (attribute.AttributeValue.ChildNodes[0] is AsnUtcTime)
                {
                    return ((AsnUtcTime)(attribute.AttributeValue.ChildNodes[0])).DateTime;
                }
                else if (attribute.AttributeValue.ChildNodes[0] is AsnGeneralizedTime)
                {
                    return ((AsnGeneralizedTime)(attribute.AttributeValue.ChildNodes[0])).DateTime;
                }
                else
                {
                    throw new Exception("SigningTime attribute is not valid.");
                }
            }
            set
            {
                AsnAttribute attribute = this.GetAttributeByOid("1.2.840.113549.1.9.5");

                if (attribute == null)
                {
                    throw new Exception("SigningTime attribute does not exists.");
                }

                // Replaces the first value node outright, so an attribute that held a
                // GeneralizedTime becomes UTCTime; the value count is not checked here.
                attribute.ChildNodes[1].ChildNodes[0] = new AsnUtcTime(value);
            }
        }

        /// <summary>
        /// Returns the backing array itself, so changes to its elements affect this node; the
        /// result may be null.
        /// </summary>
        public AsnAttribute[] GetAttributes()
        {
            return i_Attributes;
        }

        public AsnAttribute GetAttributeByOid(string oidString)
        {
            // A null or empty list yields null rather than throwing, which the Exists properties
            // rely on.
            if (i_Attributes == null || i_Attributes.Length == 0)
            {
                return null;
            }

            foreach (AsnAttribute attr in i_Attributes)
            {
                // Each attribute's first child is reread as an object identifier so its dotted
                // string can be compared with the requested one; for example
                // "1.2.840.113549.1.9.4" matches the message digest attribute.
                AsnObjectIdentifier oid = new AsnObjectIdentifier(attr.ChildNodes[0]);

                string currentOidString = oid.OidString;
                string desc = oid.OidDescription;

                int comparison = currentOidString.CompareTo(oidString);

                if (comparison == 0)
                {
                    return attr;
                }
            }

            return null;
        }

        protected override TLVNode[] GetChildNodes()
        {
            return i_Attributes;
        }

        /// <summary>
        /// Rebuilds i_Attributes from parsed nodes in their order; a null array leaves the current
        /// attributes untouched.
        /// </summary>
        protected override void SetChildNodes(TLVNode[] nodes)
        {
            try
            {
                if (nodes != null)
                {
                    i_Attributes = new AsnAttribute[nodes.Length];

                    for (int i = 0; i < nodes.Length; i++)
                    {
                        i_Attributes[i] = AsnAttribute.Create(nodes[i]);
                    }
                }
            }
            catch
            {
                // Any exception from AsnAttribute.Create surfaces as this single exception,
                // without the original attached as inner exception.
                throw new Exception("Mindestens ein Unterknoten der AuthenticatedAttributes ist ungültig.");
            }
        }

        public override bool Valid
        {
            get
            {
                return base.Valid;
            }
        }

        public byte[] Sha1HashToDigest
        {
            get
            {
                System.Security.Cryptography.SHA1Managed hash = new System.Security.Cryptography.SHA1Managed();
                byte[] buffer = this.Binary;
                // The [0] tag byte is replaced by 0x31, the universal SET tag, because the
                // signature covers the attributes encoded as a SET; an encoding starting A0 is
                // hashed as if it started 31, with all later bytes unchanged.
                buffer[0] = 0x31;
                byte[] v = hash.ComputeHash(buffer);
                return v;
            }
        }

        public byte[] HashToDigest
        {
            get
            {
                XiHashAlgorithm hash = new XiHashAlgorithm();
                byte[] buffer = this.Binary;
                // Same tag rewrite as Sha1HashToDigest, but the bytes go through XiHashAlgorithm
                // instead of SHA-1.
                buffer[0] = 0x31;
                byte[] toHash = hash.ComputeHash(buffer);
                return toHash;
            }
        }
    }
}
