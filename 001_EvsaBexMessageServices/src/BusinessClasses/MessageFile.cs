/*
 * Reads HL7 v2 message files line by line to pull header and acknowledgement fields, and packs
 * file text for the wire and unpacks it again. SendFile ties the parts together: it takes the MSH
 * line and, for acknowledgements, the MSA control ID, then gzips, Base64-encodes, AES-encrypts and
 * Base64-encodes the whole file before handing it to WebServiceClient.PostMessage. Field lookups
 * split a line on '|' and then on '^', and they swallow index errors by returning empty text, so
 * callers test for empty rather than catch. Get_Decoded_Decrypted_Decompressed_Data undoes the
 * packing steps in exactly the opposite order, so a change to one chain must be mirrored in the
 * other.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;

using EvsaBex.MessageServices.ServiceInterfaces;

namespace EvsaBex.MessageServices.BusinessClasses
{
    internal static class MessageFile
    {
        #region Constants

        /// <summary>
        /// Matched with StartsWith, so an MSH line is recognised as a header only when it declares
        /// the standard encoding characters ^~\&amp; right after the segment name.
        /// </summary>
        internal const string HL7V2_HEADER = "MSH|^~\\&|";
        /// <summary>
        /// Prefix of the acknowledgement segment; SendFile reads index 2 of this line split on '|',
        /// which is MSA-2, the control ID of the message being acknowledged.
        /// </summary>
        internal const string HL7V2_ACK = "MSA|";

        /// <summary>
        /// EncryptData and DecryptData pass its UTF-8 bytes as both the AES key and the IV, so the
        /// text must encode to exactly 16 bytes or CreateEncryptor and CreateDecryptor reject it,
        /// and both ends of the exchange must hold the same text.
        /// </summary>
        internal const string ENCRYPTION_KEY = @"<encryption-key>";
        internal const char FIELD_SEPARATOR = '|';
        internal const char COMPONENT_SEPARATOR = '^';
        internal const string COMP_SEP = "^";
        /// <summary>
        /// Sentinel that GetRecipientAddress returns for a missing or too-short header;
        /// MessageFolder compares against it by value, keeping it apart from the empty result that
        /// means no directory match.
        /// </summary>
        internal const string NOT_HL7 = "XXXX";
        #endregion
        #region Internal Methods

        /// <summary>
        /// Index 4 of the split MSH line is MSH-5, because the split puts 'MSH' at index 0 and the
        /// field separator itself counts as MSH-1. The result is empty when there is no header or
        /// that field is absent.
        /// </summary>
        internal static string GetApplicationType(string ediFile)
        {
            string appType = string.Empty;
            string header = GetSegment(ediFile, HL7V2_HEADER);
            if (!string.IsNullOrEmpty(header))
            {
                appType = GetComponentFromSegment(header, 4, 0);
            }
            return appType;
        }

        /// <summary>
        /// Has three outcomes: NOT_HL7 when the header fails IsHeaderValid; the directory's
        /// EndpointId when it equals the value taken from index 5 (MSH-6) by case-sensitive ordinal
        /// comparison; otherwise empty. The first match ends the scan.
        /// </summary>
        internal static string GetRecipientAddress(string vbFile, List<EndpointDirectoryEntry> directoryListing)
        {
            string recipientEndpointId = string.Empty;
            string recipientIDValue = string.Empty;

            string vbFileHeader = GetSegment(vbFile, MessageFile.HL7V2_HEADER);

            // An empty header, meaning the file has no MSH line, also fails here because index 11
            // is out of range.
            if (!IsHeaderValid(vbFileHeader))
                return NOT_HL7;

            Log.Write("Message Header: " + vbFileHeader, LogLevel.Detailed);

            recipientIDValue = GetIdentifierFromHD(GetComponentFromSegment(vbFileHeader, 5, 0));
            Log.Write("Recipient: " + recipientIDValue, LogLevel.Detailed);

            foreach (EndpointDirectoryEntry endpointDirectoryEntry in directoryListing)
            {
                if (endpointDirectoryEntry.EndpointId == recipientIDValue)
                {
                    recipientEndpointId = endpointDirectoryEntry.EndpointId;
                    Log.Write("Recipient Endpoint: " + recipientEndpointId, LogLevel.Detailed);
                    break;
                }
            }
            return recipientEndpointId;
        }

        internal static void SendFile(string fileName)
        {
            string segment = GetSegment(fileName, HL7V2_HEADER);
            string transferMessageID = string.Empty;

            try
            {
                // Index 8 is MSH-9, the message type; for example, 'ack^A01' upper-cased starts
                // with ACK. Any failure here leaves transferMessageID empty, and the send goes on.
                if (GetFieldFromSegment(segment, 8).ToUpper().StartsWith("ACK"))
                {
                    string ackSegment = GetSegment(fileName, HL7V2_ACK);
                    Log.Write("Looking for Transfer Message ID in ACK line " + ackSegment, LogLevel.Detailed);
                    transferMessageID = GetComponentFromSegment(ackSegment, 2, 0);
                    Log.Write("Transfer Message ID: " + transferMessageID, LogLevel.Detailed);
                }
            }
            catch { }

            // The file is opened again here, for the third time, after the two GetSegment scans.
            string fileText = GetFileText(fileName);

            string eecData = Get_Compressed_Encrypted_Encoded_Data(fileText);

            // Only the bare file name goes to the server, not the OUT path.
            if (WebServiceClient.PostMessage(Path.GetFileName(fileName), segment,
                                             transferMessageID, eecData))
            {
                Log.Write("Posted VB Message: " + Path.GetFileName(fileName), LogLevel.Detailed);

                try
                {
                    // Clearing the read-only flag lets the caller's later File.Delete succeed,
                    // because File.Delete refuses read-only files. A failure here is ignored
                    // because the message is already posted.
                    FileInfo fi = new FileInfo(fileName);
                    fi.IsReadOnly = false;
                }
                catch { }
            }
            else
            {
                // Not moved out of OUT: the next send pass tries it again
                throw new Exception("VB Message Not Posted: " + Path.GetFileName(fileName));
            }
        }
        #endregion
        #region Private (Static) Methods

        /// <summary>
        /// A header counts as valid when index 11, MSH-12 (the version ID), has a non-empty first
        /// component. GetComponentFromSegment already catches its own errors, so the catch here is
        /// only a second guard.
        /// </summary>
        private static bool IsHeaderValid(string headerLine)
        {
            bool isValid = true;

            try
            {
                if (string.IsNullOrEmpty(GetComponentFromSegment(headerLine, 11, 0)))
                {
                    isValid = false;
                }
            }
            catch
            {
                isValid = false;
            }
            return isValid;
        }

        private static string GetIdentifierFromHD(string HdValue)
        {
            string strInitialValue;

            strInitialValue = HdValue;

            if (HdValue.Contains(MessageFile.COMP_SEP))
            {
                string[] idString = HdValue.Split(MessageFile.COMPONENT_SEPARATOR);
                HdValue = idString[1];
            }

            return strInitialValue;
        }

        /// <summary>
        /// Scans the whole file and keeps the last line that starts with segmentName, not the
        /// first; with two MSA lines, for example, the second is returned. The result is empty when
        /// no line matches, and a missing file throws to the caller.
        /// </summary>
        private static string GetSegment(string ediFile, string segmentName)
        {
            string segment = string.Empty;

            using (StreamReader ediReader = File.OpenText(ediFile))
            {
                string segmentLine = string.Empty;

                while ((segmentLine = ediReader.ReadLine()) != null)
                {
                    if (!string.IsNullOrEmpty(segmentLine))
                    {
                        if (segmentLine.StartsWith(segmentName))
                        {
                            segment = segmentLine;
                        }
                    }
                }
            }
            return segment;
        }

        /// <summary>
        /// Returns empty instead of throwing when the segment is null or the index is past the last
        /// field.
        /// </summary>
        private static string GetFieldFromSegment(string segment, int FieldNo)
        {
            string liStrValue = string.Empty;

            try
            {
                string[] headerFields = segment.Split(MessageFile.FIELD_SEPARATOR);

                liStrValue = headerFields[FieldNo];
            }
            catch { }
            return liStrValue;
        }

        /// <summary>
        /// Example: for 'MSH|^~\&amp;|A|B|C|APP^FAC', FieldNo 5 with compNo 1 gives 'FAC'. A field
        /// without '^' gives the whole field for compNo 0 and empty for any higher number. If
        /// compNo is past the last component, the exception is swallowed after liStrValue already
        /// holds the whole field, so the whole field is returned.
        /// </summary>
        private static string GetComponentFromSegment(string segment, int FieldNo, int compNo)
        {
            string liStrValue = string.Empty;

            try
            {
                string[] headerFields = segment.Split(MessageFile.FIELD_SEPARATOR);

                liStrValue = headerFields[FieldNo];

                if (liStrValue.Contains(MessageFile.COMP_SEP))
                {
                    string[] components = liStrValue.Split(MessageFile.COMPONENT_SEPARATOR);
                    liStrValue = components[compNo];
                }
                else
                {
                    if (compNo > 0)
                    {
                        liStrValue = string.Empty;
                    }
                }
            }
            catch { }
            return liStrValue;
        }

        internal static string GetFileText(string fileName)
        {
            string fileText = string.Empty;

            // File.OpenText decodes as UTF-8, which is the same encoding the packing steps use
            // when turning the text back into bytes.
            using (StreamReader fileReader = File.OpenText(fileName))
            {
                fileText = fileReader.ReadToEnd();
            }
            return fileText;
        }

        /// <summary>
        /// ZipData gzips the text and Base64-encodes it; EncryptData then AES-encrypts the UTF-8
        /// bytes of that Base64 text and Base64-encodes the result. The output is plain Base64
        /// text, the same form ReceiveFiles reads from the fileText element.
        /// </summary>
        internal static string Get_Compressed_Encrypted_Encoded_Data(string fileText)
        {
            string compressedData = ZipData(fileText);
            string encryptedData = EncryptData(compressedData);

            return encryptedData;
        }

        /// <summary>
        /// Base64-decodes and AES-decrypts back to the inner Base64 text, then Base64-decodes and
        /// gunzips it. Malformed Base64 throws FormatException, and a wrong key or damaged data
        /// throws CryptographicException; neither is caught here.
        /// </summary>
        internal static string Get_Decoded_Decrypted_Decompressed_Data(string eecData)
        {
            string decryptedData = DecryptData(eecData);
            string unzippedData = UnzipData(decryptedData);

            return unzippedData;
        }

        private static string EncryptData(string fileText)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(ENCRYPTION_KEY);
            return EncryptDataAES(fileText, keyBytes, keyBytes);
        }

        [SuppressMessage("Microsoft.Reliability",
                         "CA2000:DisposeObjectsBeforeLosingScope",
                         Justification = "FX Cop Over-zealous")]
        [SuppressMessage("Microsoft.Usage", 
                         "CA2202:Do not dispose objects multiple times",
                         Justification = "FX Cop Over-zealous")]
        private static string EncryptDataAES(string fileText, byte[] aesKey, byte[] aesIV)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(fileText);
            MemoryStream msPlainText = new MemoryStream(buffer);
            MemoryStream msEncryptedData = new MemoryStream();

            msEncryptedData.SetLength(0);

            // Plaintext is copied into the CryptoStream 100 bytes at a time until the counted
            // bytes reach the source length; the chunk size has no effect on the ciphertext.
            byte[] byBuffer = new byte[100];
            long lngBytesProcessed = 0;
            long lenSrceFileLen = msPlainText.Length;
            int intBytesInCurrentBlock;

            AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider();
            ICryptoTransform aesEncryptor = aesProvider.CreateEncryptor(aesKey, aesIV);

            CryptoStream csEncryptedData = new CryptoStream(
                msEncryptedData,
                aesEncryptor,
                CryptoStreamMode.Write);

            while (lngBytesProcessed < lenSrceFileLen)
            {
                intBytesInCurrentBlock = msPlainText.Read(byBuffer, 0, 100);
                csEncryptedData.Write(byBuffer, 0, intBytesInCurrentBlock);
                lngBytesProcessed = lngBytesProcessed + intBytesInCurrentBlock;
            }

            // FlushFinalBlock writes the last, padded block; without it the tail would be missing
            // from ToArray. With the provider's default PKCS7 padding, 33 plaintext bytes become
            // 48 cipher bytes and 64 Base64 characters, and even empty input yields one 16-byte
            // block.
            csEncryptedData.FlushFinalBlock();

            msEncryptedData.Position = 0;
            string strEncryptedData = Convert.ToBase64String(msEncryptedData.ToArray());

            csEncryptedData.Close();
            msEncryptedData.Close();
            msPlainText.Close();
            aesEncryptor.Dispose();
            aesProvider.Dispose();

            return strEncryptedData;
        }


        private static string DecryptData(string fileText)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(ENCRYPTION_KEY);
            return DecryptDataAES(fileText, keyBytes, keyBytes);
        }

    [SuppressMessage("Microsoft.Reliability",
                      "CA2000:DisposeObjectsBeforeLosingScope",
                      Justification = "FX Cop Over-zealous")]
    [SuppressMessage("Microsoft.Usage", 
                      "CA2202:Do not dispose objects multiple times",
                      Justification = "FX Cop Over-zealous")]
    private static string DecryptDataAES(string fileText, byte[] aesKey, byte[] aesIV)
    {
            byte[] bBuffer = Convert.FromBase64String(fileText);
            MemoryStream msEncryptedData = new MemoryStream(bBuffer);
            MemoryStream msPlainText = new MemoryStream();
            msPlainText.SetLength(0);

            byte[] byBuffer = new byte[100];
            long lngBytesProcessed = 0;
            long lenSrceFileLen = msEncryptedData.Length;
            int intBytesInCurrentBlock;

            AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider();
            ICryptoTransform aesDecryptor = aesProvider.CreateDecryptor(aesKey, aesIV);

            CryptoStream csPlainText = new CryptoStream(
                msPlainText,
                aesDecryptor,
                CryptoStreamMode.Write);

            while (lngBytesProcessed < lenSrceFileLen)
            {
                intBytesInCurrentBlock = msEncryptedData.Read(byBuffer, 0, 100);
                csPlainText.Write(byBuffer, 0, intBytesInCurrentBlock);
                lngBytesProcessed = lngBytesProcessed + intBytesInCurrentBlock;
            }

            // Padding is checked and stripped here, so a wrong key or altered data usually fails
            // at this call.
            csPlainText.FlushFinalBlock();

            msPlainText.Position = 0;
            // These bytes are the UTF-8 form of the inner Base64 text that ZipData produced.
            string strDecryptedData = Encoding.UTF8.GetString(msPlainText.ToArray());

            csPlainText.Close();
            msPlainText.Close();
            msEncryptedData.Close();
            aesDecryptor.Dispose();
            aesProvider.Dispose();
            return strDecryptedData;
        }

        // FX Cop continues to freak out for no reason, because the
        // subject variables are declared within a Using scope
        [SuppressMessage("Microsoft.Usage",
                         "CA2202:Do not dispose objects multiple times",
                         Justification = "FX Cop Over-zealous")]
        private static string ZipData(string fileText)
        {
            byte[] compressed;
            UTF8Encoding contentEncoding = new UTF8Encoding();
            byte[] rawData = contentEncoding.GetBytes(fileText);
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(ms, CompressionMode.Compress))
                {
                    gzip.Write(rawData, 0, rawData.Length);
                    // Closing the GZipStream writes the gzip trailer before ms.ToArray reads the
                    // buffer. ToArray still works after the MemoryStream has been closed along
                    // with it.
                    gzip.Close();
                }
                compressed = ms.ToArray();
            }

            string zippedText = Convert.ToBase64String(compressed);

            return zippedText;
        }

        // FX Cop continues to freak out for no reason, because the
        // subject variables are declared within a Using scope
        [SuppressMessage("Microsoft.Usage",
                         "CA2202:Do not dispose objects multiple times",
                         Justification = "FX Cop Over-zealous")]
        private static string UnzipData(string compData)
        {
            string unzippedText = string.Empty;

            using (MemoryStream cms = new MemoryStream(Convert.FromBase64String(compData)))
            {
                using (GZipStream gzip = new GZipStream(cms, CompressionMode.Decompress))
                {
                    using (StreamReader decomp = new StreamReader(gzip))
                    {
                        // StreamReader defaults to UTF-8, which matches the encoding ZipData used.
                        unzippedText = decomp.ReadToEnd();
                    }
                }
            }
            return unzippedText;
        }
        #endregion
    }
}
