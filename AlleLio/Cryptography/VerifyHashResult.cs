using System;
using System.Collections;
using AlleLio.Base;

namespace AlleLio.Cryptography
{
    /// <summary>
    /// Ergebnis einer DokumentenPrüfung
    /// </summary>
    public class VerifyHashResult : DynamicResult
    {
        /// <summary>
        /// Errors that belong to no particular signer.
        /// </summary>
        private ArrayList i_Errors = new ArrayList();

        /// <summary>
        /// Hash Equality for Each Signer
        /// </summary>
        private object[] i_HashEqual;

        /// <summary>
        /// Signers
        /// </summary>
        private Certificate[] i_Signers;

        /// <summary>
        /// Error List for Each Signer
        /// </summary>
        private ArrayList[] i_ErrorList;

        /// <summary>
        /// Has the same length as the other per-signer arrays once SetSignersCount has run.
        /// </summary>
        private AuthenticatedAttributes[] i_AuthenticatedAttributes;

        /// <summary>
        /// Hash Value for Each Signer
        /// </summary>
        private string[] i_HashValue;

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public VerifyHashResult()
        {
        }

        /// <summary>
        /// Fügt einen Fehler hinzu
        /// </summary>
        /// <param name="errorMessage">der Fehler als String</param>
        public void AddError(string errorMessage)
        {
            i_Errors.Add(errorMessage);
            SetChanged(null);
        }

        /// <summary>
        /// Fügt einen Fehler hinzu
        /// </summary>
        /// <param name="index"></param>
        /// <param name="errorMessage"></param>
        public void AddError(Int32 index, string errorMessage)
        {
            // A negative index passes this check and fails on the array access.
            if (i_ErrorList != null && i_ErrorList.Length > index)
            {
                i_ErrorList[index].Add(errorMessage);
                SetChanged(index);
            }
            else
                throw new Exception("You have to SetSigners first. Array out of Range.");
        }

        /// <summary>
        /// Legt die Anzahl der Unterzeichner fest
        /// </summary>
        /// <param name="index"></param>
        public void SetSignersCount(int index)
        {
            // Discards all earlier per-signer data. Every per-signer setter throws until this has
            // been called.
            i_Signers = new Certificate[index];
            i_ErrorList = new ArrayList[index];
            i_AuthenticatedAttributes = new AuthenticatedAttributes[index];
            i_HashValue = new string[index];
            i_HashEqual = new object[index];
            // Each signer gets an empty error list, so AddError(index, …) never hits a null list.
            for (int i = 0; i < index; i++)
                i_ErrorList[i] = new ArrayList();
        }

        /// <summary>
        /// Setzt das Zertifikat eines Unterzeichners
        /// </summary>
        /// <param name="index"></param>
        /// <param name="certificate"></param>
        public void SetCertificate(Int32 index, Certificate certificate)
        {
            if (i_Signers != null && i_Signers.Length > index)
            {
                i_Signers[index] = certificate;
                SetChanged(index);
            }
            else
                throw new Exception("You have to SetSigners first. Array out of Range.");
        }

        /// <summary>
        /// Setzt das HashEqual
        /// </summary>
        /// <param name="index"></param>
        /// <param name="equal"></param>
        public void SetHashEqual(Int32 index, bool equal)
        {
            if (i_HashEqual != null && i_HashEqual.Length > index)
            {
                i_HashEqual[index] = equal;
                SetChanged(index);
            }
            else
                throw new Exception("You have to SetSigners first. Array out of Range.");
        }

        /// <summary>
        /// Hash - Wert setzen (Dokumentprüfwert)
        /// </summary>
        /// <param name="index">Index der Signatur, falls mehrere Signaturen zu prüfen sind.</param>
        /// <param name="hash">Dokumentprüfwert als Byte-Array</param>
        public void SetHashValue(int index, byte[] hash)
        {
            if (i_HashValue != null && i_HashValue.Length > index)
            {
                i_HashValue[index] = XiBinary.ToHexString(hash);
                SetChanged(index);
            }
            else
                throw new Exception("You have to SetSigners first. Array out of Range.");
        }

        /// <summary>
        /// Unlike the other setters, this one raises no change notification.
        /// </summary>
        public void SetAuthenticatedAttributes(int index, AuthenticatedAttributes attributes)
        {
            if (i_AuthenticatedAttributes != null && i_AuthenticatedAttributes.Length > index)
                i_AuthenticatedAttributes[index] = attributes;
            else
                throw new Exception("You have to SetSigners first. Array out of Range.");
        }

        /// <summary>
        /// Zugiff auf die Fehler
        /// </summary>
        public ArrayList Errors
        {
            get
            {
                return i_Errors;
            }
        }

        /// <summary>
        /// Zugiff auf die Fehler
        /// </summary>
        public ArrayList[] ErrorList
        {
            get
            {
                return i_ErrorList;
            }
        }

        /// <summary>
        /// Der Unterzeichner
        /// </summary>
        public Certificate[] Signers
        {
            get
            {
                return i_Signers;
            }
        }

        /// <summary>
        /// Gibt den Wert zurück ob der Dokumentprüfwert identisch ist.
        /// </summary>
        public object[] HashEqual
        {
            get
            {
                return i_HashEqual;
            }
        }

        /// <summary>
        /// Gibt den Dokumentprüfwert als Array von Strings zurück.
        /// </summary>
        public string[] HashValue
        {
            get
            {
                return i_HashValue;
            }
        }

        /// <summary>
        /// Die Anzahl der verarbeiteten Signaturen
        /// </summary>
        public Int32 SignersCount
        {
            get
            {
                // The signer count comes from the error list, so it is 0 until SetSignersCount has
                // been called.
                if (i_ErrorList == null)
                    return 0;
                return i_ErrorList.Length;
            }
        }

        /// <summary>
        /// Authenticated Attributes
        /// </summary>
        public AuthenticatedAttributes[] AuthenticatedAttributes
        {
            get
            {
                return i_AuthenticatedAttributes;
            }
        }

    }
}
