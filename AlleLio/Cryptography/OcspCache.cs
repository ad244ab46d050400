/*
 * Caches raw OCSP responses in memory, keyed by the hex form of the exact request bytes. A
 * response is handed back only while it is younger than OutdatedTime, which defaults to 30
 * minutes. StaticOcspCache creates a shared instance on first access, and every lookup writes an
 * info entry to the event log.
 */
namespace AlleLio.Cryptography
{
    using System;
    using Org.BouncyCastle.Crypto.Digests;
    using Org.BouncyCastle.Math;
    using System.Security.Cryptography.X509Certificates;
    using AlleLio.Base;

    public class OcspCache
    {
        private class OcspValue
        {
            public byte[] OcspResponse;

            public DateTime ResponseTime;
        }

        private static OcspCache i_OcspCache;

        public static OcspCache StaticOcspCache
        {
            get
            {
                if (i_OcspCache == null)
                {
                    i_OcspCache = new OcspCache();
                }
                return i_OcspCache;
            }
        }

        private System.Collections.Hashtable i_OcspHashtable;

        private TimeSpan i_OutdatedTime;

        public TimeSpan OutdatedTime
        {
            get { return this.i_OutdatedTime; }
            set { this.i_OutdatedTime = value; }
        }

        public OcspCache()
        {
            this.i_OcspHashtable = new System.Collections.Hashtable();
            this.i_OutdatedTime = TimeSpan.FromMinutes(30);
        }

        public void Clear()
        {
            this.i_OcspHashtable.Clear();
        }

        public byte[] GetOcspResponse(byte[] OcspRequest)
        {
            // A hit needs identical request bytes, since the key is the full request in hex.
            OcspValue ocspValue = this.i_OcspHashtable[XiBinary.ToHexString(OcspRequest)] as OcspValue;
            if (ocspValue == null)
            {
                EventLogger.WriteInfo("No cached Ocsp response found.");
                return null;
            }
            // An entry counts as outdated only when it was stored more than OutdatedTime ago. With
            // the default, a response stored 31 minutes earlier gives null, while one stored
            // exactly 30 minutes earlier is still returned. Outdated entries stay in the table
            // until they are overwritten or Clear is called.
            if (ocspValue.ResponseTime < DateTime.Now.Subtract(this.i_OutdatedTime))
            {
                EventLogger.WriteInfo("Cached Ocsp response outdated.");
                return null;
            }
            EventLogger.WriteInfo("Cached Ocsp used.");
            return ocspValue.OcspResponse;
        }

        public void SetOcspRequestResponse(byte[] OcspRequest, byte[] OcspResponse)
        {
            OcspValue ocspValue = new OcspValue();
            ocspValue.OcspResponse = OcspResponse;
            ocspValue.ResponseTime = DateTime.Now;
            // A later response for the same request replaces the earlier one and restarts its age
            // from now.
            this.i_OcspHashtable[XiBinary.ToHexString(OcspRequest)] = ocspValue;
        }
    }
}
