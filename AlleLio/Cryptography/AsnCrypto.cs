using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Org.BouncyCastle.Math;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Reflection;
using System.Collections;

namespace AlleLio.Cryptography
{
    #region TLVNode
    /// <summary>
    /// TLVNode class. Basic type for TLV (DER, BER) - Structures. The core of this class
    /// are the helper methods to parse and build TLV type structures.
    /// </summary>
    [Serializable]
    public class TLVNode : VirtualTLVNode
    {
        #region Members

        /// <summary>
        /// Backing value (Byte Array) for simple base property Value.
        /// </summary>
        private Byte[] i_Value;

        /// <summary>
        /// Backing value (CryptoASNTLVNode Array) for simple base property ChildNodes.
        /// </summary>
        private TLVNode[] i_ChildNodes;

        /// <summary>
        /// Backing value for a text describing the meaning of this node in the ASN.1 structure.
        /// </summary>
        private String i_NodeName;

        /// <summary>
        /// Backing value for a text describing this node in the ASN.1 structure.
        /// </summary>
        private String i_NodeDesc;

        /// <summary>
        /// True if node value is string data (Set by e.g. gui widgets).
        /// </summary>
        private Boolean i_ValueIsText;

        /// <summary>
        /// True if node value is binary data (Set by e.g. gui widgets).
        /// </summary>
        private Boolean i_ValueIsBinary;

        /// <summary>
        /// Bisher nicht effektiv genutzt. Vorhanden für Sonderfälle von ASN.1 Strukturen.
        /// </summary>
        private Boolean? i_indefiniteLength;

        /// <summary>
        /// Bisher nicht effektiv genutzt. Vorhanden für Sonderfälle von ASN.1 Strukturen.
        /// </summary>
        private int? i_actualLength;

        /// <summary>
        /// Backing value (Byte Array) for simple base property Type.
        /// </summary>
        private Byte[] i_Type = new Byte[] { 0x05 };

        #endregion // members

        #region Konstruktors
        /// <summary>
        /// Protected, parameterless constructor.
        /// </summary>
        protected TLVNode()
            : base()
        {
            // Standard - Typ: NULL
            i_Type = new Byte[] { 0x05 };

            // Standard - Wert: nichts
            i_Value = new Byte[] { };

        } // TLVNode()

        /// <summary>
        /// <param name="fileName"></param>
        /// </summary>
        protected TLVNode(String fileName)
        {
            byte[] newBinary = null;

            if (File.Exists(fileName))
            {
                FileStream stream = null;
                try
                {
                    stream = new FileStream(fileName,
                        FileMode.Open, FileAccess.Read);

                    newBinary = new Byte[stream.Length];
                    // Reads once for the whole file length; files over 2 GB cannot be cast to
                    // Int32.
                    stream.Read(newBinary, 0, (Int32)stream.Length);
                }
                catch (Exception eX)
                {
                    throw new Exception("Die Datei " + fileName +
                        " konnte nicht gelesen werden.", eX);
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }
            }
            else
                throw new FileNotFoundException(fileName);

            // Input not starting with 0x30 (SEQUENCE) is treated as PEM and decoded to DER before
            // parsing.
            Binary = Base64DecodedCertificate(newBinary);
        }

        /// <summary>
        /// Looks only at the first byte: 0x30 is taken as DER, anything else as PEM text. Empty
        /// input throws IndexOutOfRangeException.
        /// </summary>
        public static byte[] Base64DecodedCertificate(Byte[] l_Certificate)
        {
            // zertifikat ist base 64 codiert. reparatur
            if (l_Certificate[0] != 0x30)
            {
                l_Certificate = PEM("CERTIFICATE", l_Certificate);
            }
            return l_Certificate;
        }
        private static byte[] PEM(string type, byte[] data)
        {
            string pem = Encoding.ASCII.GetString(data);
            string header = String.Format("-----BEGIN {0}-----", type);
            string footer = String.Format("-----END {0}-----", type);

            // If the header is missing, IndexOf gives -1 and start becomes header.Length - 1, so
            // the Substring/Base64 decode below then fails.
            int start = pem.IndexOf(header) + header.Length;
            int end = pem.IndexOf(footer, start);

            // Convert.FromBase64String ignores whitespace, so line breaks between the markers are
            // accepted.
            return System.Convert.FromBase64String(pem.Substring(start, (end - start)));
        }
        /// <summary>
        /// <param name="derType">DER - Kodierung des ASN.1 - Typs.</param>
        /// <param name="derValue">DER - Kodierung der Länge und Inhalt des ASN.1 Knotens.</param>
        /// <param name="length"></param>
        /// </summary>
        protected TLVNode(Byte[] derType, Byte[] derValue, out int? length)
        {
            // Set before Value is assigned because the Value setter calls ParseValue, which checks
            // this flag to search for the end-of-contents marker.
            i_indefiniteLength = true;

            if (derType == null)
                throw new ArgumentNullException("derType");

            // TLV Struktur ist velleicht nicht gültig!
            // Dann muss von einer abgeleiteten Klasse, diese
            // Exception abgefangen und ggf. verarbeitet werden.
            SetType(derType);
            // Setting Value parses the bytes into children for constructed types, which also fills
            // ActualLength for the indefinite form.
            Value = derValue;
            // Reports how many bytes this node used in the caller's buffer, so the parent can find
            // the next sibling.
            length = ActualLength;

        } // TLVNode(DERTypen, DERValues)

        /// <summary>
        /// <param name="derType">DER - Kodierung des ASN.1 - Typs.</param>
        /// <param name="derValue">DER - Kodierung der Länge und Inhalt des ASN.1 Knotens.</param>
        /// Konstruktor mit übergabe der TLV - Struktur.
        /// </summary>
        protected TLVNode(Byte[] derType, Byte[] derValue)
        {
            if (derType == null)
                throw new ArgumentNullException("derType");

            // TLV Struktur ist velleicht nicht gültig!
            // Dann muss von einer abgeleiteten Klasse, diese
            // Exception abgefangen und ggf. verarbeitet werden.
            SetType(derType);
            // SetType must run before this line, because the Value setter decides by the
            // constructed bit whether to store raw bytes or parse children.
            Value = derValue;

        } // TLVNode(DERTypen, DERValues)

        /// <summary>
        /// <param name="derType">DER - Kodierung des ASN.1 - Typs.</param>
        /// <param name="childNodes">DER - Kodierung der Länge und Inhalt des ASN.1 Knotens.</param>
        /// </summary>
        protected TLVNode(Byte[] derType, TLVNode[] childNodes)
        {
            // Für DER - Type siehe ASN.1 Spezifikation.
            if (derType == null || derType.Length == 0)
                throw new ArgumentNullException("derType");

            // Type muss der constructed Bitflag gesetzt sein.
            if ((derType[0] & 0x20) == 0)
                throw new Exception("derType does not allow childnodes.");

            // Type first, so that Constructed is already true when the children are assigned.
            SetType(derType);
            ChildNodes = childNodes;

        } // TLVNode(DERTypen, childNodes)

        /// <summary>
        /// <param name="node">Ein Knoten aus dem die relevanten Daten übernommen werden (type und Value).</param>
        /// Konstruktor mit übergabe der TLV - Struktur.
        /// </summary>
        protected TLVNode(TLVNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            SetType(node.Type);

            // Copies either the children or the raw value, matching the constructed bit of the
            // source type.
            if (node.Constructed)
                ChildNodes = node.ChildNodes;
            else
                Value = node.Value;

        } // TLVNode(TLVNode)

        #endregion // Konstruktors

        #region Checks

        /// <summary>
        /// Ungültige ASN.1 Knoten führen zu Exceptions.
        /// </summary>
        protected virtual void CheckValidity()
        {
            if (!Valid)
                throw new Exception("Das ASN Element ist ungültig.");
        } // CheckValidity()

        /// <summary>
        /// Überprüft ob ein Knoten vorhanden ist und der Inhalt konsistent ist.
        /// </summary>
        /// <param name="node">Der zu überprüfende TLVNode.</param>
        protected static void CheckNullAndNonvalid(TLVNode node)
        {
            if (node == null || !node.Valid)
                throw new Exception("Der übergebene Knoten ist ungültig.");
        } // CheckNullAndNonvalid(...)

        /// <summary>
        /// Überprüft ob ein Knoten vorhanden ist und der Inhalt konsistent ist.
        /// </summary>
        /// <param name="node">Der zu überprüfende TLVNode.</param>
        /// <param name="message">Fehlermeldung.</param>
        protected static void CheckNullAndNonvalid(TLVNode node, string message)
        {
            if (node == null || !node.Valid)
                throw new Exception(message);
        } // CheckNullAndNonvalid(...)

