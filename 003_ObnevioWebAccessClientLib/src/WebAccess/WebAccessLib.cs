/*
 * Wraps a SOAP connector proxy so callers can log in to one repository and then create documents,
 * import files, search, change templates and fields, start business processes and check the user's
 * feature rights. The repository name given to the constructor is passed as the first argument of
 * each server call, and each public call turns a thrown exception into a shorter message through
 * ParseExp. Login must come first: it stores the LoginInfo that the search routing and
 * HasFeatureRight depend on. Imports first stream the file to the server in 32 KB chunks, then
 * pass the returned upload key to the matching import call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Obnevio.WebAccess.ClientLib.WebAccess
{
    /// <summary>
    /// Owns one WebAccessService proxy and one WAStreamAdaptor for its whole life. Dispose logs out
    /// and releases the proxy.
    /// </summary>
    public class WebAccessClientLib : IDisposable
    {
        /// <summary>
        /// Chunk size for uploads: 32 * 1024 = 32768 bytes per UploadFileChunk call.
        /// </summary>
        private const int BLOCK_SIZE = 32 * 1024;
        private WebAccessService _webAccessService; 

        private string _repository;
        /// <summary>
        /// Static, so every instance shares it. The value set by the most recently constructed
        /// client is the one RequestTimeout returns, and the one each new proxy picks up.
        /// </summary>
        private static int _requestTimeout;
        /// <summary>
        /// Null until Login succeeds. HasFeatureRight returns false while it is null, and the
        /// version-based search routing reads it.
        /// </summary>
        private LoginInfo _loginInfo;
      
        /// <summary>
        /// One adaptor is reused for every upload and is the handle CancelImport acts on, so one
        /// client runs one upload at a time.
        /// </summary>
        private WAStreamAdaptor _streamAdaptor;
        
        /// <summary>
        /// The proxy is handed this same container, so session cookies set by Login are sent with
        /// later calls.
        /// </summary>
        internal CookieContainer Cookies = new CookieContainer();
        internal bool PreAuthenticate = true;
        internal Encoding Encoding = Encoding.UTF8;

        /// <summary>
        /// The default timeout is 2 * 60 * 1000 = 120000 ms.
        /// </summary>
        public WebAccessClientLib(string serviceUrl, string repository, int timeout = 2 * 60 * 1000)
        {
            // The URL and the static timeout must be set before the proxy is built, because the
            // WebAccessService constructor reads both from this object.
            WebServiceUrl = serviceUrl;
            _repository = repository;
            _requestTimeout = timeout;
            _webAccessService = new WebAccessService(this);
            _loginInfo = null;
            
            _streamAdaptor = new WAStreamAdaptor();
        }
        
        public event RequirePDFPasswordHandler PDFPasswordRequired;

        public string WebServiceUrl { get; private set; }

        public static int RequestTimeout
        {
            get { return _requestTimeout; }
        }

        public LoginInfo Login(string userName, string plaintext)
        {
            try
            {
                // The file version of the executing assembly is sent to the server as the client
                // version.
                string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                // The result is cached before it is returned, so later calls on this client can
                // use the login data.
                _loginInfo = _webAccessService.Login(_repository, userName, plaintext, version);
                return _loginInfo;
            }
            catch (Exception ex)
            {
                // The caller gets the simplified exception from ParseExp, not the original.
                throw ParseExp(ex);
            }
        }

        public LoginInfo LoginInfo
        {
            get { return _loginInfo; }
        }

        public int CreateDocument(string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues)
        {
            try
            {
                return _webAccessService.CreateDocument(_repository, name, path, createPath, volumeId, templateId, fieldValues);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        public WATemplateInfo[] GetAllTemplates()
        {
            try
            {
                return _webAccessService.GetAllTemplates(_repository);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        public TemplateDefinition GetTemplateDefinition(int templateId)
        {
            try
            {
                return _webAccessService.GetTemplateDefinition(_repository, templateId);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        public FieldDefinition[] GetAllFieldDefinitions()
        {
            try
            {
                return _webAccessService.GetAllFieldDefinitions(_repository);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        public WAVolumeInfo[] GetVolumes()
        {
            try
            {
                return _webAccessService.GetVolumes(_repository);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        public ConnectorLocalizedName[] GetAllTemplateLocalizedNames()
        {
            try
            {
                return _webAccessService.GetAllTemplateLocalizedNames(_repository);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        public ConnectorLocalizedName[] GetAllFieldLocalizedNames()
        {
            try
            {
                return _webAccessService.GetAllFieldLocalizedNames(_repository);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        public ConnectorLocalizedName[] GetAllTagLocalizedNames()
        {
            try
            {
                return _webAccessService.GetAllTagLocalizedNames(_repository);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        public ConnectorSearchResult[] GetConnectorSearchResults(string searchCommand)
        {
            try
            {
                return _webAccessService.GetConnectorSearchResults(_repository, searchCommand);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        internal ConnectorSearchResultEx GetConnectorSearchResultsEx(string searchCommand)
        {
            try
            {
                ConnectorSearchParams connectorSearchParams = new ConnectorSearchParams();
                // Asks the server for exactly these five system columns.
                // GetConnectorSearchResultsForNewVersion reads the same names back from each row.
                connectorSearchParams.systemColumns = new string[] { "Id", "DisplayName", "TemplateName", "Path", "EntryType" };
                connectorSearchParams.searchCommand = searchCommand;
                return _webAccessService.GetConnectorSearchResultsEx(_repository, connectorSearchParams);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        internal List<WASearchResult> GetConnectorSearchResultsForNewVersion(string searchCommand)
        {
            try
            {
                // Stays empty when the server returns null, so callers get an empty list rather
                // than null.
                List<WASearchResult> connectorSearchResults = new List<WASearchResult>();
                ConnectorSearchResultEx connectorSearchResultsEx = GetConnectorSearchResultsEx(searchCommand);
                if (connectorSearchResultsEx != null)
                {
                    foreach (ConnectorSearchResultRow rowData in connectorSearchResultsEx.rowData)
                    {
                        // Defaults stand for columns that a row leaves out: id -1, entry type -2,
                        // and empty strings for the text fields.
                        string name = "";
                        string templateName = "";
                        string path = "";
                        int id = -1;
                        int entryType = -2;
                        // Column names are compared without regard to case, so "id" and "Id" both
                        // fill the id. A column that is not recognised is ignored.
                        foreach (ConnectorSearchResultDatum datum in rowData.systemColumns)
                        {
                            if (string.Equals(datum.ColumnName, "Id", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Convert.ToInt32 accepts the value whether the server sends it as
                                // a number or as a numeric string.
                                id = Convert.ToInt32(datum.ColumnValue);
                            }
                            else if (string.Equals(datum.ColumnName, "DisplayName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The "as string" cast gives null when the value is not a string,
                                // so these fields can end up null rather than empty.
                                name = datum.ColumnValue as string;
                            }
                            else if (string.Equals(datum.ColumnName, "TemplateName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                templateName = datum.ColumnValue as string;
                            }
                            else if (string.Equals(datum.ColumnName, "Path", StringComparison.InvariantCultureIgnoreCase))
                            {
                                path = datum.ColumnValue as string;
                            }
                            else if (string.Equals(datum.ColumnName, "EntryType", StringComparison.InvariantCultureIgnoreCase))
                            {
                                entryType = Convert.ToInt32(datum.ColumnValue);
                            }
                        }
                        connectorSearchResults.Add(new WASearchResult(id, name, templateName, path, entryType));
                    }
                }
                return connectorSearchResults;
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        /// <summary>
        /// Has no try/catch of its own: any failure comes from GetConnectorSearchResults, which has
        /// already passed it through ParseExp.
        /// </summary>
        internal List<WASearchResult> GetConnectorSearchResultsForOldVersion(string searchCommand)
        {
            List<WASearchResult> searchResult = new List<WASearchResult>();
            ConnectorSearchResult[] obnevioSearchResult = GetConnectorSearchResults(searchCommand);
            foreach (ConnectorSearchResult fileInfo in obnevioSearchResult)
            {
                // The older result type has no entry type, so -2 marks it as unknown, the same
                // default the newer path uses.
                searchResult.Add(new WASearchResult(fileInfo.id, fileInfo.name, fileInfo.templateName, fileInfo.path, -2));
            }
            return searchResult;
        }

        /// <summary>
        /// Picks the search call by server version: the extended call when the logged-in server
        /// reports major version 11 or higher, otherwise the plain call. Both paths produce the
        /// same WASearchResult list.
        /// </summary>
        public List<WASearchResult> GetConnectorSearchResultsFromWA(string searchCommand)
        {
            if (IsVersionLaterThan11())
            {
                return GetConnectorSearchResultsForNewVersion(searchCommand);
            }
            else
            {
                return GetConnectorSearchResultsForOldVersion(searchCommand);
            }
        }

        /// <summary>
        /// Reads the version reported at login, so Login must have succeeded before this runs.
        /// </summary>
        internal bool IsVersionLaterThan11()
        {
            string waVersion = _loginInfo.WAVersion;
            // Captures the characters before the first dot. For "11.2.0" the group is "11", which
            // parses to 11 and gives true. For "10.4" it is 10, which gives false.
            Regex majorVersionRegex = new Regex("^(?<majorVersion>([^\\.]*)?).");
            Match match = majorVersionRegex.Match(waVersion);
            if (match.Success)
            {
                string majorVersion = match.Groups["majorVersion"].Value;
                int parseResult = -1;
                // A major part that is not a number, such as "x" in "x.1", counts as -1 and so
                // gives false.
                if (!int.TryParse(majorVersion, out parseResult))
                {
                    parseResult = -1;
                }
                if (parseResult >= 11)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Overrides the proxy timeout for this one search only. The finally block restores the old
        /// value even when the search throws, so later calls keep the normal timeout.
        /// </summary>
        public List<WASearchResult> GetConnectorSearchResultsFromWA(string searchCommand, int timeout)
        {
            int oldTimeout = _webAccessService.Timeout;
            try
            {
                _webAccessService.Timeout = timeout;
                return GetConnectorSearchResultsFromWA(searchCommand);
            }
            finally
            {
                _webAccessService.Timeout = oldTimeout;
            }
        }

        public void ApplyTemplateAndFieldChanges(int[] entryIds, 
            TemplateOperation templateOp, int templateId, WAFieldValueUpdate[] fieldUpdates)
        {
            try
            {
                _webAccessService.ApplyTemplateAndFieldChanges(_repository, entryIds, 
                        templateOp, templateId, fieldUpdates);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        public int ImportText(string name, string path, bool createPath, int volumeId,
                        int templateId, WAFieldValue[] fieldValues, string file)
        {
            try
            {
                // The file goes to the server first. The key it returns names the uploaded content
                // in the import call that follows.
                string uploaded = UploadFileInternal(file);
                return _webAccessService.ImportUploadedText(_repository, name, path, createPath, volumeId,
                                            templateId, fieldValues, uploaded);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        public int ImportEdoc(string name, string path, bool createPath, int volumeId,
            int templateId, WAFieldValue[] fieldValues, string mimeType, string file)
        {
            try
            {
                string uploaded = UploadFileInternal(file);
                return _webAccessService.ImportUploadedEdoc(_repository, name, path, createPath, volumeId,
                                            templateId, fieldValues, mimeType, uploaded);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }


        public int ImportPdf(string name, string path, bool createPath, int volumeId,
            int templateId, WAFieldValue[] fieldValues, string file, string plaintext)
        {
            try
            {
                // The plaintext argument goes to the server together with the uploaded key.
                string uploaded = UploadFileInternal(file);
                return _webAccessService.ImportUploadedPdf(_repository, name, path, createPath, volumeId,
                                            templateId, fieldValues, uploaded, plaintext);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        public int ImportImages(string name, string path, bool createPath, int volumeId,
            int templateId, WAFieldValue[] fieldValues, string file)
        {
            try
            {
                string uploaded = UploadFileInternal(file);
                return _webAccessService.ImportUploadedImages(_repository, name, path, createPath, volumeId,
                                            templateId, fieldValues, uploaded);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        public int ImportImageFromStream(string name, string path, bool createPath, int volumeId,
                        int templateId, WAFieldValue[] fieldValues, Stream fileStream)
        {
            try
            {
                // Upload happens before the name is changed. The caller keeps ownership of the
                // stream, and it is not closed here.
                string uploaded = UploadFileInternal(fileStream);
                // Backslashes in the name become forward slashes, so "a\\b.tif" is sent as
                // "a/b.tif".
                name = name.Replace('\\', '/');
                return _webAccessService.ImportUploadedImages(_repository, name, path, createPath, volumeId,
                                            templateId, fieldValues, uploaded);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        /// <summary>
        /// Cancel is only called when the shared adaptor reports IsInitial. Otherwise nothing
        /// happens.
        /// </summary>
        public void CancelImport()
        {
            if (_streamAdaptor.IsInitial)
            {
                _streamAdaptor.Cancel();
            }
        }

        public BPInfo[] GetAllBusinessProcessInfo()
        {
            try
            {
                return _webAccessService.GetAllBusinessProcesses(_repository);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        public StartBusinessProcessResult[] StartBusinessProcess(int[] entryIds, int businessProcessId)
        {
            try
            {
                return _webAccessService.StartBusinessProcess(_repository, entryIds, businessProcessId);
            }
            catch (Exception ex)
            {
                throw ParseExp(ex);
            }
        }

        /// <summary>
        /// Logout errors are swallowed, so Dispose still disposes the proxy when the session has
        /// expired or the server cannot be reached.
        /// </summary>
        public void Dispose()
        {
            if (_webAccessService != null)
            {
                try
                {
                    _webAccessService.Logout();
                }
                catch
                {
                }
                _webAccessService.Dispose();
            }
        }

        /// <summary>
        /// Flattens the message onto one line, then keeps the text between "---&gt; " and "
        /// ---&gt;" when both markers are there. For "Server error ---&gt; Access denied ---&gt; at
        /// X" the new exception's message is "Access denied". Without a match the original
        /// exception is returned unchanged.
        /// </summary>
        private Exception ParseExp(Exception e)
        {
            string messageWithoutNewline = Regex.Replace(e.Message, @"\r\n?|\n", " ");
            Regex fullMid = new Regex(@"---> (?<message>.*) --->");
            Match match = fullMid.Match(messageWithoutNewline);
            // Groups[1] is the named "message" group, since it is the pattern's only group. The
            // new exception carries only that text.
            return match.Success ? new Exception(match.Groups[1].Value) : e;
        }

        // Read one block from the local file each loop, and send the block to server via a method.
        private string UploadFileInternal(string file)
        {
            // Each round reads up to 32768 bytes. A full block is sent as the buffer itself, and a
            // shorter one is copied into an array of exactly its length. For a 70000-byte file the
            // chunks are 32768, 32768 and 4464 bytes. The key starts as null and each call's
            // returned key is passed into the next call, which chains the chunks together. The
            // last key returned is the result.
            var buffer = new byte[BLOCK_SIZE];
            string uploadedKey = null;
            using (var fs = File.OpenRead(file))
            {
                bool isFinished = false;
                // Reads go through the adaptor rather than the FileStream directly, which ties
                // this upload to the adaptor that CancelImport acts on.
                _streamAdaptor.SetStream(fs);
                while (!isFinished)
                {
                    int numRead = _streamAdaptor.Read(buffer, 0, BLOCK_SIZE);
                    if (numRead == BLOCK_SIZE)
                    {
                        uploadedKey = _webAccessService.UploadFileChunk(_repository, uploadedKey, buffer);
                    }
                    else
                    {
                        // An empty file still makes one call, with a zero-length chunk. Position
                        // and Length are then both 0, so the loop stops after one round.
                        var subBuffer = new byte[numRead];
                        for (int i = 0; i < numRead; ++i)
                        {
                            subBuffer[i] = buffer[i];
                        }
                        uploadedKey = _webAccessService.UploadFileChunk(_repository, uploadedKey, subBuffer);
                    }
                    isFinished = _streamAdaptor.Position == _streamAdaptor.Length;//This is the same as when the stream position is the same as the stream length.
                }
                _streamAdaptor.Flush();
            }
            return uploadedKey;
        }

        /// <summary>
        /// Works the same as the file overload, but it reads from the caller's stream starting at
        /// its current position. The stream is left open because the caller still owns it.
        /// </summary>
        private string UploadFileInternal(Stream fs)
        {
            _streamAdaptor.SetStream(fs);
            var buffer = new byte[BLOCK_SIZE];
            string uploadedKey = null;
            bool isFinished = false;
            while (!isFinished)
            {
                int numRead = _streamAdaptor.Read(buffer, 0, BLOCK_SIZE);
                if (numRead == BLOCK_SIZE)
                {
                    uploadedKey = _webAccessService.UploadFileChunk(_repository, uploadedKey, buffer);
                }
                else
                {
                    var subBuffer = new byte[numRead];
                    for (int i = 0; i < numRead; ++i)
                    {
                        subBuffer[i] = buffer[i];
                    }
                    uploadedKey = _webAccessService.UploadFileChunk(_repository, uploadedKey, subBuffer);
                }
                // The loop ends only when the position reaches the length, so reading must keep
                // moving the position forward to reach that point.
                isFinished = _streamAdaptor.Position == _streamAdaptor.Length;//This is the same as when the stream position is the same as the stream length.
            }
            _streamAdaptor.Flush();
            return uploadedKey;
        }

        /// <summary>
        /// check the input feature permission is available or not in the user's logininfo.
        /// </summary>
        /// <param name="feature">The input feature permission needed to be checked.</param>
        /// <returns>True if the feature is available; false if the feature is unavailable or the login info is null.</returns>
        public bool HasFeatureRight(FeatureRights feature)
        {
            // No login means no rights.
            if (_loginInfo == null)
            {
                return false;
            }
            // A UserFeatureRightsInt of 0 means the rights are checked as FeatureRights flags. Any
            // other value is read as a bit mask in the RAFeatureRights layout.
            if (_loginInfo.UserFeatureRightsInt == 0)
            {
                // The All and AllTagFeatureRights values on both sides are widened before the mask
                // test. A request for All becomes int.MaxValue, so only a user with every bit set
                // passes. AllTagFeatureRights becomes Export|Print = 4|8 = 12.
                if (feature == FeatureRights.All)
                {
                    feature = (FeatureRights)(int.MaxValue);
                }
                else if (feature == FeatureRights.AllTagFeatureRights)
                {
                    feature = (FeatureRights.Export | FeatureRights.Print);
                }
                // This branch changes the stored LoginInfo in place. A user whose rights equal All
                // is rewritten to int.MaxValue, after which every request passes. For example, a
                // user holding 12 who asks for AllTagFeatureRights passes, since 12 & 12 == 12.
                if (_loginInfo.UserFeatureRights == FeatureRights.All)
                {
                    _loginInfo.UserFeatureRights = (FeatureRights)(int.MaxValue);
                }
                else if (_loginInfo.UserFeatureRights == FeatureRights.AllTagFeatureRights)
                {
                    _loginInfo.UserFeatureRights = (FeatureRights.Export | FeatureRights.Print);
                }
                // Every requested bit must be present, not just one of them. Asking for
                // Print|Delete = 40 when the user has 8 fails, because 8 & 40 = 8.
                return ((_loginInfo.UserFeatureRights & feature) == feature);
            }
            else
                {
                var userFeatureRight = _loginInfo.UserFeatureRightsInt;
                // The request is first translated into the RAFeatureRights bit layout, so that it
                // can be tested against the integer mask.
                var feaureRight = ConvertFromFeaturenRights(feature);
                // For Edit, FeatureRights 2048 becomes 1 << 10 = 1024. A user mask of 1028 passes,
                // because 1028 & 1024 == 1024.
                return ((userFeatureRight & (int)feaureRight) == (int)feaureRight);
            }
        }

        /// <summary>
        /// A second bit layout, one position lower than FeatureRights. Scan is 1 here and 2 there,
        /// and Print is 4 here and 8 there. ApplyWatermarks sits apart at bit 29. All is
        /// int.MaxValue, so it includes every other flag.
        /// </summary>
        private enum RAFeatureRights
        {
            None = 0,
            Scan = 1 << 0,
            Export = 1 << 1,
            Print = 1 << 2,
            AllTagFeatureRights = 1 << 1 | 1 << 2,
            Search = 1 << 3,
            Delete = 1 << 4,
            Import = 1 << 5,
            AddTemplate = 1 << 6,
            AddVolume = 1 << 7,
            Move = 1 << 8,
            Process = 1 << 9,
            Edit = 1 << 10,
            AssignTemplate = 1 << 11,
            Migrate = 1 << 12,
            GetInformation = 1 << 13,
            ApplyWatermarks = 1 << 29,
            All = int.MaxValue
        }
        /// <summary>
        /// Tests each FeatureRights flag in turn and ORs in the matching RAFeatureRights value, so
        /// a request with several flags keeps all of them. A request that contains All turns into
        /// int.MaxValue whatever else it holds.
        /// </summary>
        private RAFeatureRights ConvertFromFeaturenRights(FeatureRights feature)
        {
            RAFeatureRights raFeature = RAFeatureRights.None;
            if ((feature & FeatureRights.AddTemplate) == FeatureRights.AddTemplate)
            {
                raFeature = raFeature | RAFeatureRights.AddTemplate;
            }
            if ((feature & FeatureRights.AddVolume) == FeatureRights.AddVolume)
            {
                raFeature = raFeature | RAFeatureRights.AddVolume;
            }
            if ((feature & FeatureRights.All) == FeatureRights.All)
            {
                raFeature = raFeature | RAFeatureRights.All;
            }
            if ((feature & FeatureRights.AllTagFeatureRights) == FeatureRights.AllTagFeatureRights)
            {
                raFeature = raFeature | RAFeatureRights.AllTagFeatureRights;
            }
            if ((feature & FeatureRights.ApplyWatermarks) == FeatureRights.ApplyWatermarks)
            {
                raFeature = raFeature | RAFeatureRights.ApplyWatermarks;
            }
            if ((feature & FeatureRights.AssignTemplate) == FeatureRights.AssignTemplate)
            {
                raFeature = raFeature | RAFeatureRights.AssignTemplate;
            }
            if ((feature & FeatureRights.Delete) == FeatureRights.Delete)
            {
                raFeature = raFeature | RAFeatureRights.Delete;
            }
            if ((feature & FeatureRights.Edit) == FeatureRights.Edit)
            {
                raFeature = raFeature | RAFeatureRights.Edit;
            }
            if ((feature & FeatureRights.Export) == FeatureRights.Export)
            {
                raFeature = raFeature | RAFeatureRights.Export;
            }
            if ((feature & FeatureRights.GetInformation) == FeatureRights.GetInformation)
            {
                raFeature = raFeature | RAFeatureRights.GetInformation;
            }
            if ((feature & FeatureRights.Import) == FeatureRights.Import)
            {
                raFeature = raFeature | RAFeatureRights.Import;
            }
            if ((feature & FeatureRights.Migrate) == FeatureRights.Migrate)
            {
                raFeature = raFeature | RAFeatureRights.Migrate;
            }
            if ((feature & FeatureRights.Move) == FeatureRights.Move)
            {
                raFeature = raFeature | RAFeatureRights.Move;
            }
            // FeatureRights.None is 1, so this test is true for any odd value.
            // RAFeatureRights.None is 0, though, so ORing it in changes nothing.
            if ((feature & FeatureRights.None) == FeatureRights.None)
            {
                raFeature = raFeature | RAFeatureRights.None;
            }
            if ((feature & FeatureRights.Print) == FeatureRights.Print)
            {
                raFeature = raFeature | RAFeatureRights.Print;
            }
            if ((feature & FeatureRights.Process) == FeatureRights.Process)
            {
                raFeature = raFeature | RAFeatureRights.Process;
            }
            if ((feature & FeatureRights.Scan) == FeatureRights.Scan)
            {
                raFeature = raFeature | RAFeatureRights.Scan;
            }
            if ((feature & FeatureRights.Search) == FeatureRights.Search)
            {
                raFeature = raFeature | RAFeatureRights.Search;
            }

            return raFeature;
        }
    }

    /// <summary>
    /// Thin subclass of the connector proxy. It copies the connection settings from the owning
    /// client when it is constructed, so changes made to the client later do not reach an existing
    /// proxy.
    /// </summary>
    internal class WebAccessService : ConnectorIntegrationService
    {
        internal WebAccessService(WebAccessClientLib conn)
        {
            Url = conn.WebServiceUrl;
            RequestEncoding = conn.Encoding;
            // Shares the client's cookie container, which lets the session from Login carry over
            // to later calls.
            CookieContainer = conn.Cookies;
            // Reads the static timeout, which the client constructor sets just before creating
            // this proxy.
            Timeout = WebAccessClientLib.RequestTimeout;
            PreAuthenticate = true;
            // The process's default credentials are sent with requests as well as the cookies.
            UseDefaultCredentials = true;
        }
    }
}
