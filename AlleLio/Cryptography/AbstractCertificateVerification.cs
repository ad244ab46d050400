/*
 * Verifies one X.509 certificate by finding and verifying its issuer, checking the issuer's
 * signature on it, and checking validity period, extensions, path length and OCSP status, then
 * turns the findings into localized error and warning strings. Most results are computed on first
 * read and cached in pairs of value and flag fields, so reading properties is what drives the
 * work. The issuer search wraps each candidate in a VerifiedCertificate with this object as
 * parent, so checks recurse up the chain, bounded by CertificateInPath and a depth limit. Derived
 * classes supply trust, self-signed root detection and the Errors and Warnings arrays that the
 * status and chain properties read.
 */
using System;
using System.Collections;
using AlleLio.Cryptography.OcspGeneration;
using AlleLio.Cryptography.X509;
using System.Text;
using System.Resources;
using Org.BouncyCastle.Math;
using System.Reflection;

namespace AlleLio.Cryptography
{
   

	/// <summary>
	/// Implements both certificate interfaces by forwarding certificate data to i_Certificate and
	/// adding the verification results on top.
	/// </summary>
	public abstract class AbstractCertificateVerification : IVerifiedCertificate, IVerifiableCertificate
	{
		/// <summary>
		/// The certificate under verification; the first constructor does not assign it, yet almost
		/// every property dereferences it.
		/// </summary>
		protected IVerifiableCertificate      i_Certificate;
		/// <summary>
		/// When set, issuer, OCSP response, location and verification time come from this stored
		/// result instead of being searched, fetched or computed.
		/// </summary>
		protected IStoredSignerVerification   i_StoredSignerVerification;
		protected bool                        i_IsEECertificate;
		/// <summary>
		/// Certificates carried with the signature; searched first for issuer candidates and handed
		/// on to every issuer VerifiedCertificate.
		/// </summary>
		protected IVerifiablePKICertificate[] i_SignatureCertificates;
		/// <summary>
		/// The certificate one step down the chain that created this object as an issuer candidate;
		/// CertificateInPath follows these links.
		/// </summary>
		protected IVerifiedCertificate        i_ParentCertificate;
		/// <summary>
		/// When non-null, OCSP lookups are suppressed for this verification and
		/// AuthenticationStatus reports OCSPLoop.
		/// </summary>
		protected IVerifiedCertificate        i_OcspCertificate;
		
		protected static ResourceManager      i_Resources;
		
	    /// <summary>
	    /// Count of non-self-issued CA certificates below this one, handed up to each issuer
	    /// through newAmount.
	    /// </summary>
	    private PathLenValue                  i_AmountOfCAsBelow;
	    /// <summary>
	    /// Cached result of CandidateIssuers; also stays null when the depth limit stops the
	    /// search.
	    /// </summary>
	    private VerifiedCertificate[]         i_VerifiedIssuerCandidates;
	    private VerifiedCertificate           i_VerifiedIssuer;
	    /// <summary>
	    /// Makes getVerifiedIssuer run only once, even when it throws.
	    /// </summary>
	    private bool                          i_GotVerfiedIssuer;
	    /// <summary>
	    /// Set when a candidate uses a key algorithm that getAlgorithmTypeSupported rejects; such
	    /// candidates are skipped, not verified.
	    /// </summary>
	    private bool                          i_UnknownAlgorithmInIssuerCandidates;

	    private LocationEnum                  i_Location;

	    private bool                          i_IsInValidityPeriod;
	    /// <summary>
	    /// Explicit evaluation time; DateTime.MinValue means none was given, so
	    /// VerificationDateTime falls back to other sources.
	    /// </summary>
	    private DateTime                      i_ValidityDateTime;
	    private bool                          i_EvaluatedVaildityInPeriod;

	    private BoolUnknown                   i_HashOK;
	    /// <summary>
	    /// Serves both as the done flag of HashOK and as a switch: while it is true, getHashOK
	    /// records no errors or warnings.
	    /// </summary>
	    private bool                          i_GotHashOK;

	    /// <summary>
	    /// Set before the lookup starts, so the OCSP response is fetched at most once, whether it
	    /// succeeds or not.
	    /// </summary>
	    private bool                          i_GotOCSPResponse;
	    private VerifiedOCSPResponse          i_VerifiedOCSPResponse;

	    private OverallStatusEnum             i_CertificateStatus;

	    protected string                      i_ErrorWord        = "Fehler";
	    private bool                          i_ErrorsProcessed;
	    /// <summary>
	    /// Filled by getHashOK, GetErrors and GetWarnings; the string and text properties only read
	    /// what has been collected so far.
	    /// </summary>
	    protected ArrayList                   i_Errors           = new ArrayList();
	    protected string                      i_WarningWord      = "Warnung";
	    private bool                          i_WarningsProcessed;
	    protected ArrayList                   i_Warnings         = new ArrayList();
	    /// <summary>
	    /// Joins messages in getStoredErrorOrWarningString and splits them again in
	    /// getErrorsOrWarnings.
	    /// </summary>
	    private char                          separator          = '|';
	    private string                        i_ErrorWarningText = string.Empty;

	    private IShowVerifyProgress           i_VerifyProgressControl;

	    public abstract bool IsTrusted { get; }
	    public abstract string[] Errors { get; }
	    public abstract string[] Warnings { get; }
	    public abstract bool IsSelfSignedRoot { get; }

	    static AbstractCertificateVerification()
	    {
	      // Error and warning texts are looked up by key from the AlleLio.SmallCsp resources
	      // embedded in this assembly.
	      i_Resources = new ResourceManager("AlleLio.SmallCsp", Assembly.GetExecutingAssembly());
	    }


	    #region IVerifiedCertificate Members

	    /// <summary>
	    /// The members of this region only forward to i_Certificate and compute nothing themselves.
	    /// </summary>
	    public X509Name IssuerName
	    {
	      get{return i_Certificate.IssuerName;}
	    }

	    public bool IsRoot
	    {
	      get{return i_Certificate.IsRoot;}
	    }

	    public DateTime ValidNotBefore
	    {
	      get{return i_Certificate.ValidNotBefore;}
	    }

	    public AsnBitString CertificateSignature
	    {
	      get{return i_Certificate.CertificateSignature;}
	    }

	    public string HttpOcspUrl
	    {
	      get{return i_Certificate.HttpOcspUrl;}
	    }

