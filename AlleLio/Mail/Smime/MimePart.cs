/*
 * Models a MIME entity as a tree: a leaf keeps its body in transfer-encoded form, and a part with
 * sub-parts is written as boundary-delimited children. Parse resets the fields, turns any line-end
 * style into CRLF and splits at the first blank line. It then moves Content-Type,
 * Content-Transfer-Encoding, Content-Disposition and MIME-Version out of the generic header table
 * into their own fields, and either stores the body or cuts it at the boundary into child parts
 * parsed the same way. Build goes the other way: it writes the generic fields and the typed
 * headers with their parameters, then the content or the children. The original parsed text is
 * kept and returned verbatim until a mutating member such as AddPart or a header setter discards
 * it, and the static helpers convert RFC 822 dates, RFC 2047 encoded words and invoice email
 * objects.
 */
using System;
using System.Collections;
using System.Text;
using System.Globalization;
using System.Collections.Specialized;

using AlleLio.Invoice;

namespace AlleLio.Mail.Smime
{
	/// <summary>
	/// Each instance is one node of the tree. When a parent is built, each child is rebuilt by its
	/// own Build, or re-emitted from its stored original text if nothing on it has changed.
	/// </summary>
	public class MimePart
	{
        /// <summary>
        /// Starting text for CheckBoundary when a part with sub-parts has no boundary of its own
        /// yet.
        /// </summary>
        private static readonly string StandardBoundary = "-AlleLioSemanticMail";

        /// <summary>
        /// Header names that ParseHeader takes out of the generic field table and that Build writes
        /// from dedicated fields; SetHeaderFieldValue redirects the last three of them to their
        /// properties.
        /// </summary>
        private static readonly string MimeVersionToken = "MIME-Version";
        private static readonly string ContentTypeToken = "Content-Type";
        private static readonly string ContentTransferEncodingToken = "Content-Transfer-Encoding";
        private static readonly string ContentDispositionToken = "Content-Disposition";
        /// <summary>
        /// States of the ParseParameterList loop: Token reads an attribute name up to '=', Value
        /// reads an unquoted value or switches to QuotedString on a leading quote, and QuotedPair
        /// marks a quote preceded by a backslash, so the search for the real closing quote goes on.
        /// </summary>
        private enum ParameterParsingStatus : int
        {
            QuotedPair = 0,
            QuotedString = 1,
            Value = 2,
            Token = 3,
        }
        /// <summary>
        /// Tries a fixed list of exact formats in turn and returns the first one that parses, so
        /// the order of the attempts decides which format wins when several could match; the
        /// exceptions of the failed attempts are swallowed.
        /// </summary>
        public static DateTime FromRfc822Date(string dateString)
        {
            try
            {
                // The first attempt uses the RFC 1123 pattern, which ends in a literal GMT instead
                // of a numeric zone offset.
                System.Globalization.DateTimeFormatInfo dtf = new CultureInfo("en-GB").DateTimeFormat;
                return DateTime.ParseExact(dateString, dtf.RFC1123Pattern, CultureInfo.CurrentCulture.DateTimeFormat);
            }
            catch
            {
            }

            // The remaining attempts all end in a numeric zone offset and differ only in an
            // optional weekday prefix, a one- or two-digit day and a two- or four-digit year,
            // always read with en-GB day and month names.
            try
            {
                return DateTime.ParseExact(dateString, $"dd MMM yyyy HH:mm:ss zzzz", new CultureInfo("en-GB").DateTimeFormat);
            }
            catch
            {
            }

            try
            {
                return DateTime.ParseExact(dateString, $"ddd, dd MMM yyyy HH:mm:ss zzzz", new CultureInfo("en-GB").DateTimeFormat);
            }
            catch
            {
            }

            try
            {
                return DateTime.ParseExact(dateString, $"dd MMM yy HH:mm:ss zzzz", new CultureInfo("en-GB").DateTimeFormat);
            }
            catch
            {
            }

            try
            {
                return DateTime.ParseExact(dateString, $"ddd, dd MMM yy HH:mm:ss zzzz", new CultureInfo("en-GB").DateTimeFormat);
            }
            catch
            {
            }

            try
            {
                return DateTime.ParseExact(dateString, $"d MMM yyyy HH:mm:ss zzzz", new CultureInfo("en-GB").DateTimeFormat);
            }
            catch
            {
            }

            try
            {
                return DateTime.ParseExact(dateString, $"ddd, d MMM yyyy HH:mm:ss zzzz", new CultureInfo("en-GB").DateTimeFormat);
            }
            catch
            {
            }

            try
            {
                return DateTime.ParseExact(dateString, $"d MMM yy HH:mm:ss zzzz", new CultureInfo("en-GB").DateTimeFormat);
            }
            catch
            {
            }

            try
            {
                return DateTime.ParseExact(dateString, $"ddd, d MMM yy HH:mm:ss zzzz", new CultureInfo("en-GB").DateTimeFormat);
            }
            catch
            {
            }

            // Reached only after every format has failed; the date properties further down catch
            // this and fall back to a default value.
            throw new Exception("string is no rfc 822 date");
        }

        public static string ToRfc822Date(DateTime date)
        {
            // The value is first converted to UTC so that the literal GMT suffix is correct;
            // English day and month names come from the en-GB format, and the day is written
            // without a leading zero.
            return date.ToUniversalTime().ToString("ddd, d MMM yyyy HH:mm:ss 'GMT'", new CultureInfo("en-GB").DateTimeFormat);
        }
        /// <summary>
        /// Erstellt aus dem angegebenen Wort ein geschütztes Wort (Wort in encapsulated Word)..
        /// </summary>
        /// <param name="word">Das zu schützende Wort..</param>
        /// <param name="charset">Der Zeichensatz..</param>
        /// <param name="encoding">Die Kodierung (Quoted-Printable oder Base64)..</param>
        /// <returns>Das geschützte Wort..</returns>
        public static string ToEncodedWord(string word, string charset, string encoding)
        {
            // A null word throws, but an empty word is returned as an empty string further down,
            // after the charset and encoding checks, so it still needs both of them.
            if (word == null)
            {
                throw new ArgumentNullException("word");
            }

            if ((charset == null) || (charset == ""))
            {
                throw new ArgumentNullException("charset");
            }

            if ((encoding == null) || (encoding == ""))
            {
                throw new ArgumentNullException("encoding");
            }

            if (word == string.Empty)
            {
                return string.Empty;
            }

            // Gibt es den Zeichensatz überhaupt??
            System.Text.Encoding Encoder = null;
            // An unknown charset name surfaces as a general Exception that wraps the lookup
            // failure.
            try
            {
                Encoder = System.Text.Encoding.GetEncoding(charset);
            }
            catch (Exception exs)
            {
                throw new Exception("unknown char-set '" + charset + "'", exs);
            }

            string encodingType = null;
            // The comparison is case-sensitive, so only the lower-case names 'quoted-printable'
            // and 'base64' are accepted; any other spelling throws.
            if (string.Compare(encoding, "quoted-printable") == 0)
            {
                encodingType = "Q";
            }
            else if (string.Compare(encoding, "base64") == 0)
            {
                encodingType = "B";
            }
            else
            {
                throw new Exception("unknown encoding type! Allowed values: Quoted-Printable, Base64");
            }

            // Prefix of the first encoded word; for charset "UTF-8" and base64 it is "=?UTF-8?B?".
            string encodedTemp = "=?" + charset + "?" + encodingType + "?";

            byte[] titleBytes = Encoder.GetBytes(word);

            string encodedTitle = "";
            if (encodingType.CompareTo("Q") == 0)
            {
                // The Q text is split below wherever it holds a soft line break "=\r\n", and each
                // piece becomes one encoded word.
                encodedTitle = QuotedPrintable.Encode(titleBytes, 56);
            }
            else
            {
                encodedTitle = System.Convert.ToBase64String(titleBytes);
            }

            // Splits the encoded text into chunks and closes each one with "?=". Every chunk after
            // the first starts on a folded continuation line "\r\n\t" with the same prefix, so the
            // header value becomes a sequence of complete encoded words.
            int i = 0;
            while (i < encodedTitle.Length)
            {
                if (i > 0)
                {
                    encodedTemp = encodedTemp + "\r\n\t=?" + charset + "?" + encodingType + "?";
                }

                string sl;
                if (encodingType == "Q")
                {
                    // A soft line break ends the current chunk; the three characters "=\r\n" are
                    // skipped and end up in no word.
                    int nextcrlf = encodedTitle.IndexOf("=\r\n", i);
                    if (nextcrlf >= i)
                    {
                        sl = encodedTitle.Substring(i, nextcrlf - i);
                        i = nextcrlf + 3;
                    }
                    else
                    {
                        sl = encodedTitle.Substring(i);
                        i = encodedTitle.Length;
                    }
                }
                else
                {
                    // Base64 chunks are 56 characters, a multiple of four, so every chunk but the
                    // last holds whole base64 groups. For 130 encoded characters the chunks are
                    // 56, 56 and then 130 % 56 = 18.
                    int len = 56;	// Maximallänge vorgegeben
                    if ((encodedTitle.Length - i) < 56)
                    {
                        len = encodedTitle.Length % 56;
                    }

                    sl = encodedTitle.Substring(i, len);
                    i = i + len;
                }

                // Closes the encoded word that was just appended.
                encodedTemp = encodedTemp + sl + "?=";
            }
            return encodedTemp;
        }
        /// <summary>
        /// Decodes an RFC 2047 encoded word back into text; null, empty and non-encoded values come
        /// back unchanged, and any exception during decoding also returns the input as it was.
        /// </summary>
        public static string FromEncodedWord(string word)
        {
            if ((word == null) || (word == string.Empty))
            {
                return word;
            }

            try
            {
                string ret = string.Empty;

                // Only values that start with "=?", end with "?=" and are longer than six
                // characters are treated as encoded; anything else, including plain text with an
                // encoded word in the middle, is returned as is.
                if (word.StartsWith("=?") && word.EndsWith("?=") && (word.Length > 6))
                {
                    // Alle encodierten Wörter..
                    string[] encodedWords = word.Replace("?==?", "?=\r=?").Split('\r');
                    if (encodedWords.Length > 1)
                    {
                        for (int encWord = 0; encWord < encodedWords.Length; encWord++)
                        {
                            ret = ret + FromEncodedWord(encodedWords[encWord]);
                        }
                    }
                    else
                    {
                        string encType = null;
                        string charset = null;

                        // Takes "=?charset?type?text?=" apart at its question marks. For
                        // "=?UTF-8?Q?a_b?=" the second '?' is at 7, giving charset "UTF-8"; the
                        // third is at 9, giving type "Q"; the text runs from 10 up to the "?=" at
                        // 13, giving "a_b".
                        for (int encWord = 0; encWord < encodedWords.Length; encWord++)
                        {
                            int seccInd = encodedWords[encWord].IndexOf('?', 2);
                            if (seccInd > 0)
                            {
                                string newCharset = encodedWords[encWord].Substring(2, seccInd - 2);
                                if ((newCharset != charset) && (charset != null))
                                {
                                    break; // Alle Wörter müssen den gleichen Zeichensatz haben..
                                }
                                charset = newCharset;

                                int thirdInd = encodedWords[encWord].IndexOf('?', seccInd + 1);
                                if (thirdInd < 0)
                                {
                                    break; // Es kann aufgrund der Syntax nicht nur einen ? geben..
                                }

                                string newEncType = encodedWords[encWord].Substring(seccInd + 1, thirdInd - seccInd - 1);
                                if ((newEncType != encType) && (encType != null))
                                {
                                    break; // Alle Wörter müssen die gleiche Kodierung haben..
                                }
                                encType = newEncType;

                                if (thirdInd > 0)
                                {
                                    // Without a closing "?=" the text runs to the end of the word.
                                    int textend = encodedWords[encWord].IndexOf("?=", thirdInd + 1);
                                    if (textend < 0)
                                    {
                                        textend = encodedWords[encWord].Length;
                                    }

                                    ret = ret + encodedWords[encWord].Substring(thirdInd + 1, textend - thirdInd - 1);
                                }
                            }
                        }

                        byte[] decodedBytes = null;

                        // If the charset or the type could not be read, the collected text is
                        // returned without decoding.
                        if ((encType == null) || (charset == null))
                        {
                            return ret;
                        }

                        // The encoding tag is compared case-insensitively, and the long names are
                        // accepted too. An unknown tag returns the text still encoded. In the Q
                        // encoding '_' stands for a space (RFC 2047 4.2).
                        if ((encType.ToLower() == "q") || (encType.ToLower() == "quoted-printable"))
                        {
                            decodedBytes = QuotedPrintable.Decode(ret.Replace('_', ' '));
                        }
                        else if ((encType.ToLower() == "b") || (encType.ToLower() == "base64"))
                        {
                            decodedBytes = System.Convert.FromBase64String(ret);
                        }
                        else
                        {
                            return ret;
                        }

                        // The bytes are read with the named charset. An unknown charset or
                        // malformed base64 throws, and the catch below then returns the original
                        // input.
                        return System.Text.Encoding.GetEncoding(charset).GetString(decodedBytes);
                    }
                }
                else
                {
                    ret = word;
                }

                return ret;
            }
            catch
            {
                return word;
            }
        }