        #endregion // Checks

        #region Type Properties

        /// <summary>
        /// Der einfache DER ASN.1 - Typ.
        /// </summary>
        /// <remarks>
        /// (siehe ASN.1 Spezifikation).
        /// Die oberen 3 Bit werden dabei auf 0 gesetzt.
        /// </remarks>
        private ASNType SimpleType
        {
            get
            {
                // Low 5 bits are the tag number; class (bits 7-6) and constructed (bit 5) are
                // masked off.
                return (ASNType)(Type[0] & 0x1F);
            }

        } // SimpleType

        /// <summary>
        ///  Der ASNType Class.
        /// </summary>
        /// <remarks>
        /// (siehe ASN.1 Spezifikation).
        /// Die unter 6 Bit werden auf 0 gesetzt.
        /// </remarks>
        private ClassType Class
        {
            get
            {
                // Bits 7-6 give the class: 0x00 universal, 0x40 application, 0x80 context, 0xC0
                // private.
                return (ClassType)(Type[0] & 0xC0);
            }

        } // Class

        /// <summary>
        /// Constructed - Bit des ASN Typisizierungs - Bytes.
        /// </summary>
        /// <remarks>
        /// (siehe ASN.1 Spezifikation).
        /// </remarks>
        protected Boolean Constructed
        {
            get
            {
                return ((Type[0] & 0x20) != 0);
            }

        } // Constructed

        #endregion // TypeInfoProperties

        #region TLV Properties

        /// <summary>
        /// Gets the number of child nodes.
        /// </summary>
        public override sealed Int32 ChildCount
        {
            get
            {
                if (ChildNodes == null)
                    return 0;
                return ChildNodes.Length;
            }

        } // ChildCount

        #endregion // TLV Properties

        #region Shortcuts

        /// <summary>
        /// Setzt den ASN.1 Typ der Struktur.
        /// </summary>
        /// <param name="type">Das entsprechende Byte.</param>
        protected void SetType(Byte type)
        {
            i_Type = new Byte[] { type };
        } // SetType(Byte)

        /// <summary>
        /// Setzt den ASN.1 Typ der Struktur.
        /// </summary>
        /// <param name="type">Die entsprechenden Bytes.</param>
        protected void SetType(Byte[] type)
        {
            if (type == null || type.Length == 0)
                throw new ArgumentNullException("type");

            i_Type = type;
        } // SetType(Byte[])

        #endregion // Shortcuts

        #region Simple TLV Properties

        /// <summary>
        /// Gets the der encoded ASN.1 Type.
        /// </summary>
        /// <value>Type property.</value>
        /// <returns>
        /// Byte Array representing the ASN.1 Type.
        /// </returns>
        public override sealed Byte[] Type
        {
            get { return i_Type; }

        } // Type

        /// <summary>
        /// Hex String - Representation of Type.
        /// </summary>
        public override sealed string TypeHexString
        {
            get
            {
                return AlleLio.Base.XiBinary.ToHexString(Type);
            } // get
        } // TypeHexString

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>Value property.</value>
        /// <remarks>Die ASN.1 - Struktur wird sofort geparst wenn die Eigenschaft gesetzt wird!</remarks>
        public override sealed Byte[] Value
        {
            get
            {
                // A constructed value is rebuilt on each read from the children's encodings, so
                // changes to children show up in Binary.
                if (Constructed)
                {
                    if (ChildCount == 0)
                        return new Byte[0];

                    // Wert aus den Knoten zusammen bauen.
                    MemoryStream nodeStream = new MemoryStream();
                    foreach (TLVNode node in ChildNodes)
                    {
                        Byte[] buffer = node.Binary;
                        nodeStream.Write(buffer, 0, buffer.Length);
                    }
                    Byte[] value = nodeStream.ToArray();
                    nodeStream.Close();

                    return value;
                }
                return i_Value;
            } // get
            set
            {
                if (!Constructed)
                {
                    i_Value = value;
                }
                else
                {
                    // Value is derencoded childnodes.
                    TLVNode[] childNodes = null;
                    // Assigning to a constructed node replaces its children with those parsed from
                    // the bytes, not stored raw.
                    ParseValue(value, out childNodes);
                    i_ChildNodes = childNodes;

                    // The virtual ChildNodes setter runs only for a non-empty list, so subclasses
                    // are notified only when there are children.
                    if (i_ChildNodes != null && i_ChildNodes.Length != 0)
                        ChildNodes = i_ChildNodes;
                } // else
            } // set

        } // Value

        /// <summary>
        /// Hex String - Representation of Value.
        /// </summary>
        public override sealed string ValueHexString
        {
            get
            {
                return AlleLio.Base.XiBinary.ToHexString(Value);
            } // get
            set
            {
                Value = AlleLio.Base.XiBinary.FromHexString(value);
            } // set
        } // ValueHexString

        /// <summary>
        /// Gibt die DER Kodierung der Länge einer Wert Kodierung zurück
        /// </summary>
        /// <param name="valueLength">Länge eines Wertes nach Kodierung</param>
        /// <returns>Kodierung der Länge</returns>
        public static Byte[] GetValueLengthBytes(Int32 valueLength)
        {
            // DER length: short form below 0x80, otherwise 0x80 + count followed by big-endian
            // bytes.
            Int32 length = GetLengthBytesCount(valueLength);
            Byte[] result = new Byte[length];

            if (length == 1)
            {
                result[0] = (Byte)valueLength;
            }
            else
            {
                // Writes the length bytes from the end; e.g. 300 gives count 3 and bytes 82 01 2C.
                for (Int32 i = 0; i < length - 1; i++)
                {
                    result[length - i - 1] = (Byte)(valueLength % 256);
                    valueLength /= 256;
                }

                // First byte is 0x80 plus the number of following length bytes, e.g. 0x82 for two.
                result[0] = (Byte)(0x80 + length - 1);
            }

            return result;

        } // GetValueLengthBytes

        /// <summary>
        /// Gibt die Anzahl der Bytes zurück, die für die DER Kodierung einer Länge benötigt werden.
        /// </summary>
        /// <param name="valueLength">Länge eines Wertes nach Kodierung</param>
        /// <returns>Anzahl der Längen-Bytes</returns>
        private static Int32 GetLengthBytesCount(Int32 valueLength)
        {
            Int32 count = 1;

            // A positive Int32 needs at most four length bytes plus the leading one, so 5 is the
            // maximum.
            if (valueLength > 0xFFFFFF)
                count = 5;
            else if (valueLength > 0xFFFF)
                count = 4;
            else if (valueLength > 0xFF)
                count = 3;
            else if (valueLength > 0x7F)
                count = 2;

            return count;
        } // GetLengthBytesCount

        /// <summary>
        /// Ambuscade for ChildNodes property.
        /// </summary>
        public virtual TLVNode[] ChildNodes
        {
            get { return i_ChildNodes; }
            set { i_ChildNodes = value; }

        } // ChildNodes

        #endregion // SimpleTLVProperties

        #region DER, PEM etc. Representation Properties

        #region Base64 Encoding
        /// <summary>
        /// Gibt die Base64 String Codierung des Binaries zurück.
        /// </summary>
        /// <value>BinaryBase64String property.</value>
        /// <returns>Base64 String Codierung.</returns>
        public override sealed string BinaryBase64String
        {
            get { return Convert.ToBase64String(Binary); }
            set { Binary = Convert.FromBase64String(value); }

        } // BinaryBase64String

        /// <summary>
        /// Gibt den Hash dieses Objektes zurück.
        /// </summary>
        /// <value>Hash property.</value>
        /// <returns>Den Hash.</returns>
        public byte[] Sha1Hash
        {
            get
            {
                System.Security.Cryptography.SHA1Managed hasher =
                    new System.Security.Cryptography.SHA1Managed();

                return hasher.ComputeHash(this.Binary);
            } // get
        } // Sha1Hash

        public byte[] Hash
        {
            get
            {
                XiHashAlgorithm hasher =
                    new XiHashAlgorithm();

                return hasher.ComputeHash(this.Binary);
            } // get
        } // Hash

        #endregion


        /// <summary>
        /// Gets or sets the der binary.
        /// </summary>
        /// <value>Der v
        /// alue.</value>
        public override sealed Byte[] Binary
        {
            // Binary is always rebuilt from type and value, never cached, so each read re-encodes
            // the whole subtree.
            get { return Build(); }
            // Setting Binary replaces type, value and children all at once.
            set { Parse(value); }

        } // DERValues