	    public bool HasCrlDistributionPoint
	    {
	      get{return i_Certificate.HasCrlDistributionPoint;}
	    }

	    public AsnInteger SerialNumber
	    {
	      get{return i_Certificate.SerialNumber;}
	    }

	    public Extensions Extensions
	    {
	      get{return i_Certificate.Extensions;}
	    }

	    public bool IsCa
	    {
	      get{return i_Certificate.IsCa;}
	    }

	    public DateTime ValidNotAfter
	    {
	      get{return i_Certificate.ValidNotAfter;}
	    }

	    public AsnSequence UnsignedCertificate
	    {
	      get{return i_Certificate.UnsignedCertificate;}
	    }

	    public TLVNode IssuerUniqueIdentifier
	    {
	      get{return i_Certificate.IssuerUniqueIdentifier;}
	    }

	    public TLVNode SubjectUniqueIdentifier
	    {
	      get{return i_Certificate.SubjectUniqueIdentifier;}
	    }

	    public AsnSequence AlgorithmIdentifier
	    {
	      get{return i_Certificate.AlgorithmIdentifier;}
	    }

	    public bool QualifiedCertificateCompliance
	    {
	      get{return i_Certificate.QualifiedCertificateCompliance;}
	    }		

	    public byte[] Binary
	    {
	      get{return i_Certificate.Binary;}
	    }

	    public TLVNode ASNCertificate
	    {  
	      get{return i_Certificate.ASNCertificate;}
	    }

	    public X509Name SubjectName
	    {
	      get{return i_Certificate.SubjectName;}
	    }

	    #endregion
	    #region IVerifiableCertificate Members

	    /// <summary>
	    /// Builds the verification from a stored result; storedSignerVerification must not be null
	    /// because its Location is read here, and a null pathlenBelow becomes 0.
	    /// </summary>
	    public AbstractCertificateVerification(IStoredSignerVerification storedSignerVerification,
	                                           bool                      isEECertificate,
	                                           IVerifiablePKICertificate[] signatureCertificates,
	                                           DateTime                  validityDateTime,
	                                           PathLenValue              pathlenBelow,
	                                           IVerifiedCertificate      parentCertificate,
	                                           IVerifiedCertificate      ocspCertificate)
	    {
	      i_StoredSignerVerification = storedSignerVerification;
	      i_SignatureCertificates    = signatureCertificates;
	      i_IsEECertificate          = isEECertificate;
	      i_Location                 = storedSignerVerification.Location;
	      i_ValidityDateTime         = validityDateTime;
	      i_AmountOfCAsBelow         = pathlenBelow;
	      if (i_AmountOfCAsBelow == null)
	      {
	          i_AmountOfCAsBelow = new PathLenValue(0);
	      }
	      i_ParentCertificate        = parentCertificate;
          i_OcspCertificate          = ocspCertificate;
	    }

      /// <summary>
      /// Builds the verification directly from a certificate; a null path length is kept here and
      /// only turned into 0 by AmountOfCAsBelow.
      /// </summary>
      public AbstractCertificateVerification(IVerifiableCertificate      certificate,
                                             bool                        isEECertificate,
                                             LocationEnum                location,
                                             IVerifiablePKICertificate[] signatureCertificates,
                                             DateTime                    l_ValidityDateTime, 
                                             PathLenValue                l_PathlenBelow,
                                             IVerifiedCertificate        parentCertificate,
                                             IVerifiedCertificate        ocspCertificate)
	    {
	      i_Certificate             = certificate;
	      i_SignatureCertificates   = signatureCertificates;
	      i_IsEECertificate         = isEECertificate;
	      i_Location                = location;
	      i_ValidityDateTime        = l_ValidityDateTime;
	      i_AmountOfCAsBelow        = l_PathlenBelow;
	      i_ParentCertificate       = parentCertificate;
          i_OcspCertificate         = ocspCertificate;
	    }

      public PathLenValue AmountOfCAsBelow
	    {
	        get
	        {
	            // Replaces a null count with 0 on first read, so later reads and newAmount never
	            // see null.
	            if (i_AmountOfCAsBelow == null)
	            {
	                i_AmountOfCAsBelow = new PathLenValue(0);
	            }
	            return i_AmountOfCAsBelow;
	        }
	    }

	    /// <summary>
	    /// Walks down the parent links and returns true when checkCertificate has the same ASN.1
	    /// structure as this certificate or any certificate below it; CheckAddIssuerCandidate uses
	    /// this to drop candidates that would close a loop.
	    /// </summary>
	    public bool CertificateInPath(IVerifiableCertificate checkCertificate)
	    {
	      if (this.ASNCertificate.Equals(checkCertificate.ASNCertificate))
	      { 
		      return true;
	      }
	      if (i_ParentCertificate == null)
	      {
	        return false;
	      }
	      return i_ParentCertificate.CertificateInPath(checkCertificate);
	    }

        /// <summary>
        /// The argument is not inspected: the result is true exactly when an OCSP certificate was
        /// passed in, which makes getOcspResponse return null and AuthenticationStatus report
        /// OCSPLoop.
        /// </summary>
        public bool CertificateOcspRequested(IVerifiableCertificate checkCertificate)
        {
            if (i_OcspCertificate == null)
                return false;
            return true;
        }


        public bool IsEECertificate
	    {
  	    get{return i_IsEECertificate;}
	    }

      /// <summary>Returns a string representation of the object.</summary>
      /// <returns>A string representation of the object.</returns>
      public override string ToString()
      {
        return i_Certificate.ToString();
      }

      public IVerifiableCertificate VerifiableCertificate
	    {
	  	  get{return i_Certificate;}
	    }
      #endregion
	             