        /// <summary>
        /// Moves the PDF and the invoice XML of a SendInvoice into the email's attachment array,
        /// ahead of any attachments already there, and then builds the part through Create(Email).
        /// The passed object is changed: PdfName, XmlName and InvoiceXml are cleared, so calling
        /// this a second time adds neither attachment again.
        /// </summary>
        public static MimePart Create(SendInvoice sendInvoice)
        {
            if (null == sendInvoice)
            {
                throw new ArgumentNullException("sendInvoice");
            }
            if (null == sendInvoice.Email)
            {
                throw new ArgumentNullException("sendInvoice.Email");
            }
            if (null == sendInvoice.Email.Header)
            {
                throw new ArgumentNullException("sendInvoice.Email.Header");
            }

            SendInvoice              si  = sendInvoice;

            AlleLio.Invoice.Attachment pdfAttachment = null;
            AlleLio.Invoice.Attachment xmlAttachment = null;

            int numberOfAttachments = 0;
            // The PDF is added only when there is content and a non-empty PdfName; it goes out as
            // application/octet-stream in base64.
            if (null != si.Pdf &&
                null != si.Email.Header.Attachments &&
                null != si.Email.Header.Attachments.PdfName &&
                String.Empty != si.Email.Header.Attachments.PdfName)
            {
                pdfAttachment = new AlleLio.Invoice.Attachment();
                pdfAttachment.Name = si.Email.Header.Attachments.PdfName;
                pdfAttachment.Content = si.Pdf;
                pdfAttachment.ContentType = "application/octet-stream";
                pdfAttachment.ContentTransferEncoding = "base64";
                numberOfAttachments++;
                si.Email.Header.Attachments.PdfName = null; // Vermeide Duplikate im Folgenden..
            }
            if (null != si.InvoiceXml &&
                String.Empty != si.InvoiceXml &&
                null != si.Email.Header.Attachments &&
                null != si.Email.Header.Attachments.XmlName &&
                String.Empty != si.Email.Header.Attachments.XmlName)
            {
                xmlAttachment = new AlleLio.Invoice.Attachment();
                // The XML text is stored as UTF-8 bytes and sent as text/xml in quoted-printable.
                xmlAttachment.Content = System.Text.Encoding.UTF8.GetBytes(si.InvoiceXml);
                xmlAttachment.Name = si.Email.Header.Attachments.XmlName;
                xmlAttachment.ContentTransferEncoding = "quoted-printable";
                xmlAttachment.ContentType = "text/xml";
                numberOfAttachments++;
                si.InvoiceXml = null; // Vermeide Duplikate im Folgenden..
                si.Email.Header.Attachments.XmlName = null; // Vermeide Duplikate im Folgenden..
            }

            // Attachments is non-null here, because each of the two branches above required it.
            // The array grows so that the new attachments take the first slots: with 3 existing
            // entries and both new ones, the length becomes 5, the old entries move to indexes 2
            // to 4, the PDF goes to 0 and the XML to 1.
            if (numberOfAttachments > 0)
            {
                if (null == si.Email.Header.Attachments.Attachment)
                {
                    si.Email.Header.Attachments.Attachment = new AlleLio.Invoice.Attachment[numberOfAttachments];
                }
                else
                {
                    AlleLio.Invoice.Attachment[] temp = si.Email.Header.Attachments.Attachment;
                    si.Email.Header.Attachments.Attachment = new AlleLio.Invoice.Attachment[temp.Length + numberOfAttachments];
                    Array.Copy(temp, 0, si.Email.Header.Attachments.Attachment, numberOfAttachments, temp.Length);
                }
            }
            // Fills the free front slots in a fixed order, PDF first, then XML.
            int attachmentsOffset = 0;
            if (null != pdfAttachment)
            {
                si.Email.Header.Attachments.Attachment[attachmentsOffset++] = pdfAttachment;
            }
            if (null != xmlAttachment)
            {
                si.Email.Header.Attachments.Attachment[attachmentsOffset++] = xmlAttachment;
            }

            return MimePart.Create(si.Email);
        }

        /// <summary>
        /// Builds a multipart/mixed part whose first child is the body text and whose further
        /// children are the attachments, in array order. A missing Attachments object is created on
        /// the passed email as a side effect.
        /// </summary>
        public static MimePart Create(Email email)
        {
            if (null == email)
            {
                throw new ArgumentNullException("email");
            }
            if (null == email.Header)
            {
                throw new ArgumentNullException("email.Header");
            }

            MimePart mimePart = new MimePart();
            mimePart.ContentType = "multipart/mixed";

            MimePart textPart = new MimePart();
            if (null != email.ContentType)
            {
                textPart.ContentType = email.ContentType;
            }
            else
            {
                textPart.ContentType = "text/plain";
            }
            // Charset and transfer encoding must be set before ContentString, because its setter
            // encodes the body with the charset and encoding in force at that moment; moving these
            // lines below it would store the body unencoded.
            textPart.CharSet = "utf-8";
            textPart.Encoding = System.Text.Encoding.UTF8;
            textPart.ContentTransferEncoding = "quoted-printable";
            string body = email.Body;
            if (null == body)
            {
                body = "";
            }
            // A null body is sent as an empty text part, so the text part is always the first
            // child.
            textPart.ContentString = body;
            mimePart.AddPart(textPart);

            MimePart attachmentPart = new MimePart();
            if (null == email.Header.Attachments)
            {
                email.Header.Attachments = new AlleLio.Invoice.EmailHeaderAttachments();
            }
            if (null != email.Header.Attachments.Attachment && email.Header.Attachments.Attachment.Length != 0)
            {
                foreach (AlleLio.Invoice.Attachment attachment in email.Header.Attachments.Attachment)
                {
                    attachmentPart = new MimePart();
                    // Each attachment becomes its own leaf part; a missing transfer encoding falls
                    // back to base64 and a missing content type to application/octet-stream.
                    attachmentPart.ContentDisposition = "attachment";
                    attachmentPart.Encoding = System.Text.Encoding.UTF8;
                    if (null != attachment.ContentTransferEncoding)
                    {
                        attachmentPart.ContentTransferEncoding = attachment.ContentTransferEncoding;
                    }
                    else
                    {
                        attachmentPart.ContentTransferEncoding = "base64";
                    }
                    if (null != attachment.ContentType)
                    {
                        attachmentPart.ContentType = attachment.ContentType;
                    }
                    else
                    {
                        attachmentPart.ContentType = "application/octet-stream";
                    }
                    // Content is set after ContentTransferEncoding, because its setter encodes the
                    // bytes with that encoding: base64 text with line breaks, or formatted
                    // quoted-printable. The name goes into the Content-Type name parameter, not
                    // into a Content-Disposition filename.
                    attachmentPart.Content = attachment.Content;
                    if (null != attachment.Name)
                    {
                        attachmentPart.Name = attachment.Name;
                    }
                    mimePart.AddPart(attachmentPart);
                }
            }

            return mimePart;
        }