        /// <summary>
        /// Hex String - Representation of Binary.
        /// </summary>
        public override sealed string BinaryHexString
        {
            get
            {
                return AlleLio.Base.XiBinary.ToHexString(Binary);
            } // get
            set
            {
                Binary = AlleLio.Base.XiBinary.FromHexString(value);
            } // set
        } // BinaryHexString

        #endregion // DERRepresentationProperties

        #region Status Properties

        /// <summary>
        /// Gets a valid status of this structure. The Type - Property must be
        /// set in a valid derived type. Checks if instance is valid.
        /// </summary>
        /// <remarks>
        /// A return value (isValid) of false indicates a wrong internal value representation and
        /// will cause other members to throw exceptions. (mostly)
        /// </remarks>
        public virtual Boolean Valid
        {
            get
            {
                return i_Type != null && i_Type.Length != 0;
            } // get
        } // Valid

        /// <summary>
        /// Gets a value indicating whether [indefinite length].
        /// </summary>
        /// <value><c>true</c> if [indefinite length]; otherwise, <c>false</c>.</value>
        public bool? IndefiniteLength
        {
            get
            {
                return i_indefiniteLength;
            } // get
        } // IndefiniteLength

        /// <summary>
        /// Gets the actual length.
        /// </summary>
        /// <value>The length of the actual.</value>
        public int? ActualLength
        {
            get
            {
                return i_actualLength;
            } // get
        } // ActualLength

        #endregion // StatusProperties

        #region Gemeinsamkeit

        /// <summary>
        /// Parst die Der - Darstellung des TLV Nodes.
        /// </summary>
        /// <param name="derBinary"> Das Bytearray.</param>
        /// <remarks> Wenn der Wert in einem unbekanntem Datenformat ist wird er im "Value" hinterlegt.</remarks>
        private void Parse(byte[] derBinary)
        {
            // TLV Informationen vollständig parsen.
            byte[] typeBytes;
            byte[] valueBytes;
            int? totalLength;
            ParseTLV(derBinary, out typeBytes, out valueBytes, out totalLength);

            // Felder setzen.
            i_Type = typeBytes;
            // Without a length (indefinite form) the value ends at the end-of-contents marker.
            i_indefiniteLength = totalLength == null;
            // Value prüfen und wenn nötig auch parsen.
            if (Constructed)
            {
                TLVNode[] childNodes;
                ParseValue(valueBytes, out childNodes);
                i_ChildNodes = childNodes;
                i_Value = null;
            } // Constructed
            else
            {
                i_Value = valueBytes;
                i_ChildNodes = null;
            } // else

            if (i_ChildNodes != null)
                ChildNodes = i_ChildNodes;    // ChildOwner setting.

            // Gültigkeit checken.
            if (!Valid)
                throw new Exception("Die geparsten Bytes sind keine gültige Struktur vom Typ " + GetType().FullName + ".");
        } // Parse(Byte[])

        /// <summary>
        /// Parst den TLV Teil eines DER Byte Arrays.
        /// </summary>
        /// <param name="derBinary">Array mit den zu parsenden Binaries.</param>
        /// <param name="typeBytes">Ausgelesenes Byte-Array mit DER Type.</param>
        /// <param name="valueBytes">Ausgelesenes Byte-Array mit DER Wert.</param>
        /// <param name="totalLength"></param>
        /// <exception cref="ArgumentNullException">Wenn kein Array übergeben wird.</exception>
        /// <exception cref="Exception">Wenn die TVL - Struktur ungültig ist oder die Anzahl der Längen-Bytes 
        /// größer als 5 ist (Maximallänge 2GB!).</exception>
        private static void ParseTLV(byte[] derBinary, out byte[] typeBytes, out byte[] valueBytes, out int? totalLength)
        {
            // Parametercheck.
            if (derBinary == null)
                throw new ArgumentNullException("derBinary");

            try
            {
                Int32 bytesRead = 0;

                #region Read Type

                // The minimum TLV is one tag byte plus one length byte, e.g. 05 00 for NULL.
                if (derBinary.Length >= 2)
                {
                    // Falls Type in mehreren Bytes kodiert ist. (siehe BER Contest type - Spezifikation)
                    if ((derBinary[0] & 0x1F) == 0x1F)
                    {
                        do
                        {
                            bytesRead++;
                        } while (
                            derBinary.Length > bytesRead &&
                            derBinary[bytesRead] >= 0x80
                            );

                        #region Länge des Byte-Arrays nachprüfen.

                        // At least one length byte must follow the tag, otherwise reading the
                        // length would run past the array.
                        if (derBinary.Length <= (bytesRead + 1))
                            throw new Exception(
                                "Die angegebene Länge der TLV - Struktur (Type Length Value) stimmt nicht. Das Bytearray müsste länger sein.");

                        #endregion // Länge des Byte-Arrays nachprüfen.
                    } // (0x1F)

                    typeBytes = new Byte[bytesRead + 1];
                    Array.Copy(
                        derBinary, 0,
                        typeBytes, 0,
                        bytesRead + 1
                        );
                }
                else
                    throw new Exception(
                        "Eine TLV - Struktur (Type Length Value) muss mindestens 2 Bytes lang sein.");

                #endregion // Read Type.

                #region Read Length

                Nullable<int> formattedValueLength = default(Nullable<int>);

                bytesRead++;

                // A length byte of exactly 0x80 marks indefinite length: the value runs to the end
                // of the buffer and totalLength comes back null, which tells Create to build a
                // node that searches for the end-of-contents marker itself.
                if (derBinary[bytesRead] == 0x80)  // Tag mit unbestimmter Länge.
                {
                    // Die unbestimmte Länge wird mit einer besonderen Tag-Kodierung im Value gekapselt.
                    ++bytesRead;
                    formattedValueLength = null;
                } // Tag mit unbestimmter Länge.
                else if (derBinary[bytesRead] > 0x80) // Tag mit definierter Länge.
                {
                    // Long form: the low 7 bits give the number of following length bytes. More
                    // than 4 is rejected because the result must fit an Int32; even 4 bytes can
                    // overflow into a negative length, which then fails in the array allocation or
                    // copy below.
                    int dataLen = (byte)(derBinary[bytesRead] & 0x7F);
                    formattedValueLength = 0;
                    if (dataLen > 4)
                        throw new Exception("Die ASN - Struktur ist größer als 2 GB. Das wird von diesem Programm nicht unterstützt.");

                    if (derBinary.Length > bytesRead + dataLen)
                    {
                        ++bytesRead;
                        for (Int32 i = 0; i < dataLen; ++i)
                        {
                            // Big-endian accumulation, e.g. length bytes 0x82 0x01 0x2C give 0x01
                            // * 256 + 0x2C = 300.
                            formattedValueLength = formattedValueLength * 256;
                            formattedValueLength = formattedValueLength + derBinary[bytesRead];
                            ++bytesRead;
                        } // for
                    }
                    else
                    {
                        throw new Exception(
                            "Die angegebene Länge der TLV - Struktur (Type Length Value) stimmt nicht. Das Bytearray müsste länger sein.");
                    }
                } // Tag mit definierter Länge.
                else
                { // Normale DER Kodierung. (siehe ASN.1 Spezifikation)
                    // Short form: values 0x00-0x7F are the length itself, so one byte covers
                    // lengths up to 127.
                    formattedValueLength = derBinary[bytesRead];
                    ++bytesRead;
                }

                Int32 valueLength;
                if (formattedValueLength == null)
                    valueLength = derBinary.Length - bytesRead;
                else
                    valueLength = formattedValueLength.Value;

                #endregion // Read Length.

                // das eigentliche Value Byte Array.
                valueBytes = new byte[valueLength];
                // Throws if the declared length exceeds the remaining bytes; the catch below wraps
                // that as an invalid DER structure.
                Array.Copy(
                    derBinary, bytesRead,
                    valueBytes, 0,
                    valueLength
                    );

                // Total encoded size of this TLV (type + length bytes + value); ParseValue uses it
                // to advance to the next sibling in a constructed value.
                if (formattedValueLength != null)
                    totalLength = bytesRead + formattedValueLength;
                else
                    totalLength = null;
            } // try
            catch (Exception proposedEXception)
            {
                // Die Reißleine nicht vergessen.
                throw new Exception(
                    "Die DER - Struktur des Byte - Arrays ist ungültig.",
                    proposedEXception);
            } // catch

        } // ParseTLV(Byte[], out Byte[], out Byte[])