      #region AllowedPathLength
	    // the allowed path length is the minimum of
	    //  - the path length constraint read from the certificate (if there is one)
	    //  - the path length of the issuer - 1
      private PathLenValue newAmount
      {
      	get
      	{
          // End-entity and self-issued certificates do not raise the count handed to their issuer,
          // while any other CA adds one; an end-entity at 0 gives its issuer 0, and that CA gives
          // its own issuer 1.
          if (i_IsEECertificate || SelfIssued)
          {
            return new PathLenValue(AmountOfCAsBelow.Amount);
          }
          return new PathLenValue(AmountOfCAsBelow.Amount+1);
        }
      }
      /// <summary>
      /// Path length taken from this certificate's basicConstraints: Unlimited when there are no
      /// extensions, no basicConstraints, a negative value or an unset field, otherwise Limited
      /// with the stated value.
      /// </summary>
      private PathLenValue BasicConstraintsPathelen
	    {
		    get
        {
          PathLenValue returnVal;
          try
          {
		        if (i_Certificate.Extensions == null || i_Certificate.Extensions.BasicConstraints == null)
		        {
			        returnVal = new PathLenValue(PathLenValue.PathLenValueEnum.Unlimited);
		        }
          else
          {
            try
            {
              // Reading an absent constraint throws FieldNotSetException, which the catch below
              // also maps to Unlimited.
              int value = (int)i_Certificate.Extensions.BasicConstraints.PathLengthConstraint;
              if (value < 0)
              {
        	      returnVal = new PathLenValue(PathLenValue.PathLenValueEnum.Unlimited);
              }
              else
              {
                returnVal = new PathLenValue(value); 
              }
            }
            catch (FieldNotSetException)
            {
              returnVal = new PathLenValue(PathLenValue.PathLenValueEnum.Unlimited); 
            }
          }
        }
        catch (FieldNotSetException)
        {
          returnVal = new PathLenValue(PathLenValue.PathLenValueEnum.Unlimited);
        }

        return returnVal;			
			}
	    }

	    /// <summary>
	    /// Allowance inherited from the issuer: Unlimited when no issuer was found or this is a
	    /// self-signed root, otherwise the issuer's AllowedPathLength, which recurses up the chain
	    /// and can start the issuer search.
	    /// </summary>
	    private PathLenValue IssuerPathlen
	    {
	    get
        {
          PathLenValue returnVal;

          if (VerifiedIssuer == null)
          {
       	    returnVal = new PathLenValue(PathLenValue.PathLenValueEnum.Unlimited);
          }
          else 
          {
            if (IsSelfSignedRoot)
            {
       	      returnVal = new PathLenValue(PathLenValue.PathLenValueEnum.Unlimited);
            }
            else
            {
              returnVal = VerifiedIssuer.AllowedPathLength;
            }
          }
          return returnVal;
	      } 
	    }

      public PathLenValue AllowedPathLength
	    {
	      get 
        {            
          // Following the rule above, a non-self-issued certificate uses up one step of its
          // issuer's allowance; an issuer allowing 2 and a basicConstraints value of 5 give min(5,
          // 1) = 1.
          return PathLenValue.Min(BasicConstraintsPathelen, IssuerPathlen.Add(this.SelfIssued?0:-1));
        }
	    }
      #endregion
	      
	    public PathLengthStatusEnum PathLengthStatus
	    {
	      get
	      {
          // End-entity certificates are never limited by path length.
          if (i_IsEECertificate) 
          {
            return PathLengthStatusEnum.Ok;
          }
          if (IssuerPathlen.Status == PathLenValue.PathLenValueEnum.Limited)
          {
            // A non-self-issued CA under an issuer whose limited allowance is already 0 arrives at
            // -1 and fails; self-issued CAs subtract nothing.
            if (0 > IssuerPathlen.Add(this.SelfIssued?0:-1).Amount)
            {
              return PathLengthStatusEnum.NotOk;
            }
          }
          return PathLengthStatusEnum.Ok;
        }
      }

      public bool SelfIssued
      {
      	// Compares issuer and subject names only; no signature is checked here.
      	get{return IssuerName.Equals(SubjectName);}
      }
      public VerifiedCertificate[] CandidateIssuers
      {
        get
        {
          i_UnknownAlgorithmInIssuerCandidates = false;
          if (i_VerifiedIssuerCandidates == null)
          {
            // Once more than 8 CAs lie below, the search stops and returns null instead of an
            // empty array, which bounds the recursion up the chain.
            if (i_AmountOfCAsBelow != null && i_AmountOfCAsBelow.Amount > 8)
              { i_VerifiedIssuerCandidates = null; return i_VerifiedIssuerCandidates;}
            ArrayList israpdCertificateList = new ArrayList();
            // Certificates from the signature come first, and only those whose subject name equals
            // this certificate's issuer name.
            if (i_SignatureCertificates != null)
            {
              foreach (IVerifiablePKICertificate cert in i_SignatureCertificates) 
              {
                if (cert.SubjectName.Equals(i_Certificate.IssuerName))
                {
                  CheckAddIssuerCandidate(cert, israpdCertificateList);
                }
              }
            }
            // Store certificates for the same issuer name follow; copies of certificates already
            // added are dropped by CheckAddIssuerCandidate.
            Certificate[] IssuerCandidates = CertificateStore.GetCertificates(i_Certificate.IssuerName, true);
            if (IssuerCandidates != null)
            {
              foreach (Certificate cert in IssuerCandidates)
                CheckAddIssuerCandidate(cert, israpdCertificateList);
            }
            i_VerifiedIssuerCandidates = israpdCertificateList.ToArray(typeof(VerifiedCertificate)) as VerifiedCertificate[];
          }
          return i_VerifiedIssuerCandidates;
        }
      }
  
      /// <summary>
      /// Two certificates count as the same when their ASN.1 structures are equal.
      /// </summary>
      private bool ContainedIn(IVerifiablePKICertificate cert, ArrayList list)
      {
        foreach (object o in list)
        {
          if (((IVerifiablePKICertificate)o).ASNCertificate.Equals(cert.ASNCertificate))
          {
            return true;
          }
        }
        return false;
      }

      /// <summary>
      /// Filters a candidate in this order: null list, duplicate, unsupported key algorithm (which
      /// sets the flag), already present below in the chain, then a signature check of this
      /// certificate against the candidate's key; only an OK result adds it.
      /// </summary>
      private void CheckAddIssuerCandidate(IVerifiablePKICertificate issuerCandidate, ArrayList list)
      {
        if (list == null)
          return;
        if (this.ContainedIn(issuerCandidate, list))
          return;
        if (!getAlgorithmTypeSupported(getAlgorithmType(issuerCandidate.SubjectPublicKeyInfo)))
        {
          i_UnknownAlgorithmInIssuerCandidates = true;
          return;
        }
        if (CertificateInPath(issuerCandidate != null ? issuerCandidate : null))
          return;

        // i_GotHashOK is forced to true during the check so a failing candidate records no message
        // on this certificate, and restored in finally so HashOK still computes this certificate's
        // own result later.
        bool gotHashOK = i_GotHashOK;
        BoolUnknown candidateHashOK;
        i_GotHashOK = true;
        try
        {
          candidateHashOK = getHashOK(i_Certificate, issuerCandidate.SubjectPublicKeyInfo);
        }
        finally
        {
          i_GotHashOK = gotHashOK;
        }
        if ((candidateHashOK == BoolUnknown.OK))
        {
          // The wrapper gets this object as parent, the count from newAmount and this
          // certificate's NotBefore as its evaluation time; its location is always the
          // certificate-store value, even for certificates from the signature.
          list.Add(new VerifiedCertificate(issuerCandidate, false, LocationEnum.MicrosoftCertificateStore, i_SignatureCertificates, i_Certificate.ValidNotBefore, newAmount, this, i_OcspCertificate));
        }
      }
  