		/// <summary>
		/// Filled from a MIME-Version header by ParseHeader; Build always writes "1.0" and does not
		/// read these fields.
		/// </summary>
		private byte  i_MimeVersion					= 1;
		private byte  i_MimeSubVersion				= 0;
		/// <summary>
		/// Raw text of the parsed MIME-Version header.
		/// </summary>
		private string i_MimeVersionAttachment		= string.Empty;
		/// <summary>
		/// Every header field except the four typed ones, keyed by name as it appeared, with keys
		/// compared case-sensitively; GetHeaderFieldValue adds a case-insensitive fallback on top.
		/// </summary>
		private HybridDictionary i_HeaderFieldTable	= null; // Hashtable mit Inhalt des Header, nicht der Attachments?
		
		/// <summary>
		/// The text last given to Parse. While it is non-empty the part counts as unchanged, and
		/// MimePartString returns it verbatim instead of rebuilding.
		/// </summary>
		protected string i_UnchangedContent = string.Empty;
		
		/// <summary>
		/// Empty means no error has been recorded; a later error overwrites an earlier one.
		/// </summary>
		protected string i_ParseError = string.Empty;

		/// <summary>
		/// Text before the first boundary line and after the closing boundary line of a multipart
		/// body.
		/// </summary>
		protected string i_Preamble	= string.Empty;
		protected string i_Epilog	= string.Empty;
		/// <summary>
		/// The body exactly as it is transmitted, for example base64 or quoted-printable text;
		/// ContentString and Content decode it on read.
		/// </summary>
		protected string i_Content	= string.Empty;
		protected System.Text.Encoding i_Encoding	= System.Text.Encoding.UTF8;

		protected string i_ContentTransferEncoding	= string.Empty;

		protected string i_ContentType				= string.Empty;
		/// <summary>
		/// Content-Type parameters other than charset, name and boundary, which have their own
		/// fields; the parser stores the keys in lower case.
		/// </summary>
		protected Hashtable i_ContentTypeAttributes	= null;
		
		protected string i_Boundary					= string.Empty;
		/// <summary>
		/// Child parts; a part with at least one child is written as multipart.
		/// </summary>
		protected ArrayList i_Parts					= null;

		protected string i_Name						= string.Empty;
		protected string i_CharSet					= string.Empty;
		
		protected string i_ContentDisposition		= string.Empty;
		/// <summary>
		/// Content-Disposition parameters other than filename, which has its own field.
		/// </summary>
		protected Hashtable i_ContentDispositionAttributes	= null;
		protected string i_FileName					= string.Empty;

		//---------------------------------------------------------------------------------
		// Constructors and parsing
		//---------------------------------------------------------------------------------
		
		public MimePart()
		{
			// Alles Felder initialisieren
			i_HeaderFieldTable				= new HybridDictionary();

			// The collections start empty and non-null, which Build, CheckBoundary and PartCount
			// rely on.
			i_ContentTypeAttributes			= new Hashtable();

			i_ContentDispositionAttributes	= new Hashtable();
			
			i_Parts = new ArrayList();
		}

        /// <summary>
        /// Does not chain to the parameterless constructor; Parse starts with Reset, which creates
        /// the collections.
        /// </summary>
        public MimePart(string mimePartString)
        {
            Parse(mimePartString);
        }

        public MimePart(byte[] mimePartBytes)
        {
            // The bytes are read as ASCII, so any byte above 127 turns into '?' before parsing.
            string mimePartString = Encoding.ASCII.GetString(mimePartBytes);
            Parse(mimePartString);
        }