        /// <summary>
        /// Prüft den Value Binary Anteil des TLV Nodes und parst gegebenenfals.
        /// </summary>
        /// <param name="derValue">Die Der - Daten zur Weiterverarbeitung.</param>
        /// <param name="childNodes">Übergabe der verwendeten Unterknoten).</param>
        private void ParseValue(byte[] derValue, out TLVNode[] childNodes)
        {
            ArrayList nodes = new ArrayList();
            TLVNode node = null;
            Byte[] derValues = derValue;

            // An empty constructed value has no children; null, not an empty array, is returned.
            if (derValue == null || derValue.Length == 0)
            {
                childNodes = null;
                return;
            }

            // In the indefinite form children follow one another until two zero bytes
            // (end-of-contents) appear; without this branch those zeros would be parsed as a
            // child.
            if (i_indefiniteLength == true)
            {
                int offs = 0;
                do
                {
                    // A buffer of exactly the two terminator bytes ends the value below.
                    if (derValues.Length < 2)
                        throw new Exception("An TLV node with indefinite length must contain at least two zero bytes in the value area");

                    if (derValues[0] == 0x00 && derValues[1] == 0x00)    // Gekapselter Wert: fertig.
                    {
                        if (Type == null)
                            throw new Exception("Type should be set before parsing TLV node value");

                        // TLV beendet.
                        i_actualLength = offs + 2 + 1 + Type.Length;
                        break;
                    }

                    int? length;
                    node = TLVNode.Create(derValues, out length);
                    if (!length.HasValue)
                        throw new Exception("Error creating TLVnode - length unknown after parsing.");

                    // Each child's total TLV size moves the cursor to the next sibling.
                    offs += length.Value;

                    if (node.Valid)
                    {
                        nodes.Add(node);

                        // The rest of the buffer after this child becomes the input for the next
                        // round.
                        Byte[] tmp = new Byte[derValues.Length - length.Value];
                        if (tmp.Length > 0)
                        {
                            Array.Copy(
                                derValues, length.Value,
                                tmp, 0,
                                tmp.Length
                                );
                        } // if

                        derValues = tmp;
                    } // if (node.Valid)

                    if (derValues.Length == 0)
                        break;
                } while (node.Valid);
            }
            else
            {
                // Definite form: the value is exactly a run of complete child TLVs, parsed until
                // no bytes remain.
                do
                {
                    int? length;
                    node = TLVNode.Create(derValues, out length);
                    // A null length here means a nested indefinite child whose size was not
                    // reported back, so the sibling boundary would be unknown.
                    if (!length.HasValue)
                        throw new Exception("Error creating TLVnode - length unknown after parsing.");

                    if (node.Valid)
                    {
                        nodes.Add(node);

                        Byte[] tmp = new Byte[derValues.Length - length.Value];
                        if (tmp.Length > 0)
                        {
                            Array.Copy(
                                derValues, length.Value,
                                tmp, 0,
                                tmp.Length
                                );
                        } // if

                        derValues = tmp;
                    } // if (node.Valid)
                } while (
                    derValues.Length > 0 &&
                    node.Valid
                    );
            }

            // Ist die Struktur nicht gültig, dann bereits hier Ausstieg. Zusätzliche
            // Prüfungen verursachen Inkonsistenzen.
            if (node != null && !node.Valid)
                throw new Exception(
                    "Der Unterknoten von " + this.GetType().FullName +
                    " mit dem Typ " + node.GetType().FullName +
                    " ist ungültig."
                    );

            childNodes = (TLVNode[])nodes.ToArray(typeof(TLVNode));
        } // ParseValue


        /// <summary>
        /// Bereitet den Typ und den Value älter decodiert zu einem Byte Array für DER auf.
        /// </summary>
        /// <returns>Der Typ und der Value mit Länge des Value codiert.</returns>
        private Byte[] Build()
        {
            MemoryStream ms = new MemoryStream();

            // Typ.
            ms.Write(Type, 0, Type.Length);

            Byte[] retValue;

            // Wert und Länge.
            Byte[] valueBytes = Value;
            // The length is always written in definite form, so input that used the indefinite
            // form comes back re-encoded in DER style.
            Byte[] valueLengthBytes = GetValueLengthBytes(valueBytes.Length);
            ms.Write(valueLengthBytes, 0, valueLengthBytes.Length);
            ms.Write(valueBytes, 0, valueBytes.Length);

            retValue = ms.ToArray();
            ms.Close();

            return retValue;
        } // Build()

        /// <summary>
        /// Erzeugt eine Instanz des richtigen ASNTLVNode - Typs, für die Übergabe des ASN.1 Dern.
        /// </summary>
        /// <param name="type">DER Type.</param>
        /// <param name="value">DER auch nicht verwendetenffer.</param>
        /// <returns>Instanz der richtigen Klasse.</returns>
        public static TLVNode Create(Byte[] type, Byte[] value)
        {
            return new TLVNode(type, value);
        } // Create(...)

        /// <summary>
        /// Erzeugt eine Instanz des richtigen ASNTLVNode - Typs, für die Übergabe des ASN.1 Dern.
        /// </summary>
        /// <param name="derBytes">Der Buffer.</param>
        /// <returns>Instanz der richtigen Klasse.</returns>
        public static TLVNode Create(Byte[] derBytes)
        {
            int? length;
            return Create(derBytes, out length);
        } // Create(...)

        /// <summary>
        /// Erzeugt eine Instanz des richtigen ASNTLVNode - Typs anhand des ASN.1 Nummernkreises. (Typen 0x00 - 0x07!).
        /// </summary>
        /// <param name="derBytes">Der Buffer.</param>
        /// <param name="length">Tatsächlich belegte Bytes im Buffer (wenn bekannt).</param>
        /// <returns>Instanz der richtigen Klasse.</returns>
        public static TLVNode Create(Byte[] derBytes, out int? length)
        {
            // Parametercheck.
            if (derBytes == null || derBytes.Length == 0)
                throw new ArgumentNullException("derBytes");

            byte[] typeBytes;
            byte[] valueBytes;
            ParseTLV(derBytes, out typeBytes, out valueBytes, out length);

            // A null length means the indefinite form; only constructed types can use it, so just
            // those get the constructors that scan for the end-of-contents marker.
            if (!length.HasValue)
            {
                switch (typeBytes[0])
                {
                    case (Byte)ASNType.Sequence: return new AsnSequence(valueBytes, out length);
                    case (Byte)ClassType.Set: return new AsnSet(valueBytes, out length);
                    default:
                        // 0xA0-0xAF are context-specific constructed tags [0]..[15]; the low
                        // nibble is passed on as the tag number.
                        if ((typeBytes[0] >= 0xA0) && (typeBytes[0] <= 0xAF))
                        {
                            return new AsnContext(valueBytes, (byte)(typeBytes[0] & 0x0f), out length);
                        }
                        else if ((typeBytes[0] >= 0x80) && (typeBytes[0] <= 0x8F))
                        {
                            return new AsnContextSpecific(valueBytes, (byte)(typeBytes[0] & 0x0f), out length);
                        }
                        else if ((typeBytes[0] & 0x20) != 0)
                        {
                            return new AsnConstructed(typeBytes, valueBytes, out length);
                        }
                        throw new NotImplementedException(
                            "Undefinite length of TLN node not supported for type " + typeBytes[0].ToString());
                } // switch(...)
            } // if

            // Definite length: pick the class by the first tag byte; unknown primitive tags fall
            // back to a plain TLVNode holding raw bytes.
            switch (typeBytes[0])
            {
                case (Byte)ASNType.Boolean: return new AsnBoolean(valueBytes);
                case (Byte)ASNType.Integer: return new AsnInteger(valueBytes);
                case (Byte)ASNType.BitString: return new AsnBitString(valueBytes);
                case (Byte)ASNType.OctetString: return new AsnOctetString(valueBytes);
                case (Byte)ASNType.Null: return new AsnNull();
                case (Byte)ASNType.ObjectIdentifier: return new AsnObjectIdentifier(valueBytes);
                case (Byte)ASNType.ObjectDescriptor: return new AsnObjectDescriptor(valueBytes);
                case (Byte)ASNType.External: return new AsnExternal(valueBytes);
                case (Byte)ASNType.Real: return new AsnReal(valueBytes);
                case (Byte)ASNType.Enumerated: return new AsnEnumerated(valueBytes);
                case (Byte)ASNType.EmbeddedPdv: return new AsnEmbeddedPdv(valueBytes);
                case (Byte)ASNType.UTF8String: return new AsnUtf8String(valueBytes);
                case (Byte)ASNType.NumericString: return new AsnNumericString(valueBytes);
                case (Byte)ASNType.PrintableString: return new AsnPrintableString(valueBytes);
                case (Byte)ASNType.TeletexString: return new AsnTeletexString(valueBytes);
                case (Byte)ASNType.VideotexString: return new AsnVideotexString(valueBytes);
                case (Byte)ASNType.IA5String: return new AsnIA5String(valueBytes);
                case (Byte)ASNType.UtcTime: return new AsnUtcTime(valueBytes);
                case (Byte)ASNType.GeneralizedTime: return new AsnGeneralizedTime(valueBytes);
                case (Byte)ASNType.GraphicString: return new AsnGraphicString(valueBytes);
                case (Byte)ASNType.VisibleString: return new AsnVisibleString(valueBytes);
                case (Byte)ASNType.GeneralString: return new AsnGeneralString(valueBytes);
                case (Byte)ASNType.UniversalString: return new AsnUniversalString(valueBytes);
                case (Byte)ASNType.BMPString: return new AsnBmpString(valueBytes);
                case (Byte)ASNType.Sequence: return new AsnSequence(valueBytes);
                case (Byte)ClassType.Set: return new AsnSet(valueBytes);
                default:
                    if ((typeBytes[0] >= 0xA0) && (typeBytes[0] <= 0xAF))
                    {
                        return new AsnContext(valueBytes, (byte)(typeBytes[0] & 0x0f));
                    }
                    if ((typeBytes[0] >= 0x80) && (typeBytes[0] <= 0x8F))
                    {
                        return new AsnContextSpecific(valueBytes, (byte)(typeBytes[0] & 0x0f));
                    }
                    // Any other tag with the constructed bit (0x20) set is parsed into child nodes
                    // generically.
                    if ((typeBytes[0] & 0x20) != 0)
                    {
                        return new AsnConstructed(typeBytes, valueBytes);
                    }
                    return new TLVNode(typeBytes, valueBytes);
            } // switch(...)
        } // Create(...)

