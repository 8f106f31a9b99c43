using System;
using System.Collections.Generic;
using PAConfigData.Enums;

namespace PAConfigData
{
    /// <summary>
    /// Interface for the ZAP API
    /// </summary>
    public interface IZapRepository
    {
	    #region Pa Zap API methods

	    /// <summary>
	    /// Method to edit data (add, create, put, replace, patch, or delete) at a certain SOP path.
	    /// </summary>
	    /// <param name="path">A valid SOP path.</param>
	    /// <param name="operation">The zap operation to be performed on the SOP path with the supplied XML string.</param>
	    /// <param name="data">An XML string to be added, created, put, replaced, patched, or deleted. If the operation is
	    /// an
	    /// delete, pass in either null or string.empty for this parameter.</param>
	    /// <param name="forceSave">Set to true if the local SQLite instance should be saved after the edit.  Set to false if the SQLite file saving should be deferred to perform an atomic action.</param>
	    object EditData(string path, ZapOperation operation, string data, bool forceSave = false);
	    /// <summary>
	    /// This overload places the data at a given position in a list instead of taking a save
	    /// flag, so the caller decides when the SQLite file is written.
	    /// </summary>
	    object EditData(string path, ZapOperation operation, string data, int pos);

	    /// <summary>
	    /// Same parameters as EditData, and forceSave is false by default as it is there, so the
	    /// edit stays unsaved until SaveDBfile or a later forced save.
	    /// </summary>
	    object MeditData(string path, ZapOperation operation, string data, bool forceSave = false);
	    #endregion

	    object AddToLeafList(string listName, string id, int count);
        object DeleteFromLeafList(string listName, string id);
        object DeleteFromActiveAmpList(string username);

        object GetAlarm(string username);

        object GetMessage(string username);

        object GetProgram(string username);

        List<Tuple<string, string>> GetEndpointComments(string path);

        string GetXmlData(string path);

        object[] GetDeviceId(string deviceType, string systemId, string deviceName = null);

        object GetEndpoint(object parent, string username, bool keepExpandedConfig = false);

        List<Tuple<string, string, bool, string, string>> GetAmplifiersList(int systemId);

        List<KeyValuePair<string, string>> GetExternalDevices();
        List<KeyValuePair<string, string>> GetExternalSources();
        List<KeyValuePair<string, string>> GetFlowires();
        List<KeyValuePair<string, string>> GetAlarmSignals();
        List<KeyValuePair<string, string>> GetConfigEndpoints();
        List<KeyValuePair<string, string>> GetListDataWithPaths(string path);
        List<KeyValuePair<string, string>> GetDirectoryEndpoints();
        List<KeyValuePair<string, string>> GetAudioMessages();
        List<KeyValuePair<string, string>> GetAudioPrograms();
        List<KeyValuePair<string, string>> GetFaultIndicationOutputLines();
        List<KeyValuePair<string, string>> GetAudioInLines();
        List<KeyValuePair<string, string>> GetAudioFeedbackLines();
        List<KeyValuePair<string, string>> GetCallEvents();

        List<Tuple<string, string, string, string>> GetSystemMessageTypes();
        List<KeyValuePair<string, string>> GetActionCalls();

        /// <summary>
        /// All three flags are false by default, so a plain call only loads the database.
        /// </summary>
        object[] LoadLocalDataBase(bool createMib2Profile = false, bool doNotRemoveInheritanceFromESC = false, bool initiateProfiles = false);
        /// <summary>
        /// inherit is true by default, so inherited values are part of the result unless the caller
        /// passes false.
        /// </summary>
        object GetNodeItem(string path, string header, bool inherit = true);

        object GetInputAction(string path);

        object[] GetData(string path);

        object GetNodeList();

        List<string> GetListData(string path);

        List<string> GetLeafListData(string path);

        object AddEndpointData(string xmlData, object parent, string username);
        object LoadGroups(bool loadEndpoints, bool includeHidden);

        object[] FindAudioProgram(string xpath);

        /// <summary>
        /// dirnoIndex is taken as an int while GetNextFilenameIndex returns a nullable uint; a null
        /// there is the only way to report that no index could be found.
        /// </summary>
        string GetNextDirno(string feature, int dirnoIndex);
        uint? GetNextFilenameIndex(string feature);
        int GetAndMergeConnectedIPs(string ipAddress);

        object SetSchemaPath(string path, string registryFile);
        object SetDataBasePath(string databasePath, string filename);
        object SetDbScriptPath(string path);
        object SetAutoSave(string file);
        /// <summary>
        /// Deferred edits made with forceSave false stay unsaved until this is called.
        /// </summary>
        bool SaveDBfile();

        /// <summary>
        /// Both sync methods report failure through the bool result and give the reason in err, so
        /// callers check the bool before using err.
        /// </summary>
        bool SyncToController(string sysId, string credentials, out string err);
        bool SyncFromController(out string err);
        /// <summary>
        /// The address comes back through ipAddress, and only a true result makes it usable.
        /// </summary>
        bool GetDomainIpAddress(string systemId, out string ipAddress);
    }
}
