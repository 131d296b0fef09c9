/*
 * Fetches the endpoint directory document from the web service and turns it into a list of
 * entries, one per directory element, each holding an id and an online flag. It also asks the
 * service to mark an endpoint offline and reports whether the reply confirms it. The XML namespace
 * for every element name comes from the WebResponseNamespace setting, so the document must use
 * that namespace or no entries match.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml.Linq;
using EvsaBex.MessageServices.ServiceInterfaces;

namespace EvsaBex.MessageServices.BusinessClasses
{
    public class EndpointDirectoryEntry
    {
        public string EndpointId { set; get; }
        /// <summary>
        /// Left null unless assigned; the parser here always assigns true or false.
        /// </summary>
        public Nullable<bool> VbOnLine { set; get; }
    }

    internal static class EndpointDirectory
    {
        private static string GetWebResponseNamespace()
        {
            return ConfigurationManager.AppSettings["WebResponseNamespace"];
        }

        internal static List<EndpointDirectoryEntry> GetEndpointDirectory(string endpointId)
        {
            //! End-point Directory - Qualify Endpoint(Facility) Not OFFLINE
            List<EndpointDirectoryEntry> endpointDirectoryListing = new List<EndpointDirectoryEntry>();

            // Get End-point Directory Document
            string endpointDirectoryDocument = WebServiceClient.GetEndpointDirectory(endpointId);
            // A failed web call yields an empty string, which gives an empty list rather than an
            // exception.
            if (!String.IsNullOrEmpty(endpointDirectoryDocument))
            {
                // Parse End-point Directory From Document
                XDocument xDirectory = XDocument.Parse(endpointDirectoryDocument);
                XNamespace checkWs = GetWebResponseNamespace();

                foreach (XElement xe in xDirectory.Root.Descendants(checkWs + "HimDirectory"))
                {
                    EndpointDirectoryEntry endpoint = new EndpointDirectoryEntry();
                    // A directory element lacking either child makes Element return null and Value
                    // throw, so the whole call fails and no partial list is returned.
                    endpoint.EndpointId = xe.Element(checkWs + "HpiFacilityId").Value;
                    // Case-insensitive: "True" or "TRUE" gives true; any other text, such as "1"
                    // or "yes", gives false.
                    endpoint.VbOnLine = (xe.Element(checkWs + "HimOnLine").Value.ToUpper() == "TRUE");
                    endpointDirectoryListing.Add(endpoint);
                    Log.Write("Directory Entry: Endpoint=" + endpoint.EndpointId + " : Online?=" + endpoint.VbOnLine.ToString(), LogLevel.Detailed);
                }
            }

            return endpointDirectoryListing;
        }

        internal static bool TakeFacilityOffLine(string endpointId)
        {
            bool takeOffLine = false;

            string updateResult = WebServiceClient.PutFacilityOffLine(endpointId);
            // True when the reply contains OFFLINE in any case; a failed call returns an empty
            // string, so the result is then false.
            if (updateResult.ToUpper().IndexOf("OFFLINE") >= 0)
            {
                takeOffLine = true;
            }

            return takeOffLine;
        }
    }
}