        #endregion // gemeinsamkeit

        #region Interface IComparable

        /// <summary>
        /// Object comparison by given object. Try not to use it.
        /// </summary>
        public override bool Equals(Object obj)
        {
            byte[] compareArray = null;

            // Compares the encoded bytes, so nodes of different classes with equal encodings count
            // as equal; other argument types throw instead of returning false.
            if (obj is byte[])
                compareArray = (byte[])obj;
            else if (obj is TLVNode)
                compareArray = ((TLVNode)obj).Binary;
            else
                throw new Exception("obj is not of type byte[] or TLVNode");

            return AlleLio.Base.XiBinary.IsEqual(this.Binary, compareArray);
        } // Equals
        
        /// <summary>
        /// Erzeugt einen Hash-Code für den Knoten.
        /// </summary>
        /// <returns>Hash des Knotens.</returns>
        public override int GetHashCode()
        {
            byte[] buffer = Binary;

            // Hash over the same bytes Equals compares, so equal nodes get equal hash codes.
            CRC32 crc = new CRC32();
            return crc.ComputeIntHash(buffer);
        } // GetHashCode

        #endregion // Interface IComparable

        #region Toolbox

        /// <summary>
        /// True if the value is binary data.
        /// </summary>
        public Boolean ValueIsBinary
        {
            get { return i_ValueIsBinary; }
            set { i_ValueIsBinary = value; }

        } // ValueIsBinary

        /// <summary>
        /// True if the value is a string representation.
        /// </summary>
        public Boolean ValueIsText
        {
            get { return i_ValueIsText; }
            set { i_ValueIsText = value; }
        } // ValueIsText

        #region Strings

        /// <summary>
        /// The node name is not used to describe the node type. It can be used to describe the node within a
        /// structure. e.g. type: sequence, Node name: my test structure
        /// The node name takes the node type description if no node name is set.
        /// </summary>
        public String NodeName
        {
            get { return i_NodeName; }
            set { i_NodeName = value; }

        } // NodeName

        /// <summary>
        /// The node name is not used to describe the node type. It can be used to describe the node within a
        /// structure. e.g. type: sequence, Node name: my test structure.
        /// The node name takes the node type description if nothing exist.
        /// </summary>
        public virtual String NodeDesc
        {
            get { return i_NodeDesc; }
            set { i_NodeDesc = value; }

        } // NodeDesc

        /// <summary>
        /// Description of the node. Priority is first Node Name then the Ressource Manager
        /// translation then not translated name of the type.
        /// For own implementations of this method:
        /// do not trust that any node Name Informations exist and (if you need a type with a wrong length)
        /// prevent Access throws.
        /// </summary>
        public virtual String TypeDescription
        {
            get
            {
                // An explicit NodeName wins over the resource lookup.
                if (i_NodeName != null)
                    return i_NodeName;

                // Wurde ein Objekt mit dem Namen der Klasse hinterlegt?
                String found = SmallCsp.RM.Get(GetType().Name);

                if (found == null)
                    return GetType().Name;

                // An empty resource entry means "no translation", so the raw tag in hex is shown
                // instead.
                if (found.Length == 0)
                    return "ASN.1 Typ 0x" + TypeHexString;

                return found;
            } // get

        } // TypeDescription

        /// <summary>
        /// Representational string of the value. E.g. to combine type and value representation string.
        /// </summary>
        public virtual string ValueRepresentationString
        {
            get
            {
                if (ValueIsText)
                {
                    return Encoding.UTF8.GetString(Value);
                }
                else if (ValueIsBinary)
                {
                    return "(0x" + ValueHexString + ")";
                } // else if
                else
                {
                    // With neither flag set both views are shown, since the content might be text
                    // or binary.
                    return Encoding.UTF8.GetString(Value) + "  (0x" + ValueHexString + ")";
                } // else
            } // get
        } // ValueRepresentationString

        /// <summary>
        /// Representational string of the value. E.g. to combine type and value representation string.
        /// </summary>
        public virtual string ValueRepresentationMultilineString
        {
            get
            {
                if (ValueRepresentationString.Length == 0)
                    return "";
                return ValueRepresentationString + "\n\r";
            } // get
        } // ValueRepresentationMultilineString

        /// <summary>
        /// Representational string of the node. E.g. to combine type and value representation string.
        /// </summary>
        public virtual string RepresentationString
        {
            get
            {
                // No separator is added when the type description is empty.
                return TypeDescription + (TypeDescription.Length == 0 ? "" : ": ") + ValueRepresentationString;
            } // get
        } // RepresentationString

        /// <summary>
        /// Representational string of the node. E.g. to combine type and value representation string.
        /// </summary>
        public string RepresentationMultilineString
        {
            get
            {
                if (NodeDesc != null && NodeDesc.Length != 0)
                {
                    // Wraps the value in braces under NodeDesc; a value that is empty after Trim
                    // gives empty braces.
                    return NodeDesc + ": {\n\r" +
                        ValueRepresentationMultilineString.Trim() + "}\n\r";
                } // if
                else
                    return ValueRepresentationMultilineString;
            } // get
        } // RepresentationMultilineString

        /// <summary>
        /// Gets the representation tree node.
        /// </summary>
        /// <value>A node with the String Representation and the object.</value>
        public virtual AlleLio.Base.ObjectTreeNode RepresentationTreeNode
        {
            get
            {
                return new AlleLio.Base.ObjectTreeNode(RepresentationString, this);
            } // get
        } // RepresentationTreeNode

        #endregion // strings

        #region Tools

        /// <summary>
        /// Speichert die Struktur in eine Datei.
        /// </summary>
        /// <param name="fileName">Die Zieldatei.</param>
        public void Save(string fileName)
        {
            FileStream r = null;
            try
            {
                r = new FileStream(
                    fileName,
                    FileMode.Create,
                    FileAccess.Write);

                Byte[] data = Binary;
                r.Write(data, 0, data.Length);
            }
            catch
            {
                throw;
            }
            finally
            {
                if (r != null)
                    r.Close();
            }
        } // Save

        /// <summary>
        /// Prüft die Gültigkeit des Objektes an dieser Stelle.
        /// </summary>
        protected void ThrowIfNotValid()
        {
            if (!Valid)
                throw new Exception(GetType().Name + " structure is not valid.");
        } // ThrowIfNotValid

        #endregion // Tools

        #endregion // toolbox
    } // class TLVNode
    #endregion // TLVNode