        /// <summary>
        /// Builds the same structure as Create(Email) into this instance, but a missing Attachments
        /// object is left as it is, and then no attachment parts are added.
        /// </summary>
        public MimePart(Email email) : this()
        {
            if (null == email)
            {
                throw new ArgumentNullException("email");
            }

            ContentType = "multipart/mixed";

            MimePart textPart = new MimePart();
            if (null != email.ContentType)
            {
                textPart.ContentType = email.ContentType;
            }
            else
            {
                textPart.ContentType = "text/plain";
            }
            textPart.CharSet = "utf-8";
            textPart.Encoding = System.Text.Encoding.UTF8;
            textPart.ContentTransferEncoding = "quoted-printable";
            string body = email.Body;
            if (null == body)
            {
                body = "";
            }
            textPart.ContentString = body;
            this.AddPart(textPart);

            MimePart attachmentPart = new MimePart();
            if (null != email.Header.Attachments && null != email.Header.Attachments.Attachment)
            {
                if (email.Header.Attachments.Attachment.Length != 0)
                {
                    foreach (AlleLio.Invoice.Attachment attachment in email.Header.Attachments.Attachment)
                    {
                        attachmentPart = new MimePart();
                        attachmentPart.ContentDisposition = "attachment";
                        attachmentPart.Encoding = System.Text.Encoding.UTF8;
                        if (null!= attachment.ContentTransferEncoding)
                        {
                            attachmentPart.ContentTransferEncoding = attachment.ContentTransferEncoding;
                        }
                        else
                        {
                            attachmentPart.ContentTransferEncoding = "base64";
                        }
                        if (null != attachment.ContentType)
                        {
                            attachmentPart.ContentType = attachment.ContentType;
                        }
                        else
                        {
                            attachmentPart.ContentType = "application/octet-stream";
                        }
                        attachmentPart.Content = attachment.Content;
                        if (null != attachment.Name)
                        {
                            attachmentPart.Name = attachment.Name;
                        }
                        this.AddPart(attachmentPart);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the parsed and built state to the defaults of a new part; i_UnchangedContent and
        /// i_ParseError are not touched here.
        /// </summary>
        public void Reset()
        {
            i_HeaderFieldTable = new HybridDictionary();
            i_ContentTypeAttributes = new Hashtable();
            i_ContentDispositionAttributes = new Hashtable();

            i_Boundary = string.Empty;
            i_Parts = new ArrayList();
            i_Content = string.Empty;
            i_ContentDisposition = string.Empty;
            i_ContentType = string.Empty;
            i_ContentTransferEncoding = string.Empty;
            i_FileName = string.Empty;
            i_CharSet = string.Empty;
            i_Name = string.Empty;
            i_Preamble = string.Empty;
            i_Epilog = string.Empty;

            i_MimeVersionAttachment = string.Empty;
            i_MimeVersion = 1;
            i_MimeSubVersion = 0;
            i_Encoding = System.Text.Encoding.UTF8;
        }

        //---------------------------------------------------------------------------------
        // Methods and properties for composition the mimepart
        //---------------------------------------------------------------------------------	
        public string GetMimePartString(bool includingMimeVersionHeader, bool includingMessageFields, bool overwriteUnchanged)
        {
            // This overload always includes the preamble and the epilog.
            return GetMimePartString(includingMimeVersionHeader, includingMessageFields, true, true, overwriteUnchanged);
        }

        public string GetMimePartString(bool includingMimeVersionHeader, bool includingMessageFields, bool includingPreamble, bool includingEpilog, bool overwriteUnchanched)
        {
            // For an unchanged parsed part the original text is returned and the flags are
            // ignored; only overwriteUnchanched forces a rebuild.
            if (!overwriteUnchanched && ContentUnchanged)
            {
                return i_UnchangedContent;
            }
            else
            {
                return Build(includingMimeVersionHeader, includingMessageFields, includingPreamble, includingEpilog);
            }
        }

        public string MimePartString
        {
            get
            {
                // The getter gives the original text or a full build with every optional section.
                if (ContentUnchanged)
                {
                    return i_UnchangedContent;
                }
                else
                {
                    return Build(true, true, true, true);
                }
            }
            set
            {
                // Setting replaces the whole state of the part with the result of parsing the new
                // text.
                Parse(value);
            }
        }


        /// <summary>
        /// Writes the part in this order: generic header fields, MIME-Version, Content-Type with
        /// its parameters on folded lines, Content-Transfer-Encoding, Content-Disposition with
        /// filename and parameters, a blank line, then the children or the encoded content, and
        /// finally the epilog.
        /// </summary>
        protected string Build(bool includingMimeVersion, bool includingMessageFields, bool includingPreamble, bool includingEpilog)
        {
            string fieldBody;

            StringBuilder sb = new StringBuilder("");

            if (includingMessageFields)
            {
                foreach (string fieldName in i_HeaderFieldTable.Keys)
                {
                    fieldBody = i_HeaderFieldTable[fieldName] as string;
                    if (fieldBody != null)
                    {
                        sb.Append(fieldName + ": " + fieldBody + "\r\n");
                    }
                }
            }

            if (includingMimeVersion == true)
            {
                sb.Append(MimeVersionToken + ": 1.0" + "\r\n");
            }

            // The ContentType getter never returns an empty string, because it falls back to a
            // default, so a Content-Type line is always written.
            if (this.ContentType.Length > 0)
            {
                sb.Append(ContentTypeToken + ": " + ContentType);
                if (this.i_CharSet.Length > 0)
                {
                    sb.Append(";\r\n\tcharset=\"" + i_CharSet + "\"");
                }

                if (this.i_Name.Length > 0)
                {
                    sb.Append(";\r\n\tname=\"" + i_Name + "\"");
                }

                if (i_ContentTypeAttributes.Count > 0)
                {
                    foreach (string key in i_ContentTypeAttributes.Keys)
                    {
                        // Every parameter value is written inside double quotes, whether or not it
                        // would be a valid token on its own.
                        sb.Append(";\r\n\t" + key + "=\"" + i_ContentTypeAttributes[key]?.ToString() + "\"");
                    }
                }

                // Reading Boundary runs CheckBoundary, which picks or adjusts the boundary; the
                // loops below use i_Boundary directly and rely on this call having set it first.
                if (i_Parts.Count > 0)
                {
                    sb.Append(";\r\n\tboundary=\"" + this.Boundary + "\"");
                }
                sb.Append("\r\n");
            }

            if (this.ContentTransferEncoding.Length > 0)
            {
                sb.Append(ContentTransferEncodingToken + ": " + ContentTransferEncoding + "\r\n");
            }

            // The ContentDisposition getter falls back to "attachment", so the check on
            // i_ContentDisposition decides: the header is written only when a disposition was set
            // or parsed.
            if (this.ContentDisposition.Length > 0 && this.i_ContentDisposition != null && this.i_ContentDisposition != String.Empty)
            {
                sb.Append(ContentDispositionToken + ": " + this.i_ContentDisposition);
                if (this.i_FileName.Length > 0)
                {
                    sb.Append(";\r\n\tfilename=\"" + this.i_FileName + "\"");
                }

                if (i_ContentDispositionAttributes.Count > 0)
                {
                    foreach (string key in i_ContentDispositionAttributes.Keys)
                    {
                        sb.Append(";\r\n\t" + key + "=\"" + i_ContentDispositionAttributes[key]?.ToString() + "\"");
                    }
                }
                sb.Append("\r\n");
            }

            // Blank line that ends the header section.
            sb.Append("\r\n");


            if (this.i_Parts.Count > 0)
            {
                // With children, one more CRLF comes before the preamble or the first boundary
                // line.
                sb.Append("\r\n");
                if (includingPreamble && this.i_Preamble.Length > 0)
                {
                    sb.Append(this.i_Preamble + "\r\n");
                }
            }
            foreach (MimePart subPart in this.i_Parts)
            {
                sb.Append("--" + this.i_Boundary + "\r\n");

                // Each child is written without MIME-Version but with its own header fields,
                // preamble and epilog; a parsed child that was not changed returns its original
                // text.
                string mimePartStringTemp = subPart.GetMimePartString(false, true, true, true, false);
                // Only reserves room ahead of the append and has no effect on the output.
                int needCapacity = sb.Length + mimePartStringTemp.Length + 10 + this.i_Boundary.Length;
                if (this.i_Epilog != null) { needCapacity += this.i_Epilog.Length; }
                sb.EnsureCapacity(needCapacity);
                sb.Append(mimePartStringTemp);

                sb.Append("\r\n");
            }

            if (this.i_Parts.Count > 0)
            {
                // Closing delimiter "--boundary--" after the last child.
                sb.Append("--" + this.i_Boundary + "--" + "\r\n");
            }
            else
            {
                // A leaf writes its content as stored, that is, already transfer-encoded.
                int needCapacity = sb.Length + this.EncodedContent.Length + 4;
                if (this.i_Epilog != null) { needCapacity += this.i_Epilog.Length; }
                sb.EnsureCapacity(needCapacity);
                sb.Append(this.EncodedContent);
                sb.Append("\r\n");
            }

            // Bei der Ausgabe von serialisierten Objekten können "fertige" Mimeparts noch ein Epilog haben
            if (includingEpilog && this.i_Epilog.Length > 0)
            {
                sb.Append(this.i_Epilog + "\r\n");
            }

            return sb.ToString();
        }

        public string GetHeaderFieldValue(string fieldName)
        {
            // Looks the name up exactly first, then by a case-insensitive scan, so "subject" finds
            // a stored "Subject"; a missing field gives an empty string, not null. The typed
            // headers are not in the table after parsing, so asking for them here gives an empty
            // string.
            fieldName = CheckElsewhereHandled(fieldName);
            if (!i_HeaderFieldTable.Contains(fieldName))
            {
                foreach (string key in i_HeaderFieldTable.Keys)
                {
                    if (String.Compare(fieldName, key, true) == 0)
                    {
                        return i_HeaderFieldTable[key] as string;
                    }
                }
                return string.Empty;
            }
            else
            {
                return i_HeaderFieldTable[fieldName] as string;
            }
        }

        public void SetHeaderFieldValue(string fieldName, string fieldBody)
        {
            // Any call marks the part as changed, so the next MimePartString rebuilds it.
            ContentUnchanged = false;

            // The three typed headers are matched case-insensitively and go to their properties as
            // whole values. For "text/plain; charset=utf-8" the full text becomes ContentType and
            // is not split into parameters.
            if (String.Compare(fieldName, ContentTypeToken, true) == 0)
            {
                ContentType = fieldBody;
                return;
            }
            if (String.Compare(fieldName, ContentTransferEncodingToken, true) == 0)
            {
                ContentTransferEncoding = fieldBody;
                return;
            }
            if (String.Compare(fieldName, ContentDispositionToken, true) == 0)
            {
                ContentDisposition = fieldBody;
                return;
            }

            // Keys are matched exactly here, so "subject" and "Subject" become two separate
            // entries. A null body removes an existing field and adds nothing new.
            if (i_HeaderFieldTable.Contains(fieldName))
            {
                if (null == fieldBody)
                {
                    i_HeaderFieldTable.Remove(fieldName);
                }
                else
                {
                    i_HeaderFieldTable[fieldName] = fieldBody;
                }
            }
            else
            {
                if (null != fieldBody)
                {
                    i_HeaderFieldTable.Add(fieldName, fieldBody);
                }
            }
        }

        /// <summary>
        /// Derived from whether original text is stored. Setting it to false drops the text so the
        /// next read rebuilds; setting it to true stores the currently built text.
        /// </summary>
        private bool ContentUnchanged
        {
            get
            {
                return i_UnchangedContent.Length != 0;
            }
            set
            {
                if (value != (i_UnchangedContent.Length != 0))
                {
                    if (value == true)
                    {
                        i_UnchangedContent = this.MimePartString;
                    }
                    else
                    {
                        i_UnchangedContent = string.Empty;
                    }
                }
            }
        }

        public string ContentType
        {
            get
            {
                // An unset type defaults through IsMultipart, which reads Boundary, so a part with
                // children reads as multipart/mixed and a leaf as text/plain.
                if (i_ContentType == null || i_ContentType == string.Empty)
                {
                    if (this.IsMultipart)
                    {
                        return "multipart/mixed";
                    }
                    else
                    {
                        return "text/plain";
                    }
                }
                else
                {
                    return i_ContentType;
                }
            }
            set
            {
                ContentUnchanged = false;
                i_ContentType = value;
            }
        }

        public string ContentString
        {
            get
            {
                string returnString;
                Encoding encoder = System.Text.Encoding.UTF8;

                // The charset picks the text encoding, defaulting to UTF-8; an unknown charset
                // name is ignored and UTF-8 stays in use.
                try
                {
                    if (this.CharSet != null && this.CharSet.Length > 0)
                    {
                        encoder = System.Text.Encoding.GetEncoding(CharSet);
                    }
                }
                catch
                {
                }

                // The match on the transfer encoding is case-sensitive: "Base64" falls to the
                // default case and returns the stored text without decoding, like 7bit and 8bit.
                switch (this.i_ContentTransferEncoding)
                {
                    case "7bit":
                        returnString = this.i_Content;
                        break;
                    case "8bit":
                        returnString = this.i_Content;
                        break;
                    case "base64":
                        returnString = encoder.GetString(System.Convert.FromBase64String(i_Content));
                        break;
                    case "quoted-printable":
                        returnString = QuotedPrintable.Decode(i_Content, encoder);
                        break;
                    default:
                        returnString = this.i_Content;
                        break;
                }

                return returnString;
            }
            set
            {
                string strValue = value;
                Encoding encoder = System.Text.Encoding.UTF8;

                try
                {
                    if (this.CharSet != null && this.CharSet.Length > 0)
                    {
                        encoder = System.Text.Encoding.GetEncoding(CharSet);
                    }
                }
                catch
                {
                }

                // Encodes the text with the same case-sensitive choice as the getter, so the
                // transfer encoding and the charset must be set before assigning.
                switch (this.i_ContentTransferEncoding)
                {
                    case "7bit":
                        i_Content = strValue;
                        break;
                    case "8bit":
                        i_Content = strValue;
                        break;
                    case "base64":
                        // InsertLineBreaks breaks the base64 output into lines of 76 characters.
                        i_Content = System.Convert.ToBase64String(encoder.GetBytes(strValue), System.Base64FormattingOptions.InsertLineBreaks);
                        break;
                    case "quoted-printable":
                        i_Content = QuotedPrintable.Encode(strValue, encoder);
                        break;
                    default:
                        i_Content = strValue;
                        break;
                }
            }
        }

        /// <summary>
        /// The raw bytes of a leaf: 7bit is read as ASCII, 8bit and unknown encodings as UTF-8, and
        /// base64 and quoted-printable are decoded; no charset is involved.
        /// </summary>
        public byte[] Content
        {
            get
            {
                byte[] arr;
                switch (i_ContentTransferEncoding)
                {
                    case "7bit":
                        arr = System.Text.Encoding.ASCII.GetBytes(i_Content);
                        break;
                    case "8bit":
                        arr = System.Text.Encoding.UTF8.GetBytes(i_Content);
                        break;
                    case "base64":
                        arr = System.Convert.FromBase64String(i_Content);
                        break;
                    case "quoted-printable":
                        arr = QuotedPrintable.Decode(i_Content);
                        break;
                    default:
                        arr = System.Text.Encoding.UTF8.GetBytes(i_Content);
                        break;
                }

                return arr;
            }
            set
            {
                byte[] arrValue = value;
                // Encodes the bytes with the transfer encoding set at this moment, so
                // ContentTransferEncoding has to be assigned first.
                switch (i_ContentTransferEncoding)
                {
                    case "7bit":
                        i_Content = System.Text.Encoding.ASCII.GetString(arrValue);
                        break;
                    case "8bit":
                        i_Content = System.Text.Encoding.UTF8.GetString(arrValue);
                        break;
                    case "base64":
                        i_Content = System.Convert.ToBase64String(arrValue, System.Base64FormattingOptions.InsertLineBreaks);
                        break;
                    case "quoted-printable":
                        i_Content = QuotedPrintable.EncodeFormatted(arrValue);
                        break;
                    default:
                        i_Content = System.Text.Encoding.UTF8.GetString(arrValue);
                        break;
                }
            }
        }

        public string ContentTransferEncoding
        {
            get
            {
                return i_ContentTransferEncoding;
            }
            set
            {
                ContentUnchanged = false;
                i_ContentTransferEncoding = value;
            }
        }

        public Encoding Encoding
        {
            get { return i_Encoding; }
            set { ContentUnchanged = false; i_Encoding = value; }
        }
        /// <summary>
        /// Tells whether a disposition was actually set, which the ContentDisposition getter hides
        /// by returning "attachment" for an empty value.
        /// </summary>
        public bool ContentDispositionSet
        {
            get
            {
                return (i_ContentDisposition != null && i_ContentDisposition != string.Empty);
            }
        }

        public string ContentDisposition
        {
            get
            {
                if (i_ContentDisposition == null || i_ContentDisposition == string.Empty)
                {
                    return "attachment";
                }
                else
                {
                    return i_ContentDisposition;
                }
            }
            set
            {
                ContentUnchanged = false;
                i_ContentDisposition = value;
            }
        }

        public string Name
        {
            // Build writes this as the name parameter of Content-Type.
            get { return i_Name; }
            set { ContentUnchanged = false; i_Name = value; }
        }
        public string CharSet
        {
            // Read by ContentString to choose the text encoding and written by Build as the
            // charset parameter.
            get { return i_CharSet; }
            set { ContentUnchanged = false; i_CharSet = value; }
        }
        public string FileName
        {
            // Written as the filename parameter, and only when a disposition is set.
            get { return i_FileName; }
            set { ContentUnchanged = false; i_FileName = value; }
        }

        public Hashtable ContentTypeAttributes
        {
            get { return i_ContentTypeAttributes; }
            // Build writes every entry of the table as a quoted parameter; setting a new table
            // replaces all extra parameters at once.
            set { ContentUnchanged = false; i_ContentTypeAttributes = value; }
        }
        public Hashtable ContentDispositionAttributes
        {
            get { return i_ContentDispositionAttributes; }
            set { ContentUnchanged = false; i_ContentDispositionAttributes = value; }
        }

        public string EncodedContent
        {
            get
            {
                // A part with children has no content of its own, so an empty string is returned.
                if (i_Parts.Count > 0)
                {
                    return string.Empty;
                }
                else
                {
                    return i_Content;
                }
            }
            set
            {
                ContentUnchanged = false;
                // Setting content drops all children, which turns the part into a leaf.
                i_Content = value;
                i_Parts = new ArrayList();
            }
        }

        public string Preamble
        {
            get { return i_Preamble; }
            set { ContentUnchanged = false; i_Preamble = value; }
        }

        public string Epilog
        {
            get { return i_Epilog; }
            set { ContentUnchanged = false; i_Epilog = value; }
        }

        public bool IsMultipart
        {
            // For a changed part this equals "has children", because the Boundary getter clears
            // the boundary when there are none; for an unchanged parsed part it reflects the
            // parsed boundary.
            get { return Boundary.Length > 0; }
        }

        public string Boundary
        {
            get
            {
                if (ContentUnchanged == false)
                {
                    CheckBoundary();
                }
                return i_Boundary;
            }
            // A boundary set here can still be replaced by CheckBoundary on the next read if it
            // occurs in the content or in a child.
            set { ContentUnchanged = false; i_Boundary = value; }
        }

        public void AddPart(MimePart part)
        {
            ContentUnchanged = false;
            i_Parts.Add(part);
        }

        public void RemovePart(int partNumber)
        {
            ContentUnchanged = false;
            // ArrayList throws on an index outside the list.
            i_Parts.RemoveAt(partNumber);
        }

        public int PartCount()
        {
            return i_Parts.Count;
        }

        public MimePart GetPart(int index)
        {
            // An index at or past the end gives null; a negative index throws. Each call copies
            // the list into a new array.
            if (index < i_Parts.Count)
            {
                return i_Parts.ToArray()[index] as MimePart;
            }
            else
            {
                return (MimePart)null;
            }
        }

        /// <summary>
        /// Picks the boundary for a part with sub-parts and clears it for a leaf. The candidate
        /// must not occur in the content, the preamble, the epilog or the full text of any
        /// sub-part. On a hit a counter is appended to the base name, giving
        /// '-AlleLioSemanticMail1', then '-AlleLioSemanticMail2' and so on. A nested multipart
        /// built with the default boundary contains that string, so its parent ends up with the '1'
        /// suffix.
        /// </summary>
        private void CheckBoundary()
        {
            if (PartCount() == 0)
            {
                i_Boundary = string.Empty;
            }
            else
            {
                if (i_Boundary.Length == 0)
                {
                    i_Boundary = string.Copy(StandardBoundary);
                }

                // Line breaks are removed so the boundary fits on a single header line and a
                // single delimiter line.
                i_Boundary = i_Boundary.Replace("\r", "");
                i_Boundary = i_Boundary.Replace("\n", "");
                // The base text is kept, so the counter replaces the previous one instead of
                // piling up: "X" becomes "X1", then "X2", not "X12".
                string newBoundary = i_Boundary;
                bool foundUnique = false;
                int coverCheckIndex = 0;
                do
                {
                    // PartsContainString builds the full text of every child, which also runs the
                    // children's own CheckBoundary.
                    if (i_Content.IndexOf(i_Boundary) != -1
                        || i_Preamble.IndexOf(i_Boundary) != -1
                        || i_Epilog.IndexOf(i_Boundary) != -1
                        || PartsContainString(i_Boundary))
                    {
                        coverCheckIndex++;
                    }
                    else
                    {
                        foundUnique = true;
                    }

                    if (coverCheckIndex > 0)
                    {
                        i_Boundary = newBoundary + coverCheckIndex.ToString();
                    }
                }
                while (foundUnique == false);
            }
        }

        public bool ParsingSuccessful
        {
            // True while no error text has been recorded.
            get { return i_ParseError.Length == 0; }
        }
        public string ParseError
        {
            get { return i_ParseError; }
        }

        protected void Parse(string mimePartString)
        {
            if (mimePartString == null || mimePartString.Length == 0)
                new Exception("The parameter mimePartString must not be null or empty!");

            // Clears the state of earlier parses and builds before any new values are read.
            Reset();

            // Line ends are unified first, because all splitting below searches for CRLF.
            string canonstr = Canonize(mimePartString);

            string header, body;

            SplitInHeaderAndBody(canonstr, out header, out body);

            ParseHeader(header);

            // The header is parsed first, because ParseBody needs the boundary taken from
            // Content-Type.
            if (body.Length > 0)
            {
                ParseBody(body);
            }

            // The input is stored as it came, not in canonized form, so an unchanged part gives
            // back exactly its original line endings.
            i_UnchangedContent = mimePartString;
        }

        /// <summary>
        /// Splits at the first blank line and drops the four separator characters; without a blank
        /// line the whole text is header and the body is empty.
        /// </summary>
        public void SplitInHeaderAndBody(string mimePartString, out string headerString, out string bodyString)
        {
            int headerBodySeperator = mimePartString.IndexOf("\r\n\r\n");
            if (headerBodySeperator == -1)
            {
                headerString = mimePartString;
                bodyString = string.Empty;
                return;
            }
            headerString = mimePartString.Substring(0, headerBodySeperator);
            bodyString = mimePartString.Substring(headerBodySeperator + 4);
        }

        /// <summary>
        /// With a boundary, cuts off the epilog at the closing delimiter and then splits what is
        /// left into children, each parsed recursively; without one, the body is stored as the
        /// content of a leaf.
        /// </summary>
        public void ParseBody(string bodyString)
        {
            if (i_Boundary != null && i_Boundary != string.Empty)
            {
                string newBodyString;
                // The closing delimiter is searched first with a CRLF after it, then without one,
                // and last as the final ordinary delimiter line.
                int borderEndIndex = bodyString.IndexOf("\r\n--" + i_Boundary + "--\r\n");
                int subtrLen = 4;
                if (borderEndIndex == -1)
                {
                    borderEndIndex = bodyString.IndexOf("\r\n--" + i_Boundary + "--");
                }

                if (borderEndIndex == -1)
                {
                    borderEndIndex = bodyString.LastIndexOf("\r\n--" + i_Boundary + "\r\n");
                }

                if (borderEndIndex == -1)
                {
                    int thisMinIndex = bodyString.LastIndexOf("\r\n--" + i_Boundary);
                    subtrLen = 0;
                }
                else
                {
                    subtrLen = 2;
                }


                if (borderEndIndex == -1)
                {
                    i_ParseError = "The ending border (--border--) in this multipart message is missing.";
                }
                else
                {
                    // The epilog starts right after "--boundary--" and so keeps the CRLF that
                    // followed it; the body is cut at the CRLF before the delimiter.
                    i_Epilog = bodyString.Substring(borderEndIndex + i_Boundary.Length + 4 + subtrLen);
                    bodyString = bodyString.Substring(0, borderEndIndex);
                }

                int borderStartIndex;
                int nextBorderStartIndex = -2;
                do
                {
                    // For "pre\r\n--B\r\nA\r\n--B\r\nC" the first pass finds index 5, stores
                    // "pre\r\n" as the preamble and parses "A"; the second pass finds the
                    // delimiter at 3 of the rest and parses "C"; the third pass finds none and
                    // ends the loop.
                    borderStartIndex = bodyString.IndexOf("--" + i_Boundary + "\r\n");
                    if (borderStartIndex != -1)
                    {
                        if (nextBorderStartIndex == -2)
                        {
                            // Only the first delimiter sets the preamble, because
                            // nextBorderStartIndex still holds its start value -2 only then.
                            i_Preamble = bodyString.Substring(0, borderStartIndex);
                        }

                        // Skips the delimiter line, 4 being the two dashes plus the CRLF.
                        bodyString = bodyString.Substring(borderStartIndex + 4 + i_Boundary.Length);
                        nextBorderStartIndex = bodyString.IndexOf("\r\n--" + i_Boundary + "\r\n");
                        if (nextBorderStartIndex != -1)
                            newBodyString = bodyString.Substring(0, nextBorderStartIndex);
                        else
                            newBodyString = bodyString;
                        AddPart(new MimePart(newBodyString));
                    }
                }
                while (borderStartIndex != -1);

                // A boundary with no delimiter line found yields no children and records this
                // error.
                if (i_Parts.Count == 0)
                {
                    i_ParseError = "The opening border (--border) in this multipart message is missing.";
                }
            }
            else
            {
                i_Content = bodyString;
            }
        }

        public string Canonize(string toCanonize)
        {
            // Any line-end style becomes CRLF. For "\r\n" the steps give "\r\r\n", then "\r\n",
            // then "\r\n\n", then "\r\n" again; a lone "\n" or "\r" also ends as "\r\n".
            return toCanonize.Replace("\n", "\r\n").Replace("\r\r\n", "\r\n").Replace("\r", "\r\n").Replace("\r\n\n", "\r\n");
        }

        private void ParseHeader(string headerString)
        {
            // All fields are read into the table first; the typed ones are then taken out so Build
            // does not write them twice.
            i_HeaderFieldTable = HeaderToHeaderFieldTable(headerString);

            if (i_HeaderFieldTable.Count > 0)
            {
                // ContentType finden und aus der Schlüssel-Wert-Tabelle entfernen..
                if (i_HeaderFieldTable.Contains(ContentTypeToken) || i_HeaderFieldTable.Contains(ContentTypeToken.ToLower()))
                {
                    i_ContentType = i_HeaderFieldTable[ContentTypeToken] as string;
                    if (i_ContentType == null)
                    {
                        i_ContentType = i_HeaderFieldTable[ContentTypeToken.ToLower()] as string;
                        i_HeaderFieldTable.Remove(ContentTypeToken.ToLower());
                    }
                    else
                    {
                        i_HeaderFieldTable.Remove(ContentTypeToken);
                    }
                    if (i_ContentType == null)
                    {
                        i_ContentType = string.Empty;
                    }
                }

                // ContentDisposition finden und aus der Schlüssel-Wert-Tabelle entfernen..
                if (i_HeaderFieldTable.Contains(ContentDispositionToken))
                {
                    i_ContentDisposition = i_HeaderFieldTable[ContentDispositionToken] as string;
                    if (i_ContentDisposition == null)
                    {
                        i_ContentDisposition = string.Empty;
                    }
                    i_HeaderFieldTable.Remove(ContentDispositionToken);
                }

                // ContentTransferEncoding finden und aus der Schlüssel-Wert-Tabelle entfernen..
                if (i_HeaderFieldTable.Contains(ContentTransferEncodingToken))
                {
                    i_ContentTransferEncoding = i_HeaderFieldTable[ContentTransferEncodingToken] as string;
                    if (i_ContentTransferEncoding == null)
                    {
                        i_ContentTransferEncoding = string.Empty;
                    }
                    i_HeaderFieldTable.Remove(ContentTransferEncodingToken);
                }

                // MimeVersion finden und auswerten; ungültige Versionen oder nicht angegebene als 1.0 annehmen..
                if (i_HeaderFieldTable.Contains(MimeVersionToken))
                {
                    i_MimeVersionAttachment = i_HeaderFieldTable[MimeVersionToken] as string;
                    if (i_MimeVersionAttachment == null)
                    {
                        i_MimeVersionAttachment = "1.0";
                    }
                    i_HeaderFieldTable.Remove(MimeVersionToken);
                    // Only the first three characters are read: "1.0 (generated)" gives version 1
                    // and sub-version 0. A value shorter than three characters records an error,
                    // and a value of another shape keeps the default 1.0.
                    if (i_MimeVersionAttachment.Length >= 3)
                    {
                        if (((i_MimeVersionAttachment[1] == '.')) && ((i_MimeVersionAttachment[0] >= '0') && (i_MimeVersionAttachment[0] <= '9')))
                        {
                            i_MimeVersion = (byte)(((int)i_MimeVersionAttachment[0]) - ((int)'0'));
                            if ((i_MimeVersionAttachment[2] >= '0') && (i_MimeVersionAttachment[2] <= '9'))
                            {
                                i_MimeSubVersion = (byte)(((int)i_MimeVersionAttachment[2]) - ((int)'0'));
                            }
                        }
                    }
                    else
                    {
                        this.i_ParseError = "MIME-Version has not RFC 1521 conformant format! : " + i_MimeVersionAttachment;
                    }
                }

                // Parameters are split off only after the raw values have been taken out of the
                // table.
                ParseContentType();

                ParseContentDisposition();

                CheckEncoding();
            }
        }

        private void ParseContentDisposition()
        {
            int semicolonIndex;
            string parameterList = string.Empty;
            // Splits at the first ';' only, not at ','. For "attachment; filename=\"a.pdf\"" the
            // disposition is "attachment" and FileName is "a.pdf".
            semicolonIndex = i_ContentDisposition.IndexOf(";");

            if (semicolonIndex != -1)
            {
                parameterList = i_ContentDisposition.Substring(semicolonIndex + 1).Trim();
                i_ContentDisposition = i_ContentDisposition.Substring(0, semicolonIndex).Trim();
            }

            if (parameterList.Length > 0)
            {
                Hashtable tempCtAttributes = ParseParameterList(parameterList);
                if (tempCtAttributes.ContainsKey("filename"))
                {
                    i_FileName = tempCtAttributes["filename"] as string;
                    tempCtAttributes.Remove("filename");
                    if (i_FileName == null)
                    {
                        i_FileName = string.Empty;
                    }
                }
                // The parameter table is replaced only when parameters were present.
                i_ContentDispositionAttributes = tempCtAttributes;
            }
        }

        private Hashtable ParseParameterList(string parameterList)
        {
            /*
				5.1.  Syntax

				   When more information is needed in reference to a primary type or
				   subtype, this information is stated in the "field-body" of the
				   Content-Type field as an unordered list of "parameter" values.  Each
				   parameter is a keyword/value pair, separated by an equal sign ("=").
				   The subtype and parameter keywords are case-insensitive.  As with the
				   field keyword, white space (WHT in RFC 822) is allowed around the
				   equal sign and parameter values may be either TOKENs or quoted
				   strings, as defined below.

				      HT      ::=  <ASCII horizontal-tab 9,13,10>
				      space   ::=  <ASCII space 32>
				      WS      ::=  space | HT
				      CRLF    ::=  <ASCII newline 13,10>
				      LWSP    ::=  *([CRLF] WS)
				      linear-white-space ::= 1*([CRLF] LWSP-char)
				      quoted-pair ::= "\" CHAR
				      text    ::=  <any CHAR including bare CR & bare LF, but NOT including CRLF>

				      delimiters ::= space | tspecial

				      atom    ::=  1*<any CHAR except delimiters or CTLs>

				      qtext of quoted-string ::= <any CHAR excepting <">, "\" & CR, and including linear-white-space>

				      quoted-pair in quoted-string ::= "\" CHAR ; may quote any char

				      quoted-string ::=  <"> *(qtext/quoted-pair) "<">

				      comment ::=  "(" *(ctext | quoted-pair | comment) ")"

				      ctext   ::=  <any CHAR excluding "(", ")", "\" & CR, and including linear-white-space>
			
				      Content-type syntax: 

				Content-type := type "/" subtype *[";" parameter]
				type := "application"/ "audio"
						  / "image" / "message"
						  / "multipart" / "text"
						  / "video" / "x-" token
				subtype := token
				parameter := attribute "=" value
				attribute := token
				value := token / quoted-string
				token := 1*<any (US-ASCII) CHAR except SPACE, CTLs, or tspecials>
				tspecials := "(" / ")" 
					   / "<" / ">" / "@" 
					   / "," / ";" / ":" / "\" / <"> / "/" 
					   / "[" / "]" / "?" / "=" 

				*/
            ParameterParsingStatus parsingStatus = ParameterParsingStatus.Token;
            // Reads attribute=value pairs and stores them under lower-case keys. For
            // "charset=\"utf-8\"; name=a.txt" the quoted branch stores charset = utf-8 and cuts up
            // to the ';', then the token branch reads "name" and stores a.txt. A repeated
            // attribute name makes Hashtable.Add throw.
            Hashtable ctAttributes = new Hashtable();
            string attribute = string.Empty;
            string attributeValue = string.Empty;
            int pos = 0, pos2 = 0;

            while (pos < parameterList.Length)
            {
                // Lese "Attribut"..
                if (parsingStatus == ParameterParsingStatus.Token)
                {
                    pos = parameterList.IndexOf("=");
                    if (pos == -1)
                    {
                        // With no '=' left the loop stops and keeps the pairs read so far.
                        break; //error
                    }
                    attribute = parameterList.Substring(0, pos).Trim();
                    parameterList = parameterList.Remove(0, pos + 1).Trim();
                    parsingStatus = ParameterParsingStatus.Value;
                    pos = 0;
                }
                else
                {
                    // Lese "Wert"..
                    if (parsingStatus == ParameterParsingStatus.Value)
                    {
                        // A value that starts with a quote is read by the QuotedString branch in
                        // the next pass.
                        if (parameterList[0] == '"')
                        {
                            parsingStatus = ParameterParsingStatus.QuotedString;
                            continue;
                        }
                        else
                        {
                            // An unquoted value ends at the first ';' or ',', whichever comes
                            // first; without either, the rest of the list is the value.
                            pos = parameterList.IndexOf(";");
                            pos2 = parameterList.IndexOf(",");
                            if (pos == -1)
                            {
                                pos = pos2;
                            }
                            if (pos2 != -1 && pos2 < pos)
                            {
                                pos = pos2;
                            }

                            if (pos == -1)
                            {
                                attributeValue = parameterList;
                                ctAttributes.Add(attribute.ToLower(), attributeValue);
                                break; // all done.. der Parser kann hier ruhig einen Fehler produzieren, damit der gerade verarbeitete Mimepart nicht akzeptiert wird
                            }
                            else
                            {
                                attributeValue = parameterList.Substring(0, pos).Trim();
                                parameterList = parameterList.Remove(0, pos + 1).Trim();
                                ctAttributes.Add(attribute.ToLower(), attributeValue);
                                parsingStatus = ParameterParsingStatus.Token;
                            }
                        }
                    }
                    if (parsingStatus == ParameterParsingStatus.QuotedString)
                    {
                        do
                        {
                            // The search starts one character after pos, which skips the opening
                            // quote on the first pass.
                            pos = parameterList.IndexOf("\"", pos + 1);
                            if (pos == -1)
                            {
                                // An unclosed quote records an error and returns the pairs read so
                                // far.
                                i_ParseError = "One of the paramters lacks a closing quotation mark : " + parameterList;
                                return ctAttributes;
                            }
                            else
                            {
                                // A quote escaped by a backslash does not end the value; the
                                // backslash stays in the stored value.
                                if (parameterList[pos - 1] == '\\')
                                {
                                    parsingStatus = ParameterParsingStatus.QuotedPair;
                                }
                                else
                                {
                                    parsingStatus = ParameterParsingStatus.Token;

                                    // The value is the text between the quotes, without them.
                                    attributeValue = parameterList.Substring(1, pos - 1);
                                    ctAttributes.Add(attribute.ToLower(), attributeValue);

                                    pos2 = pos;
                                    pos = parameterList.IndexOf(";", pos + 1);
                                    pos2 = parameterList.IndexOf(",", pos2 + 1);
                                    if (pos == -1)
                                    {
                                        pos = pos2;
                                    }
                                    if (pos2 != -1 && pos2 < pos)
                                    {
                                        pos = pos2;
                                    }

                                    if (pos == -1)
                                    {
                                        return ctAttributes; // all done..
                                    }
                                    else
                                    {
                                        // The list is cut after the separator that follows the
                                        // closing quote, and parsing goes on with the next
                                        // attribute.
                                        parameterList = parameterList.Remove(0, pos + 1);
                                    }
                                }
                            }
                        }
                        while (parsingStatus != ParameterParsingStatus.Token);
                    }
                }
            }
            return ctAttributes;
        }
        private void ParseContentType()
        {
            string parameterList = string.Empty;
            int semicolonIndex, coomaIndex;
            // Splits the type from its parameters at the first ';' or ','. For "multipart/mixed;
            // boundary=\"xyz\"" the type is "multipart/mixed" and the boundary is xyz.
            semicolonIndex = i_ContentType.IndexOf(";");
            coomaIndex = i_ContentType.IndexOf(",");

            if (semicolonIndex == -1)
            {
                semicolonIndex = coomaIndex;
            }
            if (coomaIndex != -1 && coomaIndex < semicolonIndex)
            {
                semicolonIndex = coomaIndex;
            }

            if (semicolonIndex != -1)
            {
                parameterList = i_ContentType.Substring(semicolonIndex + 1).Trim();
                i_ContentType = i_ContentType.Substring(0, semicolonIndex).Trim();
            }

            if (parameterList.Length > 0)
            {
                i_ContentTypeAttributes = ParseParameterList(parameterList);

                // Because the keys are stored in lower case, "Boundary=" or "CHARSET=" are found
                // as well.
                if (i_ContentTypeAttributes.ContainsKey("boundary"))
                {
                    i_Boundary = i_ContentTypeAttributes["boundary"] as string;
                    i_ContentTypeAttributes.Remove("boundary");
                    if (i_Boundary == null)
                    {
                        i_Boundary = string.Empty;
                    }
                }

                if (i_ContentTypeAttributes.ContainsKey("name"))
                {
                    i_Name = i_ContentTypeAttributes["name"] as string;
                    i_ContentTypeAttributes.Remove("name");
                    if (i_Name == null)
                    {
                        i_Name = string.Empty;
                    }
                }

                if (i_ContentTypeAttributes.ContainsKey("charset"))
                {
                    i_CharSet = i_ContentTypeAttributes["charset"] as string;
                    i_ContentTypeAttributes.Remove("charset");
                    if (i_CharSet == null)
                    {
                        i_CharSet = string.Empty;
                    }
                }
            }
        }

        private HybridDictionary HeaderToHeaderFieldTable(string headerString)
        {
            HybridDictionary fieldTable = new HybridDictionary();
            string fieldName, fieldBody, currentLine;

            // no whitespace at beginning of line
            do
            {
                // Folded lines are joined by removing the CRLF together with the single space or
                // tab after it; the loop repeats until no continuation line remains.
                headerString = headerString.Replace("\r\n ", "");
                headerString = headerString.Replace("\r\n\t", "");
            }
            while (headerString.IndexOf("\r\n ") != -1 || headerString.IndexOf("\r\n\t") != -1);

            int pos;
            int startPos = 0;
            do
            {
                // Jede Zeile einzeln sehen, HeaderFeldnamen und Inhalt des Headerfeldes  bearbeiten und in die fieldTable abspeichern..
                pos = headerString.IndexOf("\r\n", startPos);
                if (pos != -1)
                {
                    currentLine = headerString.Substring(startPos, pos - startPos);
                    startPos = pos + 2;
                }
                else
                {
                    currentLine = headerString.Substring(startPos);
                }

                // Lines whose name is rejected come back with an empty name and are skipped.
                SplitFieldNameAndBody(currentLine, out fieldName, out fieldBody);
                if (fieldName.Length > 0)
                {
                    if (fieldTable.Contains(fieldName))
                    {
                        // A repeated field name has its bodies appended directly to the earlier
                        // ones, with nothing in between.
                        fieldTable[fieldName] = fieldTable[fieldName].ToString() + fieldBody; // die alten Zeilen anfügen..
                    }
                    else
                    {
                        fieldTable.Add(fieldName, fieldBody); // neuen Wert in Hashtable eintragen
                    }
                }
            }
            while (pos != -1);
            return fieldTable;
        }

        private void SplitFieldNameAndBody(string lineString, out string fieldName, out string fieldBody)
        {
            fieldName = "";
            char[] lineChars = lineString.ToCharArray();
            int pos;
            // The name is every printable ASCII character before the first ':'. A space or control
            // character before the colon, as in "Subject : x", records an error and the line is
            // dropped.
            for (pos = 0; pos < lineChars.GetLength(0); pos++)
            {
                if ((lineChars[pos] >= '!') && (lineChars[pos] <= '~'))
                {
                    if (lineChars[pos] == ':')
                    {
                        break;
                    }
                    fieldName += new string(lineChars[pos], 1);
                }
                else
                {
                    this.i_ParseError = "The field name has not allowed characters! : \"" + lineString + "\"";
                    fieldName = string.Empty;
                    fieldBody = string.Empty;
                    return;
                }
            }
            // The body is everything after the colon, without leading or trailing whitespace.
            fieldBody = lineString.Substring(pos + 1).Trim();
        }

        private void CheckEncoding() { }

        //---------------------------------------------------------------------------------
        // Methods and properties to handle the message-fields
        //---------------------------------------------------------------------------------	
        #region Felder im MimeHeader
        public string From
        {
            // Address fields are stored and read raw, with no encoded-word decoding, unlike
            // Subject.
            get { return GetHeaderFieldValue("From"); }
            set { SetHeaderFieldValue("From", value); }
        }
        /// <summary>
        /// Sucht aus dem From-Feld die E-Mail-Adresse heraus, wenn sich diese in < und > befand, dann wird sie genau dort herausgeschnitten
        /// wenn aber keine < und > Zeichen vorhanden sind, dann wird jedes Vorkommen von " aus dem Feld entfernt
        /// und diese Zeichenkette genommen (sollte dann die E-Mail-Adresse sein)
        /// </summary>
        public string FromEmail
        {
            get { return this.HeaderFieldToEmail(this.From); }
        }
        public string ResentFrom
        {
            // Like From, read and written raw through the generic header table.
            get { return GetHeaderFieldValue("Resent-From"); }
            set { SetHeaderFieldValue("Resent-From", value); }
        }
        public string ResentFromEmail
        {
            get { return this.HeaderFieldToEmail(this.ResentFrom); }
        }
        public string To
        {
            get { return GetHeaderFieldValue("To"); }
            set { SetHeaderFieldValue("To", value); }
        }
        public string ToEmail
        {
            get { return this.HeaderFieldToEmail(this.To); }
        }
        public string ResentToEmail
        {
            get { return this.HeaderFieldToEmail(this.ResentTo); }
        }
        public string ResentTo
        {
            get { return GetHeaderFieldValue("Resent-To"); }
            set { SetHeaderFieldValue("Resent-To", value); }
        }
        public string Cc
        {
            // The key is lower-case "cc". A parsed "Cc" is found through the case-insensitive
            // fallback, but setting this on such a part adds a second entry next to it.
            get { return GetHeaderFieldValue("cc"); }
            set { SetHeaderFieldValue("cc", value); }
        }
        public string CcEmail
        {
            get { return this.HeaderFieldToEmail(this.Cc); }
        }
        public string ResentCcEmail
        {
            get { return this.HeaderFieldToEmail(this.ResentCc); }
        }
        public string ResentCc
        {
            get { return GetHeaderFieldValue("Resent-cc"); }
            set { SetHeaderFieldValue("Resent-cc", value); }
        }
        public string Bcc
        {
            get { return GetHeaderFieldValue("bcc"); }
            set { SetHeaderFieldValue("bcc", value); }
        }
        public string BccEmail
        {
            get { return this.HeaderFieldToEmail(this.Bcc); }
        }
        public string ResentBccEmail
        {
            get { return this.HeaderFieldToEmail(this.ResentBcc); }
        }
        public string ResentBcc
        {
            get { return GetHeaderFieldValue("Resent-bcc"); }
            set { SetHeaderFieldValue("Resent-bcc", value); }
        }
        public string Subject
        {
            // Decodes encoded words, so a plain-text subject comes back unchanged.
            get { return FromEncodedWord(GetHeaderFieldValue("Subject")); }
        }

        public void SetSubject(string subject, string charset, string encoding)
        {
            // A null subject makes ToEncodedWord throw; an empty one is stored as an empty field.
            SetHeaderFieldValue("Subject", ToEncodedWord(subject, charset, encoding));
        }
        public void SetSubject(string subject)
        {
            // Defaults to UTF-8 in base64 encoded words.
            SetHeaderFieldValue("Subject", ToEncodedWord(subject, "UTF-8", "base64"));
        }
        public void SetSubjectAsAscii(string subject)
        {
            // The round trip through ASCII turns every character outside ASCII into '?', so
            // "Grüße" becomes "Gr??e".
            string asciiSubject = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(subject));
            SetHeaderFieldValue("Subject", asciiSubject);
        }

        public string ResentSubject
        {
            // Decoded the same way as Subject.
            get { return MimePart.FromEncodedWord(GetHeaderFieldValue("Resent-Subject")); }
        }

        public void SetResentSubject(string subject, string charset, string encoding)
        {
            SetHeaderFieldValue("Resent-Subject", MimePart.ToEncodedWord(subject, charset, encoding));
        }
        public void SetResentSubject(string subject)
        {
            SetHeaderFieldValue("Resent-Subject", MimePart.ToEncodedWord(subject, "UTF-8", "base64"));
        }
        public void SetResentSubjectAsAscii(string subject)
        {
            string asciiSubject = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(subject));
            SetHeaderFieldValue("Resent-Subject", asciiSubject);
        }

        public string Sender
        {
            get { return GetHeaderFieldValue("Sender"); }
            set { SetHeaderFieldValue("Sender", value); }
        }
        public string ResentSender
        {
            get { return GetHeaderFieldValue("Resent-Sender"); }
            set { SetHeaderFieldValue("Resent-Sender", value); }
        }
        public string DateString
        {
            // The header text as stored, without parsing.
            get { return GetHeaderFieldValue("Date"); }
        }
        public string ResentDateString
        {
            get { return GetHeaderFieldValue("Resent-Date"); }
        }
        public DateTime Date
        {
            get
            {
                string datestr = GetHeaderFieldValue("Date");
                {
                    try
                    {
                        // A lenient culture-based parse is tried first, then the fixed RFC
                        // formats; a missing field gives an empty string, both attempts fail and
                        // DateTime.MinValue is returned.
                        DateTimeFormatInfo dtf = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
                        return DateTime.Parse(datestr, dtf);
                    }
                    catch
                    {
                        try
                        {
                            return MimePart.FromRfc822Date(datestr);
                        }
                        catch
                        {
                            return DateTime.MinValue;
                        }
                    }
                }
            }
            set
            {
                // Written in the RFC form in GMT as produced by ToRfc822Date.
                string datestr = MimePart.ToRfc822Date(value);
                SetHeaderFieldValue("Date", datestr);
            }
        }

        public DateTime ResentDate
        {
            get
            {
                string datestr = GetHeaderFieldValue("Resent-Date");
                // Only the fixed formats are tried here; on failure new DateTime(0) is returned,
                // which equals DateTime.MinValue.
                try
                {
                    return MimePart.FromRfc822Date(datestr);
                }
                catch
                {
                    return new DateTime(0);
                }
            }
            set
            {
                string datestr = MimePart.ToRfc822Date(value);
                SetHeaderFieldValue("Resent-Date", datestr);
            }
        }

        public DateTime Received
        {
            get
            {
                string datestr = GetHeaderFieldValue("Received");
                // The whole field value is parsed as a date with the same fallback as ResentDate.
                try
                {
                    return MimePart.FromRfc822Date(datestr);
                }
                catch
                {
                    return new DateTime(0);
                }
            }
            set
            {
                string datestr = MimePart.ToRfc822Date(value);
                SetHeaderFieldValue("Received", datestr);
            }
        }

        public string BodyText
        {
            get
            {
                // A leaf returns its decoded text only when it is text/plain. multipart/mixed asks
                // its first child, and related or alternative take the first child that yields
                // text, skipping nested parts that throw. Any other case throws.
                if (!this.IsMultipart)
                {
                    if (string.Compare(ContentType, "text/plain", true) == 0)
                    {
                        return ContentString;
                    }
                    else
                    {
                        throw new Exception("Body is not type of text/plain.");
                    }
                }
                else
                {
                    if (this.PartCount() > 0)
                    {
                        if (string.Compare(ContentType, "multipart/mixed", true) == 0)
                        {
                            // Only the first child is asked, so a mixed message built by Create
                            // finds its body part at index 0.
                            return this.GetPart(0).BodyText;
                        }
                        else if (string.Compare(ContentType, "multipart/related", true) == 0 || String.Compare(ContentType, "multipart/alternative", true) == 0)
                        {
                            for (int counter = 0; counter < PartCount(); counter++)
                            {
                                MimePart actMimePart = this.GetPart(counter);
                                if (actMimePart.IsMultipart)
                                {
                                    try
                                    {
                                        return actMimePart.BodyText;
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                }
                                else if (string.Compare(actMimePart.ContentType, "text/plain", true) == 0)
                                {
                                    return actMimePart.ContentString;
                                }
                            }
                        }
                    }
                    throw new Exception("Kein Text - Emailbody gefunden.");
                }
            }
        }

        public string BodyHtml
        {
            get
            {
                // Mirrors BodyText, but looks for text/html; a mixed message whose first child is
                // text/plain throws.
                if (!IsMultipart)
                {
                    if (string.Compare(ContentType, "text/html", true) == 0)
                    {
                        return ContentString;
                    }
                    else
                    {
                        throw new Exception("E-Mail-Body ist nicht Html.");
                    }
                }
                else
                {
                    if (PartCount() > 0)
                    {
                        if (string.Compare(ContentType, "multipart/mixed", true) == 0)
                        {
                            return GetPart(0).BodyHtml;
                        }
                        else if (string.Compare(ContentType, "multipart/related", true) == 0 || String.Compare(ContentType, "multipart/alternative", true) == 0)
                        {
                            for (int counter = 0; counter < PartCount(); counter++)
                            {
                                MimePart actMimePart = this.GetPart(counter);
                                if (actMimePart.IsMultipart)
                                {
                                    try
                                    {
                                        return actMimePart.BodyHtml;
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                }
                                else if (string.Compare(actMimePart.ContentType, "text/html", true) == 0)
                                {
                                    return actMimePart.ContentString;
                                }
                            }
                        }
                    }
                    throw new Exception("Kein Html - E-Mail-Body gefunden.");
                }
            }
        }
        public string ReplyTo
        {
            // Read and written raw like the other address fields.
            get { return GetHeaderFieldValue("Reply-To"); }
            set { SetHeaderFieldValue("Reply-To", value); }
        }
        public string ReplyToEmail
        {
            get { return this.HeaderFieldToEmail(this.ReplyTo); }
        }
        public string ResentReplyToEmail
        {
            get { return this.HeaderFieldToEmail(this.ResentReplyTo); }
        }
        public string ResentReplyTo
        {
            get { return GetHeaderFieldValue("Resent-Reply-To"); }
            set { SetHeaderFieldValue("Resent-Reply-To", value); }
        }
        public string MessageId
        {
            get { return GetHeaderFieldValue("Message-ID"); }
            set { SetHeaderFieldValue("Message-ID", value); }
        }
        public string ResentMessageId
        {
            get { return GetHeaderFieldValue("Resent-Message-ID"); }
            set { SetHeaderFieldValue("Resent-Message-ID", value); }
        }
        private string HeaderFieldToEmail(string headerFieldValue)
        {
            int pos2 = -1;
            // For "Name <box>" the text between the first '<' and the following '>' is returned,
            // here "box". Without a closing '>' all double quotes are removed and the rest is
            // returned, and an empty value gives an empty string.
            int pos = headerFieldValue.IndexOf('<');
            if (pos >= 0)
            {
                pos2 = headerFieldValue.IndexOf('>', pos);
            }
            string tempString = string.Empty;
            if (pos2 > 0)
            {
                tempString = headerFieldValue.Substring(pos + 1, pos2 - pos - 1);
            }
            else
            {
                tempString = headerFieldValue.Replace("\"", "");
            };
            return tempString;
        }
        #endregion


        private bool PartsContainString(string stringToTest)
        {
            // Uses each child's full text, which is its original text if it is unchanged, so
            // boundaries inside nested parts are caught too.
            foreach (object part in i_Parts)
            {
                if (((MimePart)part).MimePartString.IndexOf(stringToTest) != -1)
                {
                    return true;
                }
            }
            return false;
        }

        private string CheckElsewhereHandled(string fieldName)
        {
            fieldName.Replace(":", "").ToLower();

            if ("content-type:content-transfer-encoding:content-disposition".IndexOf(fieldName) != -1)
            {
                new Exception("The fieldName " + fieldName + " is handled directly by its property name.");
            }

            return fieldName;
        }
	}
}