      /// <summary>
      /// Finds the issuer once: with a stored result it rebuilds the issuer from the stored issuer
      /// verification, otherwise it chooses among CandidateIssuers.
      /// </summary>
      private void getVerifiedIssuer()
      {
        if (i_GotVerfiedIssuer)
          return;
        // Set before the work, so a failed search is not repeated on the next read.
        i_GotVerfiedIssuer = true;
        try
        {
          if (i_StoredSignerVerification != null)
          {
            if (i_StoredSignerVerification.StoredIssuerVerification != null)
            {
              i_VerifiedIssuer = new VerifiedCertificate(i_StoredSignerVerification.StoredIssuerVerification, false, i_SignatureCertificates, i_Certificate.ValidNotBefore, newAmount, this, i_OcspCertificate);
            }
            else
            {
              i_VerifiedIssuer = null;
            }
            if (i_VerifyProgressControl != null)
            {
              // Moves progress halfway toward Total; for example Total 100 and SoFar 40 give 70.
              i_VerifyProgressControl.ShowVerifyProgress(i_VerifyProgressControl.Total, i_VerifyProgressControl.SoFar + (i_VerifyProgressControl.Total-i_VerifyProgressControl.SoFar)/2);
            }
          }
          else
          {
            // A self-signed root has no separate issuer, so none is searched.
            if (this.IsSelfSignedRoot)
            {
              i_VerifiedIssuer = null;
            }
            else
            {
              foreach (VerifiedCertificate verifiedCertificate in this.CandidateIssuers)
              {
                if (i_VerifyProgressControl != null)
                {
                  verifiedCertificate.Verify(i_VerifyProgressControl);
                  i_VerifyProgressControl.ShowVerifyProgress(i_VerifyProgressControl.Total, i_VerifyProgressControl.SoFar + (i_VerifyProgressControl.Total - i_VerifyProgressControl.SoFar) / 2);
                }
                // Keeps the candidate whose CertificateStatus has the lower enum value and stops
                // at the first candidate whose status is OK.
                if (i_VerifiedIssuer == null)
                  i_VerifiedIssuer = verifiedCertificate;
                else if (verifiedCertificate.CertificateStatus < i_VerifiedIssuer.CertificateStatus)
                  i_VerifiedIssuer = verifiedCertificate;

                if (i_VerifiedIssuer.CertificateStatus == OverallStatusEnum.OK)
                  break;
              }
            }
          }
        }
        catch (Exception ex)
        {
          // Any failure, including one from verifying a candidate, is rethrown with the
          // NoVerifiedIssuer resource text and the original as inner exception.
          throw new Exception(i_Resources.GetString("AbstractCertificateVerification.NoVerifiedIssuer"), ex);
        }
      }

	    /// <summary>
	    /// Reading this can start the whole issuer search, including the nested verification of
	    /// each candidate.
	    /// </summary>
	    public VerifiedCertificate VerifiedIssuer
	    {
	  	  
        get 
	      {
 		      this.getVerifiedIssuer();
          return i_VerifiedIssuer;
	      }
	    }

      public bool UnknownAlgorithmInIssuerCandidates
      {
        get
        {
          // Runs the issuer search first so the flag is filled in; the flag is only reported while
          // the chain is still incomplete.
          getVerifiedIssuer(); 
          return i_UnknownAlgorithmInIssuerCandidates && !VerificationChainComplete;
        }
      }
      #region Location
 
      public LocationEnum Location
      {
	      get
        {
          // A stored result's location takes precedence over the one given to the constructor.
          if (i_StoredSignerVerification != null)
          {
            return i_StoredSignerVerification.Location;
          }
          return i_Location;
        }
      }

      public DateTime VerificationDateTime
      {
      	get
      	{
      		// Evaluation time is chosen in order: explicit validity time, stored verification
      		// time, the OCSP producedAt time, then the current time.
      		if (i_ValidityDateTime != DateTime.MinValue)
      			return i_ValidityDateTime;
      		// This read can trigger the OCSP lookup even when the stored time is what gets
      		// returned.
      		VerifiedOCSPResponse myOCSPResponse = VerifiedOCSPResponse;
      		if (i_StoredSignerVerification != null)
      		{
              return i_StoredSignerVerification.VerficationDateTime;
      		} 
      		else if (myOCSPResponse != null)
      			  return myOCSPResponse.ProducedAt.DateTime;
      
      		return DateTime.Now;
      	}
      }
      #endregion

	    protected bool isInValidityPeriod
	    {
        get
        {
          // Evaluated once on first read and cached afterwards.
          if (!i_EvaluatedVaildityInPeriod)
          {
            evaluateValidityInPeriod();
            i_EvaluatedVaildityInPeriod = true;
          }
          return i_IsInValidityPeriod;
        }
      }

      public bool IsInValidityPeriod
      {
      	get
      	{
      		return isInValidityPeriod;
      	}
      }

      private void evaluateValidityInPeriod()
      {
        DateTime evaluationTime = this.VerificationDateTime;
        // Both bounds are inclusive, so a certificate whose NotAfter equals the evaluation time is
        // still inside its period.
        i_IsInValidityPeriod =  i_Certificate.ValidNotBefore <= evaluationTime && i_Certificate.ValidNotAfter >= evaluationTime;
      }
	    private string getAlgorithmType(AsnSequence l_PublicKeyInfo)
      {
        // The first child of SubjectPublicKeyInfo is the AlgorithmIdentifier, and its first child
        // is the key algorithm OID.
        AsnObjectIdentifier oid = new AsnObjectIdentifier(l_PublicKeyInfo.ChildNodes[0].ChildNodes[0]);
        return oid.OidString;
      }
	    public bool getAlgorithmTypeSupported(string l_AlgorithmType)
      {
        // Only the two OIDs that getHashOK routes to RsaProvider and DsaProvider are accepted; any
        // other key algorithm counts as unsupported.
        return ((l_AlgorithmType.CompareTo("1.2.840.113549.1.1.1") == 0) || 
                (l_AlgorithmType.CompareTo("1.2.840.10040.4.1")    == 0));
      }