    /// <summary>
    /// ASN.1 Boolean Type.
    /// </summary>
    [Serializable]
    public class AsnBoolean : TLVNode
    {
        /// <summary>
        /// Contructor for parsing a der encoded ASN.1 Boolean Type.
        /// </summary>
        /// <param name="derValue">The binary (type and data).</param>
        public AsnBoolean(Byte[] derValue)
            : base(new Byte[] { (Byte)ASNType.Boolean }, derValue) { }

        /// <summary>
        /// Contructor for creating an ASN.1 Boolean Type.
        /// </summary>
        /// <param name="valueBool">Bool value of the type.</param>
        public AsnBoolean(Boolean valueBool)
        {
            this.SetType((Byte)ASNType.Boolean);
            if (valueBool)
                Value = new Byte[] { 0xFF };
            else
                Value = new Byte[1];
        } // AsnBoolean

        /// <summary>
        /// Value as Boolean.
        /// </summary>
        public Boolean BooleanValue
        {
            get
            {
                if (Valid)
                    return Value[0] > 0;
                throw new Exception("Die ASN Boolean Struktur ist ungültig.");
            } // get
            set
            {
                if (value)
                    Value = new Byte[] { 0xFF };
                else
                    Value = new Byte[1];
            } // set
        } // BooleanValue

        /// <summary>
        /// String representation.
        /// </summary>
        public override string RepresentationString
        {
            get
            {
                return TypeDescription + ": " + BooleanValue.ToString();
            } // RepresentationString
        } // RepresentationString

        /// <summary>
        /// String representation of value.
        /// </summary>
        public override string ValueRepresentationString
        {
            get
            {
                return BooleanValue.ToString();
            } // RepresentationString
        } // ValueRepresentationString

        /// <summary>
        /// Type of instance valid.
        /// </summary>
        public override bool Valid
        {
            get
            {
                return
                    base.Valid &&
                    Type[0] == 0x01 &&
                    Value != null &&
                    Value.Length == 1;
            } // get
        } // Valid

    } // class BooleanASNTLVNode

    /// <summary>
    /// ASN.1 Integer Type.
    /// </summary>
    [Serializable]
    public class AsnInteger : TLVNode
    {
        /// <summary>
        /// Contructor for parsing a der encoded ASN.1 Integer Type.
        /// </summary>
        /// <param name="derValue">The binary (type and data).</param>
        public AsnInteger(Byte[] derValue)
            : base(new Byte[] { (Byte)ASNType.Integer }, derValue) { }

        /// <summary>
        /// Contructor for creating an ASN.1 Integer Type.
        /// </summary>
        /// <param name="intValue">Value to numberize.</param>
        public AsnInteger(Int64 intValue)
        {
            SetType((Byte)ASNType.Integer);

            // Minimal two's complement bytes, as DER requires (a leading zero byte only where the
            // high bit would otherwise make the value negative).
            this.Value = BigInteger.ValueOf(intValue).ToByteArray();
        } // AsnInteger

        /// <summary>
        /// Contructor for creating an ASN.1 Integer Type.
        /// </summary>
        /// <param name="intValue">Value to numberize.</param>
        public AsnInteger(BigInteger intValue)
            : base(new Byte[] { (Byte)ASNType.Integer }, intValue.ToByteArray())
        {
        } // AsnInteger


        /// <summary>
        /// Value as bignum.
        /// </summary>
        public BigInteger IntValue
        {
            get
            {
                // The value bytes are read as two's complement, as DER INTEGER requires.
                return new BigInteger(Value);
            } // get
            set
            {
                this.ValueHexString =
                    value.ToString(16).PadLeft(((value.BitLength / 8) + 1) * 2, '0');
            } // set
        } // IntValue

        /// <summary>
        /// String representation.
        /// </summary>
        public override string RepresentationString
        {
            get
            {
                try
                {
                    // Hängt von der Länge der Beigabe ab. Sehr lange Integerzahlen zB. sind nicht 
                    // konvertierbar.
                    return TypeDescription + ": " + IntValue.ToString();
                }
                catch
                {
                    return TypeDescription + ": 0x" + this.ValueHexString;
                } // catch
            } // RepresentationString
        } // RepresentationString

        /// <summary>
        /// String representation of value.
        /// </summary>
        public override string ValueRepresentationString
        {
            get
            {
                if (Value != null)
                {
                    BigInteger tempInt = new BigInteger(Value);
                    return tempInt.ToString(10) + " (" + tempInt.ToString(16).ToUpper() + ")";
                } // if else
                else
                {
                    return string.Empty;
                } // else
            } // get
        } // ValueRepresentationString

        /// <summary>
        /// Type of instance valid.
        /// </summary>
        public override bool Valid
        {
            get
            {
                return
                    base.Valid &&
                    Type[0] == 0x02 &&
                    Value != null &&
                    Value.Length != 0;
            } // get
        } // Valid

    } // IntegerASNTLVNode

    /// <summary>
    /// ASN.1 BitString Type.
    /// </summary>
    [Serializable]
    public class AsnBitString : TLVNode
    {
        /// <summary>
        /// Contructor for parsing a der encoded ASN.1 BitString Type.
        /// </summary>
        /// <param name="derValue">The binary (type and data).</param>
        public AsnBitString(Byte[] derValue)
            : base(new Byte[] { (Byte)ASNType.BitString }, derValue) { }

        /// <summary>
        /// Type of instance valid.
        /// </summary>
        public override bool Valid
        {
            get
            {
                return
                    base.Valid &&
                    Type[0] == 0x03;
            } // get
        } // Valid

        /// <summary>
        /// Wie viele Bits der letzten Byte werden von        
        /// der kodierten Binärnachricht nicht verwendet.
        /// </summary>
        /// <example>Wert ist 3 , dann werden die 3
        /// unteren Bits des letzten Bytes nicht verwendet</example>
        public Byte CutBits
        {
            get
            {
                // The first BIT STRING content byte gives the number of unused bits at the end
                // (0-7).
                if (Value == null || Value.Length == 0)
                    return 0;
                return Value[0];
            } // get
        } // CutBits

        /// <summary>
        /// Die Binärnachricht ohne Trimmung.
        /// </summary>
        public Byte[] UncutBitString
        {
            get
            {
                if (Value == null ||
                    Value.Length <= 1)
                    return new Byte[] { };

                // Drops the leading unused-bits byte, leaving only the bit data.
                return AlleLio.Base.XiBinary.SubSet(Value, 1, Value.Length - 1);
            } // get

        } // UncutBitString

        /// <summary>
        /// To bool arry.
        /// </summary>
        /// <returns>A bool Array.</returns>
        public bool[] ToBoolArray()
        {
            return AlleLio.Base.XiBinary.ToBoolArray(UncutBitString, CutBits);
        } // ToBoolArray

        /// <summary>
        /// String representation.
        /// </summary>
        public override string RepresentationString
        {
            get
            {
                return TypeDescription + ": " + ValueString;
            } // RepresentationString
        } // RepresentationString

        /// <summary>
        /// String representation of the value.
        /// </summary>
        public override string ValueRepresentationString
        {
            get
            {
                return ValueString;
            } // RepresentationString
        } // ValueRepresentationString

        /// <summary>
        /// Value as Bit String String.
        /// </summary>
        public string ValueString
        {
            get
            {
                if (Value == null || Value.Length == 0)
                {
                    return string.Empty;
                } // if
                else
                {
                    byte[] buffer = this.Value;

                    // Normalerweise Fehler anzeigen.
                    if (buffer.Length <= 1)
                        return "leer";

                    // Am Anfang steht die Information, wieviele Bits ignoriert werden.
                    Byte ignoreBits = buffer[0];

                    // Bitstring erzeugen.
                    string ret = AlleLio.Base.XiBinary.ToBitString(
                        AlleLio.Base.XiBinary.SubSet(buffer, 1, buffer.Length - 1),     // Restliche Byte.
                        (Byte)ignoreBits);    // Zu ignorierende Bits der ersten Byte.

                    return "0b" + ret;
                } // else
            } // get
        } // ValueString

    } // BitStringASNTLVNode

    /// <summary>
    /// ASN.1 Octet String Type.
    /// </summary>
    [Serializable]
    public class AsnOctetString : TLVNode
    {
        /// <summary>
        /// Contructor for creating an ASN.1 OctetString Type.
        /// </summary>
        public AsnOctetString()
        {
            SetType((Byte)ASNType.OctetString);
        } // AsnOctetString

