/*
 * Moves HL7 message files between a message folder's OUT, ERROR and ARCHIVE subfolders when
 * sending, and writes collected messages into its IN subfolder when receiving. SendFiles checks
 * each OUT file with MessageFile.GetRecipientAddress, posts it through MessageFile.SendFile, then
 * archives or deletes it, and moves unroutable files to ERROR. ReceiveFiles asks WebServiceClient
 * for pending messages as XML, unpacks each one with MessageFile, saves it, then reports it
 * collected. Errors are logged per file or per message so one failure doesn't stop the rest, and
 * the path helpers build the backslash-terminated root these methods append to.
 */
using System;
using System.IO;
using System.Configuration;
using System.Collections.Generic;
using System.Xml.Linq;

using EvsaBex.MessageServices.ServiceInterfaces;

namespace EvsaBex.MessageServices.BusinessClasses
{
    internal static class MessageFolder
    {
        #region Internal (Assembly) Methods

        internal static void SendFiles(string vbMessageFolder,
                                       string endpointId,
                                       List<EndpointDirectoryEntry> directoryListing,
                                       bool archiveMessages)
        {
            // Subfolders are joined by plain concatenation, so vbMessageFolder must end in a
            // backslash: 'C:\VB\' gives 'C:\VB\OUT\', while 'C:\VB' would give 'C:\VBOUT\'.
            string outFolder = vbMessageFolder + "OUT\\";
            string errFolder = vbMessageFolder + "ERROR\\";
            string archFolder = vbMessageFolder + "ARCHIVE\\";

            try
            {
                // Directory.GetFiles returns paths that begin with outFolder, which is what lets
                // the Replace calls below swap in the ARCHIVE or ERROR folder. A missing OUT
                // folder throws here, and the outer catch logs it.
                string[] files = Directory.GetFiles(outFolder);
                foreach (string vbFile in files)
                {
                    bool sendFile = true;

                    try
                    {
                        string recipientAddress = MessageFile.GetRecipientAddress(vbFile,
                                                                                  directoryListing);
                        if (recipientAddress == MessageFile.NOT_HL7)
                        {
                            sendFile = false;
                            Log.Write("ERROR: " + vbFile + " not an HL7 v2 Message", LogLevel.ExceptionOnly);
                        }
                        else if (String.IsNullOrEmpty(recipientAddress))
                        {
                            sendFile = false;
                            Log.Write("Receiver not in the Endpoint Directory", LogLevel.Detailed);
                        }

                        if (sendFile)
                        {
                            Log.Write("Preparing to send..." + vbFile, LogLevel.Detailed);
                            // If SendFile throws, the file is neither archived nor deleted and
                            // stays in OUT. If the send succeeds but the archive move or the
                            // delete fails, the file also stays in OUT and is posted again on the
                            // next pass.
                            MessageFile.SendFile(vbFile);

                            if (archiveMessages)
                            {
                                string archiveFile = GetUnusedFileName(vbFile.Replace(outFolder, archFolder));
                                File.Move(vbFile, archiveFile);
                            }
                            else
                            {
                                File.Delete(vbFile);
                            }
                        }
                        else
                        {
                            // Both unroutable cases end up here. If the move fails, the file is
                            // deleted so it is not left in OUT.
                            string errorFileName = GetUnusedFileName(vbFile.Replace(outFolder, errFolder));
                            try
                            {
                                File.Move(vbFile, errorFileName);
                                Log.Write(vbFile + " Moved to..." + errorFileName, LogLevel.Detailed);
                            }
                            catch
                            {
                                File.Delete(vbFile);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write("ERROR: " + ex.Message, LogLevel.ExceptionOnly);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("ERROR: " + ex.Message, LogLevel.ExceptionOnly);
            }
        }

        /// <summary>
        /// Returns null when the appSettings key is absent.
        /// </summary>
        private static string GetWebResponseNamespace()
        {
            return ConfigurationManager.AppSettings["WebResponseNamespace"];
        }

        /// <summary>
        /// Returns the number of files written to IN. The count is 0 when the service returns
        /// nothing, or when the response cannot be fetched or parsed.
        /// </summary>
        internal static int ReceiveFiles(string endpointId,
                                         string vbMessageFolder)
        {
            string inFolder = vbMessageFolder + "IN\\";
            string outFolder = vbMessageFolder + "OUT\\";
            string errFolder = vbMessageFolder + "ERROR\\";
            string archFolder = vbMessageFolder + "ARCHIVE\\";
            int messageCount = 0;

            try
            {
                string readMessages = WebServiceClient.GetMessages(endpointId);

                if (!String.IsNullOrEmpty(readMessages))
                {
                    XDocument xdMessagesDoc = XDocument.Parse(readMessages);

                    XNamespace ns = GetWebResponseNamespace();

                    // Descendants matches at any depth, so HiMessageFile elements are found
                    // however deeply the response nests them. The element namespace must equal the
                    // configured one exactly, or nothing matches.
                    foreach (XElement xeHiMessageFile in xdMessagesDoc.Root.Descendants(ns + "HiMessageFile"))
                    {
                        // A message that fails is logged and left uncollected, and the rest are still taken
                        try
                        {
                            // Only the file-name part of the server's value is kept, so the file
                            // is written directly into IN. A missing element throws
                            // NullReferenceException on .Value, which skips that message.
                            string msgFileName = Path.GetFileName
                                (xeHiMessageFile.Element(ns + "messageFileName").Value);

                            Log.Write("Collected Message File: " + msgFileName, LogLevel.Detailed);

                            string eecData = xeHiMessageFile.Element(ns + "fileText").Value;
                            string decompressedData = MessageFile.Get_Decoded_Decrypted_Decompressed_Data(eecData);

                            string newFileName = inFolder + msgFileName;
                            // WriteAllText overwrites any IN file that already has the same name.
                            File.WriteAllText(newFileName, decompressedData);
                            // The count rises before the collected notice is sent. A message that
                            // is saved but whose PutMessageCollected call fails is therefore
                            // counted, yet it stays pending on the server and may be fetched and
                            // overwritten next time.
                            ++messageCount;

                            Log.Write("Saved: " + newFileName, LogLevel.Detailed);

                            string dbKey = xeHiMessageFile.Element(ns + "dbKey").Value;
                            string postConfirmed = WebServiceClient.PutMessageCollected(dbKey);

                            Log.Write("Message Collected Update Response: " + postConfirmed, LogLevel.Detailed);
                        }
                        catch (Exception ex)
                        {
                            Log.Write("ERROR: " + ex.Message, LogLevel.ExceptionOnly);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("ERROR: " + ex.Message, LogLevel.ExceptionOnly);
            }
            return messageCount;
        }
        #endregion
        #region Private (Static) Methods

        /// <summary>
        /// Creates the folder when it is missing and returns its creation time. Any failure is
        /// logged and null is returned, so callers must treat null as the folder being unavailable.
        /// </summary>
        internal static DateTime? CheckFolderExists(string defaultRootFolder, string messageFolder)
        {
            Log.Write(@"EvsaBex.MessageServices.BusinessClasses.HiMessageFolder.CheckFolderExists('" +
                defaultRootFolder + "','" + messageFolder + "')", LogLevel.Detailed);

            DateTime? dtmFolderCreated;
            dtmFolderCreated = null;

            string fullName = GetFullPathNameUserFolder(defaultRootFolder, messageFolder);

            try
            {
                if (!Directory.Exists(fullName))
                {
                    Directory.CreateDirectory(fullName);
                    Log.Write("Created Folder : " + fullName, LogLevel.Normal);
                }

                dtmFolderCreated = Directory.GetCreationTime(fullName);
            }
            catch (Exception ex)
            {
                Log.Write("ERROR: " + ex.Message, LogLevel.ExceptionOnly);
            }
            return dtmFolderCreated;
        }

        /// <summary>
        /// Adds a backslash between the parts only when the root lacks one: both ('D:\Root',
        /// 'Ward') and ('D:\Root\', 'Ward') give 'D:\Root\Ward', with no trailing backslash.
        /// </summary>
        internal static string GetFullPathNameUserFolder(string defaultRootFolder, string userFolder)
        {
            string dosNotation = @"\";

            string fullName = defaultRootFolder;
            if (!fullName.EndsWith(dosNotation)) { fullName += dosNotation; }
            fullName += userFolder;

            return fullName;
        }

        // A file of the same name already in the folder is kept: the file moved there takes a time stamp
        private static string GetUnusedFileName(string fileName)
        {
            // The stamp is '.' followed by 17 digits running from year to millisecond, appended
            // after the full name including its extension.
            return File.Exists(fileName) ? fileName + "." + DateTime.Now.ToString("yyyyMMddHHmmssfff") : fileName;
        }

        /// <summary>
        /// 'D:\Root' gives 'D:\Root\', and 'D:\Root\' is unchanged. This trailing-backslash form is
        /// what SendFiles and ReceiveFiles need, because they append subfolder names directly.
        /// </summary>
        internal static string GetFullPathNameRootFolder(string defaultRootFolder)
        {
            string dosNotation = @"\";

            string fullName = defaultRootFolder;
            if (!fullName.EndsWith(dosNotation)) { fullName += dosNotation; }

            return fullName;
        }
        #endregion
    }
}