      /// <summary>
      /// Checks whether l_Certificate's signature verifies under the key in l_PublicKeyInfo; a null
      /// input gives Unknown, and while i_GotHashOK is false the findings are also recorded as
      /// errors or warnings.
      /// </summary>
      protected BoolUnknown getHashOK(IVerifiableCertificate l_Certificate, AsnSequence l_PublicKeyInfo)
	    {
        byte[] decryptedSignature = new byte[0];
        if (l_Certificate == null) return BoolUnknown.Unknown;
        if (l_PublicKeyInfo == null) return BoolUnknown.Unknown;
        string errorText;
        if (!i_GotHashOK) 
        {
          // Judges whether the signature method with this key is acceptable at the certificate's
          // NotBefore; NotOK becomes an error, and any other result that is not OK becomes a
          // warning.
          BoolUnknown result = SiggSigv.IsValidSignatureMethod(l_Certificate.ValidNotBefore, l_PublicKeyInfo, out errorText);
          if (result != BoolUnknown.OK)
          {
            if (result == BoolUnknown.NotOK)
              i_Errors.Add(errorText);
            else
              i_Warnings.Add(errorText);
          } 
        }
        // The method is read from this certificate's AlgorithmIdentifier, not from l_Certificate.
        string encryptionMethod = XiVerifier.GetEncryptionMethod(this.AlgorithmIdentifier);
        
        if (encryptionMethod == "1.2.840.113549.1.1.1")
        {
            // The RSA path decrypts the signature with the public key to obtain the encoded hash
            // algorithm and digest checked below.
            decryptedSignature = RsaProvider.Decrypt(l_Certificate.CertificateSignature.Value, l_PublicKeyInfo);
        }
        else if (encryptionMethod == "1.2.840.10040.4.1")
        {
          // The DSA path verifies the signature over the unsigned certificate directly and returns
          // without recording any message, after marking the hash as evaluated.
          string hashMethod = XiVerifier.GetHashMethod(this.AlgorithmIdentifier)     ;
          bool verified = DsaProvider.VerifySignature(l_Certificate.CertificateSignature.Value, UnsignedCertificate.Binary, hashMethod, l_PublicKeyInfo)     ;
          this.i_GotHashOK = true;
          if (verified)
            return BoolUnknown.OK;
          return BoolUnknown.NotOK;
              
          
        }
        try
        {
          // Any other method reaches this parse with the empty array; any exception while parsing
          // or verifying ends in the catch with NotOK.
          TLVNode tlvHashAlgo = TLVNode.Create(decryptedSignature);
          if (!i_GotHashOK) 
          {
            // Judges the hash algorithm found in the decrypted structure at NotBefore and records
            // messages in the same way as the method check above.
            BoolUnknown result = SiggSigv.IsValidCertificateHash(l_Certificate.ValidNotBefore, tlvHashAlgo, out errorText);
            if (result != BoolUnknown.OK)
            {
              if (result == BoolUnknown.NotOK)
                this.i_Errors.Add(errorText);
              else
                this.i_Warnings.Add(errorText);
            } 
          }
          byte[] certificateHash;
          // VerifyHash hashes the unsigned certificate and compares it with the decrypted digest,
          // so this result is only ever OK or NotOK.
          BoolUnknown verify_result = XiVerifier.VerifyHash(l_Certificate.UnsignedCertificate.Binary, tlvHashAlgo, out certificateHash) ? BoolUnknown.OK : BoolUnknown.NotOK;
          if (!i_GotHashOK) 
          {
            if (verify_result == BoolUnknown.NotOK)
              i_Errors.Add(i_Resources.GetString("AbstractCertificateVerification.HashError"));
            else if (verify_result == BoolUnknown.Unknown)
              i_Warnings.Add(i_Resources.GetString("AbstractCertificateVerification.HashWarning"));
            // Marks the first evaluation as done, so repeated calls do not record the same
            // messages again.
            i_GotHashOK = true;
          }
			    return verify_result;
        }
        catch
        {
          // Records, once, a fixed German message saying the certificate was not signed with the
          // issuer's private key.
          if (!i_GotHashOK)
          {
            this.i_Errors.Add("Das Zertifikat wurde nicht mit dem privaten Schlüssel des Ausstellerzertifikates unterschrieben.");
            i_GotHashOK = true;
          }
          return BoolUnknown.NotOK;
        }
	    }

      /// <summary>
      /// Fills i_HashOK: a self-signed root counts as OK without a check, a missing issuer gives
      /// Unknown, otherwise the issuer's key is used; reading VerifiedIssuer here can run the
      /// issuer search.
      /// </summary>
      private void getHashOK()
      {
        if (IsSelfSignedRoot)
          {i_HashOK = BoolUnknown.OK; return;}
        if (VerifiedIssuer == null)
          {i_HashOK = BoolUnknown.Unknown; return;}
        i_HashOK = getHashOK(i_Certificate, this.VerifiedIssuer.SubjectPublicKeyInfo);
      }

	    public BoolUnknown HashOK
	    {
	  	  get
        {
          // Cached after the first computation; the inner getHashOK sets the same flag as well.
          if (!i_GotHashOK)
          {
            getHashOK();
            i_GotHashOK = true;
          }
          return i_HashOK;
        }
	    }