        /// <summary>
        /// Contructor for parsing a der encoded ASN.1 OctetString Type.
        /// </summary>
        /// <param name="derValue">The binary (type and data).</param>
        public AsnOctetString(Byte[] derValue)
            : base(new Byte[] { (Byte)ASNType.OctetString }, derValue) { }

        /// <summary>
        /// Value as String.
        /// </summary>
        public String ValueString
        {
            get
            {
                if (Value == null || Value.Length == 0)
                {
                    return String.Empty;
                }
                else
                {
                    return Encoding.UTF8.GetString(Value);
                }
            } // get

        } // ValueString

        /// <summary>
        /// RepresentationMultilineString.
        /// </summary>
        /// <value>ValueMultilineString property.</value>
        /// <returns>A representation Multilinestring.</returns>
        public override AlleLio.Base.ObjectTreeNode RepresentationTreeNode
        {
            get
            {
                try
                {
                    // OCTET STRINGs often wrap a DER structure; this tries to show it as a subtree
                    // and falls back to the flat node if parsing fails.
                    return TLVNode.Create(this.Value).RepresentationTreeNode;
                }
                catch
                {
                    return base.RepresentationTreeNode;
                }
            } // get
        } // RepresentationTreeNode

        /// <summary>
        /// String representation.
        /// </summary>
        public override string RepresentationString
        {
            get
            {
                return TypeDescription + ": " + ValueString;
            } // get
        } // RepresentationString

        /// <summary>
        /// String representation of value.
        /// </summary>
        public override string ValueRepresentationString
        {
            get
            {
                return ValueHexString;
            } // RepresentationString
        } // ValueRepresentationString

        /// <summary>
        /// Type of instance valid.
        /// </summary>
        public override bool Valid
        {
            get
            {
                return
                    base.Valid &&
                    Type[0] == 0x04;
            } // get
        } // Valid
    } // OctetStringASNTLVNode

    /// <summary>
    /// ASN.1 Null Type.
    /// </summary>
    [Serializable]
    public class AsnNull : TLVNode
    {
        /// <summary>
        /// AsnNull standard contructor setting type and no data.
        /// </summary>
        public AsnNull()
            : base()
        {
        } // NullASNTLVNode

        /// <summary>
        /// String representation.
        /// </summary>
        public override string RepresentationString
        {
            get
            {
                return TypeDescription;
            } // RepresentationString
        } // RepresentationString

        /// <summary>
        /// Type of instance valid.
        /// </summary>
        public override bool Valid
        {
            get
            {
                return
                    base.Valid &&
                    Type[0] == 0x05 &&
                    (Value == null || Value.Length == 0);
            } // get
        } // Valid
    } // NullASNTLVNode

    /// <summary>
    /// ASN.1 Object Identifier Type.
    /// </summary>
    [Serializable]
    public class AsnObjectIdentifier : TLVNode
    {
        /// <summary>
        /// Contructor for creating an ASN.1 ObjectIdentifier Type.
        /// <param name="oidString">Der OctetString zur Konstruktion.</param>
        /// </summary>
        public AsnObjectIdentifier(String oidString)
            : base()
        {
            SetType((Byte)ASNType.ObjectIdentifier);
            OidString = oidString;
        } // AsnOid

        /// <summary>
        /// Contructor for parsing a der encoded ASN.1 ObjectIdentifier Type.
        /// </summary>
        /// <param name="derValue">The binary (type and data).</param>
        public AsnObjectIdentifier(Byte[] derValue)
            : base(new Byte[] { (Byte)ASNType.ObjectIdentifier }, derValue)
        {
        } // AsnOid

        /// <summary>
        /// Copy constructor (used for selective cast up for OIDs)
        /// </summary>
        public AsnObjectIdentifier(TLVNode node)
            : base(node)
        {
        } // AsnOid

        /// <summary>
        /// Value as oid String.
        /// </summary>
        public String OidString
        {
            get
            {
                Byte[] der = Value;

                ArrayList oidPart = new ArrayList();
                ArrayList oidNumbers = new ArrayList();

                #region Oid String(wird von rechts gelesen) erzeugen.

                for (int i = 0; i < der.Length; i++)
                {
                    // Ist das HighBit gesetzt?, Wert wird weitergeschoben (später im else Teil).
                    if (der[i] < 0x80)
                    {
                        // Setze LowBits in Stack für die Wertebestimmung und verschiebe sie nach links.
                        oidPart.Add(der[i]);

                        // Berechnung der Int Repräsentation.
                        int value = 0;
                        // Joins the collected 7-bit groups big-endian, e.g. 0x86 0x48 → 6 * 128 +
                        // 72 = 840.
                        for (int k = 0; k < oidPart.Count; k++)
                        {
                            value *= 128;
                            value += (Byte)oidPart[k];
                        } // for

                        // Erste Zahl? (Sie kann mehrere Bytes lang sein, z.B. 2.999 = 0x88 0x37.)
                        if (oidNumbers.Count == 0)
                        {
                            // 2. ersten Wert ausrechnen (eventuell 1-2 dann +80 also 8 zB kodiert 81 statt 01).
                            if (value / 40 > 2)
                            { // Sonderfall Wert + 80.
                                oidNumbers.Add(2);
                                oidNumbers.Add(value - 80);
                            } // if
                            else
                            { // Normalfall.
                                oidNumbers.Add(value / 40);
                                oidNumbers.Add(value % 40);
                            } // else
                        } // if
                        else
                        {
                            // Nach vorne kodierte Zahl.
                            oidNumbers.Add(value);
                        } // else

                        oidPart = new ArrayList();
                    } // if
                    else
                    {
                        // Highbit subtrahieren und nach rechts speichern.
                        oidPart.Add((Byte)(der[i] - 0x80));
                    } // else
                } // for

                #endregion // Oid String(wird von rechts gelesen) erzeugen.

                String ret = String.Empty;

                #region Zahlenkette

                for (int i = 0; i < oidNumbers.Count; i++)
                {
                    ret += Convert.ToString((int)oidNumbers[i], 10);

                    if (i < oidNumbers.Count - 1)
                        ret += ".";
                } // for(i..)

                #endregion // Zahlenkette

                return ret;
            } // get
            set
            {
                if (value == null)
                    throw new ArgumentNullException();

                try
                {
                    #region Zahlenkette der Länge nach ermitteln

                    // Check the given Oid Number Set: OId is allowed with 2 numbers,
                    // no statement is malicious OId.
                    String[] chain = value.Split('.');

                    int[] nums = new int[chain.Length];
                    if (chain.Length < 2)
                        throw new Exception("Ungültiger Object Identifier.");

                    #endregion // Zahlenkette der Länge nach ermitteln

                    #region Error

                    for (int i = 0; i < chain.Length; i++)
                        nums[i] = Convert.ToInt32(chain[i], 10);

                    #endregion // Error

                    // Store Der of 2 first numbers.
                    MemoryStream ms = new MemoryStream();
                    // Combines the first two arcs into one value, e.g. "1.2.840" → 1 * 40 + 2 = 42
                    // (0x2A), then 840.
                    int firstVal = nums[0] * 40 + nums[1];
                    WriteToStream(ms, firstVal);
                    for (int i = 2; i < chain.Length; i++)
                    {
                        WriteToStream(ms, nums[i]);
                    } // for

                    // Eigentliche größe ist kleiner, deswegen kann eine exakte Byte Liste erstellt werden.
                    Value = ms.ToArray();
                    ms.Close();
                } // try
                catch
                {
                    throw new Exception("Der übergebene Wert '" + value + "'ist kein gültiger Object Identifier!");
                } //catch
            } // set
        } // OidString

        private static void WriteToStream(Stream stream, int oidValue)
        {
            ArrayList temp = new ArrayList();
            Byte tempByte;
            int remain = oidValue;
            // Zur Oid Zahlenaufzählung kommen.
            do
            {
                // Splits into 7-bit groups, least significant first; e.g. 840 → [72, 6].
                tempByte = (Byte)(remain % 128);
                remain /= 128;

                temp.Add(tempByte);
            } while (remain > 0);

            // Invertierung der Liste wegen Kodierung.
            for (int k = temp.Count - 1; k >= 1; k--)
            {
                stream.WriteByte((Byte)((Byte)temp[k] + 0x80));
            } // for

            // Ergänzung des Höchsten Bytes.
            stream.WriteByte((Byte)temp[0]);
        } // WriteToStream

        /// <summary>
        /// The Description of the oid number.
        /// </summary>
        public String OidDescription
        {
            get
            {
                String redOid = OidString;
                String name = AlleLio.Cryptography.SmallCsp.RM.Get(redOid);
                if (name == null || name.Length == 0)
                    return redOid;
                return name;
            } // get
        } // OidDescription

