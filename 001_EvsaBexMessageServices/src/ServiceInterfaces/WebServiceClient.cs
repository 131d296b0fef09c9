/*
 * HTTP client for the message web service: each call builds a URL from the configured base
 * address, adds facility and user-key headers, sends a GET, PUT or POST, and reads the whole reply
 * as text. GET calls return the body or an empty string on failure, and PUT calls return the body
 * or a fixed status word. POST calls send a request object serialized to XML and return true when
 * the reply contains "true" in any case. Network and HTTP errors are caught and logged, but
 * failures while the request itself is built can still escape.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml.Serialization;
using EvsaBex.MessageServices.BusinessClasses;


namespace EvsaBex.MessageServices.ServiceInterfaces
{
    internal static class WebServiceClient
    {
        #region Provider - VB Web Service

        #region 'GET' Web Services
        #region 'ApiEndpointDirectory' Get Web Service
        /// <summary>
        /// Each call appends a path that begins with a slash to this base address.
        /// </summary>
        private static string GetWebServiceEndpoint()
        {
            return ConfigurationManager.AppSettings["WebServiceEndpoint"];
        }

        /// <summary>
        /// The same EndpointId setting the service uses; ToString throws when the key is missing,
        /// and that exception escapes from every call that adds headers.
        /// </summary>
        private static string GetSecurityCredentials_Facility()
        {
            return ConfigurationManager.AppSettings["EndpointId"].ToString();
        }

        /// <summary>
        /// Reads the key file next to the executing assembly on every request; any failure yields
        /// an empty key rather than an exception.
        /// </summary>
        private static string GetSecurityCredentials_UserKey()
        {
            string userKey = string.Empty;

            try
            {
                string exeFile = System.Reflection.Assembly.GetExecutingAssembly().Location;
                string userKeyFile = Path.Combine(Path.GetDirectoryName(exeFile), "VB.snk");

                userKey = MessageFile.GetFileText(userKeyFile);
            }
            catch { }

            return userKey;
        }

        private static string GetSecurityPrefix()
        {
            return string.Empty;
        }

        internal static string GetEndpointDirectory(string endpointId)
        {
            // HttpGet
            string webServiceAddress = GetWebServiceEndpoint() + "/HimDirectory/";
            Log.Write("Web Service Call : GET " + webServiceAddress + endpointId, LogLevel.Detailed);
            // The address is logged before the prefix is inserted between the route and the id.
            webServiceAddress += GetSecurityPrefix() + endpointId;

            var httpWebGetRequest = (HttpWebRequest)WebRequest.Create(webServiceAddress);
            httpWebGetRequest.Method = "GET";
            httpWebGetRequest = AddSecurityCredentials(httpWebGetRequest);

            string responseValue = string.Empty;

            try
            {
                // GetResponse also throws for non-success status codes, so an error reply is
                // logged and returns an empty string just like a network failure.
                using (var gwebResponse = (HttpWebResponse)httpWebGetRequest.GetResponse())
                {
                    using (var gstreamResponse = gwebResponse.GetResponseStream())
                    {
                        // Reads the whole body with the reader's default decoding, UTF-8 unless a
                        // byte order mark says otherwise.
                        TextReader gtextIn = new StreamReader(gstreamResponse);
                        responseValue = gtextIn.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("ERROR: " + ex.Message, LogLevel.ExceptionOnly);
                responseValue = string.Empty;
            }

            return responseValue;
        }
        #endregion

        #region 'ApiFacilityOffLine' Put Web Service
        internal static string PutFacilityOffLine(string endpointId)
        {
            // HttpPut
            string webServiceAddress = GetWebServiceEndpoint() + "/FacilityOffLine/";
            Log.Write("Web Service Call : PUT " + webServiceAddress + endpointId, LogLevel.Detailed);
            webServiceAddress += GetSecurityPrefix() + endpointId;

            var httpWebPutRequest = (HttpWebRequest)WebRequest.Create(webServiceAddress);
            httpWebPutRequest.Method = "PUT";
            // Declares an empty body, so no request stream is written before GetResponse.
            httpWebPutRequest.ContentLength = 0; // 0 Length Data
            httpWebPutRequest = AddSecurityCredentials(httpWebPutRequest);

            string responseValue = string.Empty;

            try
            {
                using (var gwebResponse = (HttpWebResponse)httpWebPutRequest.GetResponse())
                {
                    using (var gstreamResponse = gwebResponse.GetResponseStream())
                    {
                        TextReader gtextIn = new StreamReader(gstreamResponse);
                        responseValue = gtextIn.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the GET calls the reply is not reset here, but it is still empty on
                // failure because nothing was read.
                Log.Write("ERROR: " + ex.Message, LogLevel.ExceptionOnly);
            }

            // TakeFacilityOffLine looks for OFFLINE in this text, so an empty reply counts as not
            // offline.
            return responseValue;
        }
        #endregion


        #region 'ApiHiMessage' Post Web Service

        internal static bool PostMessage(
             string fileName
            , string messageHeader
            , string replyToMessageID
            , string encryptedMessage
            )
        {
            bool returnValue = false;

            string soapResult = string.Empty;

            // HttpPost
            string webServiceAddress = GetWebServiceEndpoint() + "/HiMessage";
            Log.Write("Web Service Call : POST " + webServiceAddress, LogLevel.Detailed);

            try
            {
                // Create HttpPost Body as Xml Serialzed Object
                SaveHiMessageRequest saveRequest = new SaveHiMessageRequest();
                saveRequest.fileName = fileName;
                saveRequest.messageHeader = messageHeader;
                saveRequest.replyToMessageID = replyToMessageID;
                saveRequest.encryptedMessage = encryptedMessage;

                // *** HttpPost
                var httpWebPostRequest = (HttpWebRequest)WebRequest.Create(webServiceAddress);

                httpWebPostRequest.Method = "POST";
                httpWebPostRequest.ContentType = "application/x-www-form-urlencoded";
                // 300000 ms is five minutes; the directory GET and the offline PUT keep the
                // default timeout of 100 seconds.
                httpWebPostRequest.Timeout = 300000; // 5 Minutes
                httpWebPostRequest = AddSecurityCredentials(httpWebPostRequest);

                // Prepare HttpPost Body as Xml Serialzed Object
                var xmlSerializer = new XmlSerializer(typeof(SaveHiMessageRequest));
                using (MemoryStream msObjectStream = new MemoryStream())
                {
                    // The body is the XmlSerializer output of the request object, one element per
                    // public property, sent under the form content type set above.
                    xmlSerializer.Serialize(msObjectStream, saveRequest);
                    byte[] binaryBodyData = msObjectStream.ToArray();

                    // The length must be set before GetRequestStream and must equal the bytes
                    // written, or the request fails.
                    httpWebPostRequest.ContentLength = binaryBodyData.Length; // Body Length of Data
                    using (var stream = httpWebPostRequest.GetRequestStream())
                    {
                        stream.Write(binaryBodyData, 0, binaryBodyData.Length);
                    }

                    // Post HTTP Request
                    using (var webResponse = (HttpWebResponse)httpWebPostRequest.GetResponse())
                    {
                        using (var streamResponse = webResponse.GetResponseStream())
                        {
                            TextReader textIn = new StreamReader(streamResponse);
                            soapResult = textIn.ReadToEnd();
                        }
                    }
                }

                // Interpret soapResult Value
                returnValue = (soapResult.ToUpper().IndexOf("TRUE") >= 0);
            }
            catch (Exception ex)
            {
                Log.Write("ERROR: " + ex.Message, LogLevel.ExceptionOnly);
            }

            // True only when the reply contained "true" in any case, as in
            // "<boolean>true</boolean>"; a "false" or empty reply, or any failure from
            // serialization to the reply, leaves it false.
            return returnValue;
        }
        #endregion


        #region 'ApiHiMessages' Get Web Service
        internal static string GetMessages(string endpointId)
        {
            // HttpGet
            string webServiceAddress = GetWebServiceEndpoint() + "/HiMessages/";
            Log.Write("Web Service Call : GET " + webServiceAddress + endpointId, LogLevel.Detailed);
            webServiceAddress += GetSecurityPrefix() + endpointId;

            var httpWebGetRequest = (HttpWebRequest)WebRequest.Create(webServiceAddress);
            httpWebGetRequest.Method = "GET";
            // Message downloads may be large, so this GET gets the five-minute timeout that the
            // directory GET lacks.
            httpWebGetRequest.Timeout = 300000; // 5 Minutes
            httpWebGetRequest = AddSecurityCredentials(httpWebGetRequest);

            string responseValue = string.Empty;

            try
            {
                using (var gwebResponse = (HttpWebResponse)httpWebGetRequest.GetResponse())
                {
                    using (var gstreamResponse = gwebResponse.GetResponseStream())
                    {
                        TextReader gtextIn = new StreamReader(gstreamResponse);
                        responseValue = gtextIn.ReadToEnd();
                    }
                }
            }
            catch (Exception ex2)
            {
                Log.Write("ERROR: " + ex2.Message, LogLevel.ExceptionOnly);
                responseValue = string.Empty;
            }

            return responseValue;
        }

        internal static string GetAppUpdate(string appVersion)
        {
            // HttpGet
            string webServiceAddress = GetWebServiceEndpoint() + "/HimAppUpdate/";
            Log.Write("Web Service Call : GET " + webServiceAddress + appVersion, LogLevel.Detailed);
            webServiceAddress += GetSecurityPrefix() + appVersion;

            var httpWebGetRequest = (HttpWebRequest)WebRequest.Create(webServiceAddress);
            httpWebGetRequest.Method = "GET";
            httpWebGetRequest.Timeout = 300000; // 5 Minutes
            httpWebGetRequest = AddSecurityCredentials(httpWebGetRequest);

            string responseValue = string.Empty;

            try
            {
                using (var gwebResponse = (HttpWebResponse)httpWebGetRequest.GetResponse())
                {
                    using (var gstreamResponse = gwebResponse.GetResponseStream())
                    {
                        TextReader gtextIn = new StreamReader(gstreamResponse);
                        responseValue = gtextIn.ReadToEnd();
                    }
                }
            }
            catch (Exception ex2)
            {
                Log.Write("ERROR: " + ex2.Message, LogLevel.ExceptionOnly);
                responseValue = string.Empty;
            }

            return responseValue;
        }
        #endregion

        #region 'ApiHiMessageCollected' Put Web Service
        internal static string PutMessageCollected(string dbKey)
        {
            // HttpPut
            string webServiceAddress = GetWebServiceEndpoint() + "/HiMessageCollected/";
            Log.Write("Web Service Call : PUT " + webServiceAddress + dbKey, LogLevel.Detailed);

            webServiceAddress += GetSecurityPrefix() + dbKey;

            var httpWebPutRequest = (HttpWebRequest)WebRequest.Create(webServiceAddress);
            httpWebPutRequest.Method = "PUT";
            httpWebPutRequest.ContentLength = 0; // 0 Length Data
            httpWebPutRequest = AddSecurityCredentials(httpWebPutRequest);

            string responseValue = string.Empty;
            // The reply body is read but not used; success depends only on GetResponse not
            // throwing.
            string Confirmation = "OK";

            try
            {
                using (var gwebResponse = (HttpWebResponse)httpWebPutRequest.GetResponse())
                {
                    using (var gstreamResponse = gwebResponse.GetResponseStream())
                    {
                        TextReader gtextIn = new StreamReader(gstreamResponse);
                        responseValue = gtextIn.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("ERROR: " + ex.Message, LogLevel.ExceptionOnly);
                // A non-success status or a network failure both give "ERROR".
                Confirmation = "ERROR";
            }

            return Confirmation;
        }
        #endregion


        #region 'ApiHimLog' Post Web Service
        internal static bool PostClientLogFile()
        {
            bool returnValue = false;

            string soapResult = string.Empty;

            // HttpPost
            string webServiceAddress = GetWebServiceEndpoint() + "/HimLog";
            Log.Write("Web Service Call : POST " + webServiceAddress, LogLevel.Detailed);

            try
            {
                // Create HttpPost Body as Xml Serialzed Object
                SaveHimLogRequest saveHimLogRequest = new SaveHimLogRequest();
                saveHimLogRequest.hpiFacilityId = WebServiceClient.GetSecurityCredentials_Facility();
                // The whole current log text is sent in one request; the caller truncates the log
                // only when this returns true.
                saveHimLogRequest.himLogData = Log.GetLogFileText();

                // *** HttpPost
                var httpWebPostRequest = (HttpWebRequest)WebRequest.Create(webServiceAddress);

                httpWebPostRequest.Method = "POST";
                httpWebPostRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebPostRequest.Timeout = 300000; // 5 Minutes
                httpWebPostRequest = AddSecurityCredentials(httpWebPostRequest);

                // Prepare HttpPost Body as Xml Serialzed Object
                var xmlSerializer = new XmlSerializer(typeof(SaveHimLogRequest));
                using (var msObjectStream = new MemoryStream())
                {
                    xmlSerializer.Serialize(msObjectStream, saveHimLogRequest);
                    byte[] binaryBodyData = msObjectStream.ToArray();

                    httpWebPostRequest.ContentLength = binaryBodyData.Length; // Body Length of Data
                    using (var stream = httpWebPostRequest.GetRequestStream())
                    {
                        stream.Write(binaryBodyData, 0, binaryBodyData.Length);
                    }

                    // Post HTTP Request
                    using (var webResponse = (HttpWebResponse)httpWebPostRequest.GetResponse())
                    {
                        using (var streamResponse = webResponse.GetResponseStream())
                        {
                            TextReader textIn = new StreamReader(streamResponse);
                            soapResult = textIn.ReadToEnd();
                        }
                    }
                }

                // Interpret soapResult Value
                returnValue = (soapResult.ToUpper().IndexOf("TRUE") >= 0);
            }
            catch (Exception ex)
            {
                // Logs the full exception text, stack trace included, where the other calls log
                // only the message.
                Log.Write("ERROR: " + ex.ToString(), LogLevel.ExceptionOnly);
            }

            return returnValue;
        }
        #endregion
        #endregion


        /// <summary>
        /// Adds the facility id and user key as plain request headers and returns the same request
        /// object, so the callers' reassignment changes nothing; the key file is read again on
        /// every call.
        /// </summary>
        internal static HttpWebRequest AddSecurityCredentials(HttpWebRequest webRequest)
        {
            // VB.snk File = User Key (Shared Secret)
            webRequest.Headers.Add("FACILITYID", GetSecurityCredentials_Facility());
            webRequest.Headers.Add("USERKEY", GetSecurityCredentials_UserKey());

            try
            {
                // Sets the process-wide protocol for every later connection, not just this
                // request; if the runtime rejects the value the setting stays as it was and the
                // request still goes ahead.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            catch { }

            return webRequest;
        }
        #endregion
    }

    /// <summary>
    /// Message upload body; property names become the XML element names, so renaming one changes
    /// what the server receives.
    /// </summary>
    [Serializable()]
    public class SaveHiMessageRequest
    {
        public string fileName { set; get; }

        public string messageHeader { set; get; }

        public string replyToMessageID { set; get; }

        public string encryptedMessage { set; get; }
    }

    /// <summary>
    /// Log upload body; property names likewise become the XML element names sent to the server.
    /// </summary>
    [Serializable()]
    public class SaveHimLogRequest
    {
        public string hpiFacilityId { set; get; }
        public string himLogData { set; get; }
    }
}