	    /// <summary>
	    /// Builds the OCSP response once: an OCSP loop gives null, a stored result supplies its
	    /// stored response or none, a missing OCSP URL gives null, otherwise the URL is queried.
	    /// </summary>
	    private void getOcspResponse()
	    {
		    if (i_GotOCSPResponse)
			    return;
		    OcspResponse myResponse = null;
        i_GotOCSPResponse = true;
		    if (CertificateOcspRequested(this.VerifiableCertificate))
		    {
			    i_VerifiedOCSPResponse = null;
			    i_GotOCSPResponse = true;
			    return;
		    }
		     
		    if (i_StoredSignerVerification != null) 
		    {
			    if (i_StoredSignerVerification.OCSPResponse != null)
			    {
				    i_VerifiedOCSPResponse = new VerifiedOCSPResponse(i_StoredSignerVerification.OCSPResponse, i_StoredSignerVerification.ResponseValidity, i_OcspCertificate);
			    }
			    return;
		    }


		    String l_Url = i_Certificate.HttpOcspUrl;
		    if (l_Url == null)
		    {
			    i_VerifiedOCSPResponse = null;
			    return;
		    }

		    // The serial number, the issuer's certificate and the URL are what GetOcspResponse
		    // receives.
		    BigInteger l_SerialNumber = i_Certificate.SerialNumber.IntValue;

          i_VerifiedOCSPResponse = null;
        try
        {
          if (VerifiedIssuer != null)
          {
            myResponse = VerifiedOCSPResponse.GetOcspResponse(l_SerialNumber, VerifiedIssuer.VerifiableCertificate as Certificate, l_Url, this);
            i_VerifiedOCSPResponse = new VerifiedOCSPResponse(myResponse.Binary, myResponse.ResponseValidity, i_OcspCertificate);
          }
          else
          {
              i_VerifiedOCSPResponse = null;
          }
        }
        catch(Exception ex)
        {
          // A failed lookup is logged and leaves the response null, which AuthenticationStatus
          // reports as NoOCSPResponse because a URL exists.
          EventLogger.WriteError(ex.ToString());
          i_VerifiedOCSPResponse = null;
        }
	    }

	    public VerifiedOCSPResponse VerifiedOCSPResponse
	    {
	  	  get
        {
          this.getOcspResponse();
          return i_VerifiedOCSPResponse;
        }
	    }
	    #region AuthenticationStatus
	    public AuthenticationStatusEnum AuthenticationStatus
	    {
        get
        {
          // Checked before the response is read, so an OCSP loop is reported as OCSPLoop rather
          // than as a missing response.
          if (CertificateOcspRequested(this.VerifiableCertificate))
          {
            i_VerifiedOCSPResponse = null;
            i_GotOCSPResponse = true;
            return AuthenticationStatusEnum.OCSPLoop;
          }
          VerifiedOCSPResponse theVerifiedOCSPResposne = VerifiedOCSPResponse;
		      if (theVerifiedOCSPResposne != null)
		      {
            if (theVerifiedOCSPResposne.ResponseValidity == ResponseValidityEnum.Valid)
            {
              if (theVerifiedOCSPResposne.ResponseStatusEnum == OcspResponseStatusEnum.OcspRsSuccessful)
              {
                switch (theVerifiedOCSPResposne.CertificateStatus)
                {
                  case OcspCertificateStatus.OcspCertGood:
                    return AuthenticationStatusEnum.OCSPResponseResultGood;
                  case OcspCertificateStatus.OcspCertStatusUnknow:
                    return AuthenticationStatusEnum.OCSPResponseResultUnknown;
                  case OcspCertificateStatus.OcspCertRevoked:
                    // A revocation counts only if it took effect at or before the verification
                    // time; a revocation after that time still reads as OCSPResponseResultGood.
                    if (theVerifiedOCSPResposne.RevocationTime <= this.VerificationDateTime)
                    {
                      return AuthenticationStatusEnum.OCSPResponseResultRevoked;
                    }
                    return AuthenticationStatusEnum.OCSPResponseResultGood;
                }
                // Reached only for a certificate status not handled by the cases above.
                throw new System.ApplicationException("Internal Error: Unhandled Authentication status");
              }
              return AuthenticationStatusEnum.OCSPResponseNotSuccessful;
            }
            return AuthenticationStatusEnum.OCSPResponseInvalid;
			    }
        
            // Without a response the result tells which revocation source exists: an OCSP URL that
            // gave no answer, only a CRL distribution point, which this code does not process, or
            // nothing at all.
            if (i_Certificate.HttpOcspUrl != null)
            {
			        return AuthenticationStatusEnum.NoOCSPResponse;
            }
            if (i_Certificate.HasCrlDistributionPoint)
            {
              return AuthenticationStatusEnum.CrlDistributionPointNotProcessable;
            }
            return AuthenticationStatusEnum.NoOCSPServiceDefined;
        }
	    }
	    #endregion
	    
	    #region CertificateStatus
	    public OverallStatusEnum CertificateStatus
	    {
	      get
	      {
			    // Derived only from the Errors and Warnings arrays of the derived class: any error
			    // gives NotOK, warnings alone give YetToBeVerified, and none gives OK.
			    i_CertificateStatus = OverallStatusEnum.YetToBeVerified;
			    if (Errors.Length > 0)
			    {
				    i_CertificateStatus = OverallStatusEnum.NotOK;
			    }
			    else if (Warnings.Length > 0)
			    {
				    i_CertificateStatus = OverallStatusEnum.YetToBeVerified;
			    }
			    else 
			    {
				    i_CertificateStatus = OverallStatusEnum.OK;
			    }
			    return i_CertificateStatus;
		    }
	    }
	    #endregion

	        
      #region Overall Status Determination

      #region VerificationChainComplete
      public bool VerificationChainComplete
	    {
	      get 
        {
          // Verification can end here when this is a self-signed root, is trusted, or an issuer
          // was found.
          return (this.IsSelfSignedRoot || this.IsTrusted || this.VerifiedIssuer != null);
        }
      }
      #endregion
                

      #region TrustChainComplete
      public bool CertificateChainComplete
      {
        get 
        {
          // Starts at the issuer, so this certificate's own trust does not count; the result is
          // true only when some ancestor is trusted.
          VerifiedCertificate issuer = VerifiedIssuer;
          while ((issuer != null) && !issuer.IsTrusted)
          {
            issuer = issuer.VerifiedIssuer;
          }
          return (issuer != null) && issuer.IsTrusted;
        }
      }
      #endregion

      #region UntrustedSelfSignedRoot
      public bool UntrustedSelfSignedRoot
      {
	      get {return IsSelfSignedRoot  && ! IsTrusted;}
      }
      #endregion

      #region VerificationEndPointInSignature
      public bool VerificationEndPointInSignature
	    {
	      get
	      {
          // Flags a trusted root whose location is the signature itself rather than a store.
          return  IsRoot && IsTrusted && Location == LocationEnum.Signature;
        }
	    }
      #endregion