        /// <summary>
        /// String representation of value.
        /// </summary>
        public override string ValueRepresentationString
        {
            get
            {
                return OidDescription;
            } // RepresentationString
        } // ValueRepresentationString

        /// <summary>
        /// Type of instance valid.
        /// </summary>
        public override bool Valid
        {
            get
            {
                return
                    base.Valid &&
                    Type[0] == 0x06 &&
                    Value != null &&
                    Value.Length != 0;
            } // get
        } // Valid

        /// <summary>
        /// Versucht einen OID - Value zu erstellen. Wird dieser nicht bekannt gibt es den HexString der Binary aus.
        /// </summary>
        /// <param name="l_node">Ursprünglicher TLV - Knoten</param>
        /// <returns>Der eigentliche Typ.</returns>
        public TLVNode CreateOIDValue(TLVNode l_node)
        {
            try
            {
                // Resource entries under "#o#" + OID name a type to build for that OID; a result
                // that still starts with "#o#" means no entry.
                String namedType = AlleLio.Cryptography.SmallCsp.RM.Get("#o#" + OidString);

                // Der Typ ist ein gut gepflegter FullTypeName oder nicht vorhanden.
                if (namedType != null && !namedType.StartsWith("#o#"))
                {
                    // Erstellung anfordern.
                    Type type = System.Type.GetType(namedType);
                    if (type != null)
                    {
                        // Only types with a constructor taking one TLVNode are used; any failure,
                        // including a constructor exception, leaves the original node unchanged.
                        ConstructorInfo myConstructor = type.GetConstructor(new Type[] { typeof(TLVNode) });
                        if (myConstructor != null)
                        {
                            object ret = myConstructor.Invoke(new object[] { l_node });
                            if (ret is TLVNode)
                            {
                                return (TLVNode)ret;
                            } // if (ret is TLVNode)
                        } // if (myConstructor != null)
                    } // if (type != null)
                } // if
            } // try
            catch { }
            // Wenn weiter oben nichts kommt, kommt hier der Ursprungszustand.
            return l_node;
        } // CreateOIDValue

    } // OidASNTLVNode

    /// <summary>
    /// ASN.1 ObjectDescriptor Type.
    /// </summary>
    [Serializable]
    public class AsnObjectDescriptor : TLVNode
    {
        /// <summary>
        /// Contructor for parsing a der encoded ASN.1 ObjectDescriptor Type.
        /// </summary>
        /// <param name="derValue">The binary (type and data).</param>
        public AsnObjectDescriptor(Byte[] derValue)
            : base(new Byte[] { (Byte)ASNType.ObjectDescriptor }, derValue) { }

        /// <summary>
        /// String representation.
        /// </summary>
        public override string RepresentationString
        {
            get
            {
                // ASCII decoding turns bytes above 0x7F into '?'.
                return TypeDescription + ": " + Encoding.ASCII.GetString(Value);
            } // RepresentationString
        } // RepresentationString
        /// <summary>
        /// String representation of value.
        /// </summary>
        public override string ValueRepresentationString
        {
            get
            {
                return Encoding.ASCII.GetString(Value);
            } // RepresentationString
        } // ValueRepresentationString
        /// <summary>
        /// Type of instance valid.
        /// </summary>
        public override bool Valid
        {
            get
            {
                return
                    base.Valid &&
                    Type[0] == 0x07;
            } // get
        } // Valid
    } // ObjectDescriptorASNTLVNode

    [Serializable]
    public class AsnExternal : TLVNode
    {
        /// <summary>
        /// Contructor for parsing a der encoded ASN.1 External Type.
        /// </summary>
        /// <param name="derValue">The binary (type and data).</param>
        public AsnExternal(Byte[] derValue)
            : base(new Byte[] { (Byte)ASNType.External }, derValue) { }

        /// <summary>
        /// Type of instance valid.
        /// </summary>
        public override bool Valid
        {
            get
            {
                return
                    base.Valid &&
                    Type[0] == 0x08;
            } // get
        } // Valid
    } // ExternalASNTLVNode

    [Serializable]
    public class AsnReal : TLVNode
    {
        /// <summary>
        /// Contructor for parsing a der encoded ASN.1 Real Type.
        /// </summary>
        /// <param name="derValue">The binary (type and data).</param>
        public AsnReal(Byte[] derValue)
            : base(new Byte[] { (Byte)ASNType.Real }, derValue) { }

        /// <summary>
        /// Type of instance valid.
        /// </summary>
        public override bool Valid
        {
            get
            {
                return
                    base.Valid &&
                    Type[0] == 0x09;
            } // get
        } // Valid
    } // RealASNTLVNode

    [Serializable]
    public class AsnEnumerated : TLVNode
    {
        /// <summary>
        /// Contructor for parsing a der encoded ASN.1 Enumerated Type.
        /// </summary>
        /// <param name="derValue">The binary (type and data).</param>
        public AsnEnumerated(Byte[] derValue)
            : base(new Byte[] { (Byte)ASNType.Enumerated }, derValue) { }

        /// <summary>
        /// Type of instance valid.
        /// </summary>
        public override bool Valid
        {
            get
            {
                return
                    base.Valid &&
                    Type[0] == 0x0A;
            } // get
        } // Valid

        /// <summary>
        /// String representation of value.
        /// </summary>
        public override string ValueRepresentationString
        {
            get
            {
                return "0x" + ValueHexString;
            } // RepresentationString
        } // ValueRepresentationString

    } // EnumeratedASNTLVNode

    [Serializable]
    public class AsnEmbeddedPdv : TLVNode
    {
        /// <summary>
        /// Contructor for parsing a der encoded ASN.1 EmbeddedPdv Type.
        /// </summary>
        /// <param name="derValue">The binary (type and data).</param>
        public AsnEmbeddedPdv(Byte[] derValue)
            : base(new Byte[] { (Byte)ASNType.EmbeddedPdv }, derValue) { }

        /// <summary>
        /// Type of instance valid.
        /// </summary>
        public override bool Valid
        {
            get
            {
                return
                    base.Valid &&
                    Type[0] == 0x0B;
            } // get
        } // Valid
    } // EmbeddedPdvASNTLVNode
    #region String types

    /// <summary>
    /// ASN.1 UTF8 String Type.
    /// </summary>
    [Serializable]
    public class AsnUtf8String : TLVNode
    {
        /// <summary>
        /// Contructor for parsing a der encoded ASN.1 UTF8StringASNTLVNode Type.
        /// </summary>
        public AsnUtf8String()
            : base(new Byte[] { (Byte)ASNType.UTF8String }, new Byte[] { }) { }

        /// <summary>
        /// Contructor for parsing a der encoded ASN.1 UTF8StringASNTLVNode Type.
        /// </summary>
        /// <param name="derValue">The binary (type and data).</param>
        public AsnUtf8String(Byte[] derValue)
            : base(new Byte[] { (Byte)ASNType.UTF8String }, derValue) { }

        /// <summary>
        /// Contructor for parsing a der encoded ASN.1 UTF8StringASNTLVNode Type.
        /// </summary>
        /// <param name="stringValue">Inhalt des Strings bei Erstellung.</param>
        public AsnUtf8String(String stringValue)
            : base(new Byte[] { (Byte)ASNType.UTF8String }, new Byte[] { })
        {
            // The base constructor runs with an empty value first; the UTF-8 bytes of the string
            // then replace it. A null string throws.
            Value = Encoding.UTF8.GetBytes(stringValue);
        } // UTF8StringASNTLVNode

        /// <summary>
        /// Type of instance valid.
        /// </summary>
        public override bool Valid
        {
            get
            {
                return
                    base.Valid &&
                    Type[0] == 0x0C;
            } // get
        } // Valid

        /// <summary>
        /// String representation.
        /// </summary>
        public override string RepresentationString
        {
            get
            {
                return ValueString;
            } // RepresentationString
        } // RepresentationString

        /// <summary>
        /// String representation of value.
        /// </summary>
        public override string ValueRepresentationString
        {
            get
            {
                return ValueString;
            } // RepresentationString
        } // ValueRepresentationString

        /// <summary>
        /// Value as String.
        /// </summary>
        public String ValueString
        {
            get
            {
                if (Value == null ||
                    Value.Length == 0)
                {
                    return string.Empty;
                } // if
                else
                {
                    return Encoding.UTF8.GetString(Value);
                } // else
            } // get
        } // ValueString

    } // UTF8StringASNTLVNode
    #endregion // String types
}
