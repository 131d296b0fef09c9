/*
 * Entry layer used by the service: each public method writes a Detailed log line naming itself and
 * then hands the call to the matching business class, covering sending, receiving, the endpoint
 * directory, folder checks, going offline, update downloads and log upload. No method here catches
 * exceptions, so failures from the business classes reach the service's own handlers.
 */
using System.Collections.Generic;
using System.Configuration;
using EvsaBex.MessageServices.ServiceInterfaces;
using EvsaBex.MessageServices.BusinessClasses;

namespace EvsaBex.MessageServices.BusinessWorkflows
{
    public static class WorkflowHandler
    {
        #region General Methods
        //! OUT Entry Point
        public static void SendMessages(string vbMessageFolder, string endpointId, List<EndpointDirectoryEntry> endpointDirectory, bool archiveMessages)
        {
            Log.Write("EvsaBex.MessageServices.BusinessWorkflows.WorkflowHandler.SendMessages()", LogLevel.Detailed);
            BusinessClasses.MessageFolder.SendFiles(vbMessageFolder, endpointId, endpointDirectory, archiveMessages);
        }

        //! IN Entry Point
        public static int ReceiveMessages(string endpointId, string vbMessageFolder)
        {
            Log.Write("EvsaBex.MessageServices.BusinessWorkflows.WorkflowHandler.ReceiveMessages()", LogLevel.Detailed);
            // The count is what lets the receive timer decide whether to look for an application
            // update.
            int filesCopiedIn = MessageFolder.ReceiveFiles(endpointId, vbMessageFolder);
            return filesCopiedIn;
        }

        //! DIR Entry Point
        public static List<EndpointDirectoryEntry> GetEndpointDirectory(string endpointId)
        {
            Log.Write("EvsaBex.MessageServices.BusinessWorkflows.WorkflowHandler.GetVbDirectory('" + endpointId + "')", LogLevel.Detailed);
            return EndpointDirectory.GetEndpointDirectory(endpointId);
        }

        //! Configuration Entry Points
        public static void VbMessageFolderChecks(string vbMessageFolder)
        {
            Log.Write("EvsaBex.MessageServices.BusinessWorkflows.WorkflowHandler.VbMessageFolderChecks('" + vbMessageFolder + "')", LogLevel.Detailed);
            // The four checks run in this order and any exception stops the rest and reaches
            // OnStart, which then refuses to start.
            MessageFolder.CheckFolderExists(vbMessageFolder, "OUT");
            MessageFolder.CheckFolderExists(vbMessageFolder, "IN");
            MessageFolder.CheckFolderExists(vbMessageFolder, "ERROR");
            MessageFolder.CheckFolderExists(vbMessageFolder, "ARCHIVE");
        }

        public static bool TakeFacilityOffLine(string endpointId)
        {
            Log.Write("EvsaBex.MessageServices.BusinessWorkflows.WorkflowHandler.TakeFacilityOffLine('" + endpointId + "')", LogLevel.Detailed);
            // Returns false when the web call fails, since its empty reply holds no OFFLINE text.
            return EndpointDirectory.TakeFacilityOffLine(endpointId);
        }

        //! Application Files Update
        public static void GetVbAppUpdate()
        {
            Log.Write("EvsaBex.MessageServices.BusinessWorkflows.WorkflowHandler.GetVbAppUpdate()", LogLevel.Detailed);
            // Returns nothing; download and install errors are logged inside and never reach the
            // caller.
            VbApplication.GetAppUpdate();
        }

        //! Log File Submittal
        public static void SendTruncateLogFile()
        {
            Log.Write("EvsaBex.MessageServices.BusinessWorkflows.WorkflowHandler.SendTruncateLogFile()", LogLevel.Detailed);
            VbApplication.SendTruncateLogFile();
        }
        #endregion
    }
}