      #region UnevaluableCriticalExtensions
      /// <summary>
      /// Returns the text of the first critical extension other than keyUsage, basicConstraints and
      /// the qualified-certificate extension, matched by Equals; returns empty when there is none.
      /// </summary>
      public string UnevaluableCriticalExtensions
	    {
	  	  get
        {
          Extensions theExtensions = i_Certificate.Extensions;
          if (theExtensions== null)
          {
            return string.Empty;
          }
          foreach (Extension extension in theExtensions.Extension) 
          {
  		      if (extension.Critical)
			      {
				      if (theExtensions.KeyUsage != null && theExtensions.KeyUsage.Equals(extension))
					      continue;

				      if (theExtensions.BasicConstraints != null && theExtensions.BasicConstraints.Equals(extension))
					      continue;
    				
				      if (theExtensions.QualifiedCertificateExtension != null && theExtensions.QualifiedCertificateExtension.Equals(extension))
					      continue;
    				
				      return extension.RepresentationString;
			      }
		      }
		      return string.Empty;
	      }
	    }
      #endregion
	  
      #region KeyUsageStatus
      public KeyUsageStatusEnum KeyUsageStatus
	    {
	      get
	      {
    		
          // Without extensions or without keyUsage the status is OK.
          Extensions theExtensions = i_Certificate.Extensions;
          if (theExtensions== null)
          {
            return KeyUsageStatusEnum.OK;
          }
          KeyUsageExtension theKeyUsage = theExtensions.KeyUsage;
    		
  	      if (theKeyUsage != null)
		      {
			      if (i_IsEECertificate)
			      {
				      // End-entity certificates must set nonRepudiation and leave every bit from
				      // index 3 upward clear.
				      if (!theKeyUsage.NonRepudiation)
					      return KeyUsageStatusEnum.EndUserNonRepudationBitNotSet;
    					
				      for (int n = 3; n < theKeyUsage.Bits.Length; n++)
					      if (theKeyUsage.Bits[n])
						      return KeyUsageStatusEnum.EndUserOtherBitSet;
			      } 
			      else
			      {
				      // CA certificates must set keyCertSign and leave indices 1 to 4 clear; the
				      // loop stops early when the bit array is shorter.
				      if (!theKeyUsage.KeyCertSign)
					      return KeyUsageStatusEnum.CAcRLSignBitNotSet;

				      for (int n = 1; n < 5; n++)
				      {
					      if (n >= theKeyUsage.Bits.Length)
						      break;
					      if (theKeyUsage.Bits[n])
						      return KeyUsageStatusEnum.CAOtherBitSet;
				      }
			      }
              }
		      
		      return KeyUsageStatusEnum.OK;
		    
        }
	    }
      #endregion

      #region UniqueIdentifierUsed
      public bool UniqueIdentifierUsed
	    {
	      get 
        {
          return (i_Certificate.IssuerUniqueIdentifier != null || i_Certificate.SubjectUniqueIdentifier != null);
        }
	    }
      #endregion
	  
      #region BasicConstraintsStatus
      public BasicConstraintsStatusEnum BasicConstraintsStatus
	    {
	      get
	      {
        		 
          // A missing basicConstraints extension never fails the checks below.
          BasicConstraintsExtension theBasicConstraints = null;
          Extensions theExtensions = this.Extensions;
          if (theExtensions != null)
          {
            theBasicConstraints = theExtensions.BasicConstraints;
          }
          
          if (IsEECertificate)
          {
			      if (theBasicConstraints != null && theBasicConstraints.CA)
				      return BasicConstraintsStatusEnum.ForEndUserCAFlagSet;
          }
		      else
		      {
			      // Only an explicit CA flag of false fails a CA certificate.
			      if (theBasicConstraints != null && theBasicConstraints.CA == false)
				      return BasicConstraintsStatusEnum.ForCACAFlagNotSet;

			      // A pathLen of 0 with one CA below gives 1 > 0 and CAPathLengthLessThanCACount,
			      // which GetWarnings records as a warning.
			      if (this.BasicConstraintsPathelen.Status == PathLenValue.PathLenValueEnum.Limited)
			      { 
				      if (AmountOfCAsBelow.Amount > this.BasicConstraintsPathelen.Amount)
					      return BasicConstraintsStatusEnum.CAPathLengthLessThanCACount;
			      }
		      }
		    
		      return BasicConstraintsStatusEnum.OK;
		    	
	      }
	    }
      #endregion
      #endregion
	    
      #region Status
      /// <summary>
      /// Collects errors once; HashOK is read first so hash errors from getHashOK come before the
      /// validity, critical-extension, basicConstraints and OCSP errors.
      /// </summary>
      protected void GetErrors()
      {
		    if (!i_ErrorsProcessed)
		    {
			    i_ErrorsProcessed = true;
			    BoolUnknown hashok = this.HashOK;

			    if (!this.isInValidityPeriod)
				    i_Errors.Add(i_Resources.GetString("AbstractCertificateVerification.ValidityPeriod"));

			    if (UnevaluableCriticalExtensions != string.Empty)
				    i_Errors.Add(i_Resources.GetString("AbstractCertificateVerification.CriticalExtension"));

			    switch (BasicConstraintsStatus)
			    {
				    case BasicConstraintsStatusEnum.ForEndUserCAFlagSet:
					    i_Errors.Add(i_Resources.GetString("AbstractCertificateVerification.ForEndUserCAFlagSet"));
					    break;
				    case BasicConstraintsStatusEnum.ForCACAFlagNotSet:
					    i_Errors.Add(i_Resources.GetString("AbstractCertificateVerification.ForCACAFlagNotSet"));
					    break;
				    default:
					    break;
			    }

			    switch (this.AuthenticationStatus)
			    {
				    case AuthenticationStatusEnum.OCSPResponseResultRevoked:
					    i_Errors.Add(i_Resources.GetString("AbstractCertificateVerification.OCSPResponseResultRevoked"));
					    break;
                    // An OCSP status of unknown is recorded as an error, not as a warning.
                    case AuthenticationStatusEnum.OCSPResponseResultUnknown:
                        i_Errors.Add(i_Resources.GetString("AbstractCertificateVerification.OCSPResponseResultUnknown"));
                        break;
                    default:
					    break;
			    }
		    }
      }
	    #endregion
	    
      #region ErrorsAsString
      /// <summary>
      /// Reads the messages collected so far without running GetErrors; each entry is followed by
      /// the separator, so A and B give A|B|.
      /// </summary>
      public string ErrorsAsString
      {
        get
        {
          if(i_Errors.Count > 0)
          {
            return getStoredErrorOrWarningString(i_Errors.ToArray(typeof(string)) as string[]);
          }
          return string.Empty;
         }
      }
      #endregion
      
      #region HasErrors
      public bool HasErrors
	    {
	  	  get
        {
          // Own errors are checked first; a trusted certificate ends the search, otherwise errors
          // of the issuer and its ancestors also count.
          if (Errors.Length > 0)
    		  return true;

          if (IsTrusted)
            return false;

          return this.VerifiedIssuer != null && this.VerifiedIssuer.HasErrors;
        }
	    }
      #endregion
      #region Warnings
      /// <summary>
      /// Collects warnings once, reading HashOK first so that hash warnings come first here too.
      /// </summary>
      protected void GetWarnings()
      {
        if (!i_WarningsProcessed)
        {
          i_WarningsProcessed = true;
          BoolUnknown hashok = this.HashOK;

          if (!this.VerificationChainComplete)
            i_Warnings.Add(i_Resources.GetString("AbstractCertificateVerification.VerificationChainIncomplete"));

          if (UnknownAlgorithmInIssuerCandidates)
            i_Warnings.Add(i_Resources.GetString("AbstractCertificateVerification.UnknownAlgorithmInIssuerCandidates"));

          // OCSP problems are only warned about for untrusted certificates.
          if (!this.IsTrusted)
          {
            switch (this.AuthenticationStatus)
            {
              case AuthenticationStatusEnum.NoCertificate:
                i_Warnings.Add(i_Resources.GetString("AbstractCertificateVerification.NoCertificate"));
                break;
			        case AuthenticationStatusEnum.NoOCSPResponse:
				        this.i_Warnings.Add(i_Resources.GetString("AbstractCertificateVerification.NoOCSPResponse"));
				        break;
			        case AuthenticationStatusEnum.OCSPResponseInvalid:
				        this.i_Warnings.Add(i_Resources.GetString("AbstractCertificateVerification.OCSPResponseInvalid"));
				        break;
			        case AuthenticationStatusEnum.OCSPResponseNotSuccessful:
				        this.i_Warnings.Add(i_Resources.GetString("AbstractCertificateVerification.OCSPResponseNotSuccessful"));
				        break;
			        default:
				        break;
            }
          }

          // A missing or unprocessable revocation source is only warned about for end-entity
          // certificates.
          if (this.i_IsEECertificate && this.AuthenticationStatus == AuthenticationStatusEnum.NoOCSPServiceDefined)
            i_Warnings.Add(i_Resources.GetString("AbstractCertificateVerification.NoOCSPServiceDefined"));

          if (this.i_IsEECertificate && this.AuthenticationStatus == AuthenticationStatusEnum.CrlDistributionPointNotProcessable)
            i_Warnings.Add(i_Resources.GetString("AbstractCertificateVerification.CrlDistributionPointNotProcessable"));

          if (this.VerificationEndPointInSignature)
            i_Warnings.Add(i_Resources.GetString("AbstractCertificateVerification.VerificationEndPointInSignature"));

          if (UniqueIdentifierUsed)
            i_Warnings.Add(i_Resources.GetString("AbstractCertificateVerification.UniqueIdentifierUsed"));

          if (BasicConstraintsStatus == BasicConstraintsStatusEnum.CAPathLengthLessThanCACount)
            i_Warnings.Add(i_Resources.GetString("AbstractCertificateVerification.CAPathLengthLessThanCACount"));

          if (this.PathLengthStatus.Equals(PathLengthStatusEnum.NotOk))
            i_Warnings.Add(i_Resources.GetString("AbstractCertificateVerification.OtherCAPathLengthLessThanCACount"));

          if (UntrustedSelfSignedRoot)
            i_Warnings.Add(i_Resources.GetString("AbstractCertificateVerification.UntrustedSelfSignedRoot"));
        }
      }
      #endregion
      
      #region WarningsAsString
      public string WarningsAsString
      {
        get
        {
          if(i_Warnings.Count > 0)
          {
            string[] l_Warnings = i_Warnings.ToArray(typeof(string)) as string[];
            return getStoredErrorOrWarningString(l_Warnings);
          }
          return string.Empty;
        }
      }
     #endregion

     #region HasWarnings
     public bool HasWarnings
	   {
		   get
       {
         // Follows the same pattern as HasErrors, recursing up through VerifiedIssuer.
         if (this.Warnings.Length > 0)
			     return true;

         if (IsTrusted)
           return false;

         return this.VerifiedIssuer.HasWarnings;
       }
	   }
      #endregion
      /// <summary>
      /// Null entries are skipped, and every kept entry is followed by the separator.
      /// </summary>
      protected string getStoredErrorOrWarningString(string[] errorsOrWarnings)
      {
		    if (errorsOrWarnings == null)
			    return string.Empty;

		    string retVal = string.Empty;
    		
		    foreach (string ew in errorsOrWarnings)
			    if (ew != null)
				    retVal += ew + separator;

		    return retVal;
	    }
      /// <summary>
      /// Splits a joined string again; the empty string gives an empty array, while a string ending
      /// in the separator, such as A|B|, gives a trailing empty entry because String.Split keeps
      /// it.
      /// </summary>
      private string[] getErrorsOrWarnings(string errorsOrWarnings)
	    {
		    if (errorsOrWarnings == "")
			    return new string[]{};

		    return errorsOrWarnings.Split(separator);
	    }

  
    
      #region ErrorWarningText
      public string ErrorWarningText
      {
        get 
        {
          // Rebuilt on every read: errors first, each as the error word, a colon, the message and
          // a newline, then the warnings with the warning word.
          i_ErrorWarningText = "";
          if (i_Errors.Count > 0)
          {
            foreach(string l_Element in i_Errors)
            {
              i_ErrorWarningText = i_ErrorWarningText + i_ErrorWord + ": " + l_Element + "\n";
            }
          }
          if (i_Warnings.Count > 0)
          {
            foreach(string l_Element in i_Warnings)
            {
              i_ErrorWarningText = i_ErrorWarningText + i_WarningWord + ": " + l_Element + "\n";
            }
          }
          return i_ErrorWarningText;
        }
      }
      #endregion
    
      public void Verify(IShowVerifyProgress verifyProgressControl)
      {
        i_VerifyProgressControl = verifyProgressControl;
        i_VerifyProgressControl = null;
      }
	}
}
