// Stand-in for the maker's web-access server: its operations, done through the repository-access stand-in over RepositoryStore.
namespace Obnevio.WebAccessServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Obnevio.DocumentServices;
    using Obnevio.RepositoryAccess;
    using Obnevio.WebAccess.ClientLib.WebAccess;
    using WAFeatureRights = Obnevio.WebAccess.ClientLib.WebAccess.FeatureRights;

    /// <summary>A signed-in user: the repository session and the files uploaded but not yet imported.</summary>
    internal class SignedIn
    {
        public Session Session;
        public Dictionary<string, MemoryStream> Uploads = new Dictionary<string, MemoryStream>();
    }

    /// <summary>
    /// One handler per operation, named and typed as in ConnectorIntegrationService. Templates,
    /// fields and volumes are numbered from 1 in store order; an id of 0 or less means none (the
    /// default volume, no template). Entry types go out as 0 folder, 2 document, 3 shortcut (1 is a
    /// record folder, which the store has not). The web-access rights of a user are the
    /// FeatureRights names in its attribute "[WebAccess]FeatureRights".
    /// </summary>
    public class Operations
    {
        public const string Version = "11.0.0.0";
        private readonly Dictionary<string, SignedIn> sessions;

        internal Operations(Dictionary<string, SignedIn> sessions, string token)
        {
            this.sessions = sessions;
            Token = token;
        }

        /// <summary>The sign-in cookie after the call.</summary>
        public string Token { get; private set; }

        /// <summary>The caller's sign-in (9011 when there is none) on this repository (9003 otherwise).</summary>
        private SignedIn Current(string repositoryName)
        {
            if (Token == null || !sessions.TryGetValue(Token, out SignedIn signedIn))
                throw new ObnevioRepositoryException(9011);
            if (!StoreData.Same(repositoryName, signedIn.Session.Repository.Name))
                throw new ObnevioRepositoryException(9003);
            return signedIn;
        }

        private Session S(string repositoryName) => Current(repositoryName).Session;

        private StoreData Load(string repositoryName)
        {
            S(repositoryName);
            return RepositoryStore.Load();
        }

        private static T ById<T>(List<T> items, int id, int error) => id > 0 && id <= items.Count ? items[id - 1] : throw new ObnevioRepositoryException(error);

        public string GetWebAccessVersion() => Version;

        public LoginInfo Login(string repositoryName, string userName, string password, string connectorVersion)
        {
            var session = new Session { ApplicationName = "Web Access" };
            var registration = new RepositoryRegistration("localhost", repositoryName, 0, 0);
            // No user name: Windows sign-in, as the account the server runs as.
            if (string.IsNullOrEmpty(userName))
                session.LogIn(registration);
            else
                session.LogIn(userName, password, registration);
            Logout();
            sessions[Token = Guid.NewGuid().ToString("N")] = new SignedIn { Session = session };
            StoreAttribute rights = RepositoryStore.Load().User(session.UserName).Attributes.Find(a => a.Key == "[WebAccess]FeatureRights");
            return new LoginInfo
            {
                WAVersion = Version,
                UserFeatureRights = (WAFeatureRights)Enum.Parse(typeof(WAFeatureRights), string.Join(",", (rights?.Value ?? "None").Split((char[])null, StringSplitOptions.RemoveEmptyEntries)))
            };
        }

        public void Logout()
        {
            if (Token != null && sessions.TryGetValue(Token, out SignedIn signedIn))
                signedIn.Session.Dispose();
            sessions.Remove(Token ?? "");
            Token = null;
        }

        public LFServerInfo GetLFServerInfo(string repositoryName) => new LFServerInfo { serverName = Load(repositoryName).Server, serverVersion = Version };

        public WATemplateInfo[] GetAllTemplates(string repositoryName) =>
            Load(repositoryName).Templates.Select((t, i) => new WATemplateInfo { id = i + 1, name = t.Name }).ToArray();

        public TemplateDefinition GetTemplateDefinition(string repositoryName, int templateId)
        {
            TemplateInfo template = Template.GetInfo(ById(Load(repositoryName).Templates, templateId, 9015).Name, S(repositoryName));
            return new TemplateDefinition { id = templateId, name = template.Name, fields = template.Fields.Select(Definition).ToArray() };
        }

        public FieldDefinition[] GetAllFieldDefinitions(string repositoryName) => Load(repositoryName).Fields.Select(Definition).ToArray();

        public FieldDefinition[] GetFieldDefinitions(string repositoryName, int[] fieldIds)
        {
            StoreData data = Load(repositoryName);
            return fieldIds.Select(id => Definition(ById(data.Fields, id, 9016))).ToArray();
        }

        public FieldDefinition[] GetFieldDefinitionsByName(string repositoryName, string[] fieldNames)
        {
            StoreData data = Load(repositoryName);
            return fieldNames.Select(name => Definition(data.Field(name) ?? throw new ObnevioRepositoryException(9016))).ToArray();
        }

        private static FieldDefinition Definition(FieldInfo field) => new FieldDefinition
        {
            name = field.Name, type = (int)field.FieldType, size = field.Length, required = field.IsRequired, multiValue = field.IsMultiValue,
            defaultValue = field.DefaultText, regex = field.Constraint, regexErrorMsg = field.ConstraintError
        };

        public WAVolumeInfo[] GetVolumes(string repositoryName) =>
            Load(repositoryName).Volumes.Select((v, i) => new WAVolumeInfo { id = i + 1, name = v.Name }).ToArray();

        public ConnectorLocalizedName[] GetAllTemplateLocalizedNames(string repositoryName) => Localized(Load(repositoryName).Templates);

        public ConnectorLocalizedName[] GetAllFieldLocalizedNames(string repositoryName) => Localized(Load(repositoryName).Fields);

        public ConnectorLocalizedName[] GetAllTagLocalizedNames(string repositoryName) => Localized(Load(repositoryName).Tags);

        private static ConnectorLocalizedName[] Localized(IEnumerable<LocalizedItem> items) => items.Select(item => new ConnectorLocalizedName
        {
            PrimaryName = item.Name,
            LocalizedMapping = item.Names.Select(n => new ConnectorLocalizedMapping { Language = n.Culture, Value = n.Text }).ToArray()
        }).ToArray();

        public ConnectorSearchResult[] GetConnectorSearchResults(string repositoryName, string searchCommand) =>
            Find(S(repositoryName), searchCommand).Select(h => new ConnectorSearchResult { id = (int)h[0], name = (string)h[1], templateName = (string)h[2], path = (string)h[3] }).ToArray();

        /// <summary>The requested columns among Id, DisplayName, TemplateName, Path and EntryType (by name, case aside).</summary>
        public ConnectorSearchResultEx GetConnectorSearchResultsEx(string repositoryName, ConnectorSearchParams searchParams)
        {
            var columns = new List<string> { "Id", "DisplayName", "TemplateName", "Path", "EntryType" };
            string[] wanted = (searchParams.systemColumns ?? new string[0]).Where(c => columns.Any(k => StoreData.Same(k, c))).ToArray();
            return new ConnectorSearchResultEx
            {
                rowData = Find(S(repositoryName), searchParams.searchCommand).Select(h => new ConnectorSearchResultRow
                {
                    systemColumns = wanted.Select(c => new ConnectorSearchResultDatum { ColumnName = c, ColumnValue = h[columns.FindIndex(k => StoreData.Same(k, c))] }).ToArray()
                }).ToArray()
            };
        }

        /// <summary>The hits, best first, as id, name, template, path and web-access entry type.</summary>
        private static List<object[]> Find(Session session, string query)
        {
            using (var search = new Search(session, query))
            {
                int error = search.BeginRun(true).ErrorCode;
                if (error != 0)
                    throw new ObnevioRepositoryException(error);
                using (SearchResultListing listing = search.GetResultListing(new SearchListingSettings()))
                    return Enumerable.Range(1, listing.RowCount).Select(r => new object[]
                    {
                        listing.GetDatum(r, SystemColumn.EntryId), listing.GetDatum(r, SystemColumn.Name), listing.GetDatum(r, SystemColumn.TemplateName),
                        listing.GetDatum(r, SystemColumn.FullPath), (EntryType)listing.GetDatum(r, SystemColumn.EntryType) == EntryType.Folder ? 0 : (int)listing.GetDatum(r, SystemColumn.EntryType) + 1
                    }).ToList();
            }
        }

        public int CreateDocument(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues) =>
            Create(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, null);

        public int ImportImages(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, byte[] pageData) =>
            Create(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, e => e.Pages.Add(new StorePage { Image = pageData }));

        public int ImportUploadedImages(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string fileToken) =>
            ImportImages(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, Take(repositoryName, fileToken));

        /// <summary>The text (UTF-8 unless a byte-order mark tells otherwise) becomes the text of one page.</summary>
        public int ImportText(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, byte[] pageData) =>
            Create(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, e => e.Pages.Add(new StorePage { Text = new StreamReader(new MemoryStream(pageData)).ReadToEnd() }));

        public int ImportUploadedText(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string fileToken) =>
            ImportText(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, Take(repositoryName, fileToken));

        public int ImportEdoc(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string mimeType, byte[] edocData) =>
            Create(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, e =>
            {
                e.ElectronicFile = edocData;
                e.FileType = mimeType;
            });

        public int ImportUploadedEdoc(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string mimeType, string fileToken) =>
            ImportEdoc(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, mimeType, Take(repositoryName, fileToken));

        /// <summary>
        /// The PDF is kept as the electronic file and each of its pages becomes a page with its text;
        /// an encrypted PDF without its password is refused ("Password needed", "Invalid password").
        /// </summary>
        public int ImportPdf(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, byte[] edocData, string pdfPassword)
        {
            List<StorePage> pages = DocumentImporter.PdfPages(edocData, pdfPassword);
            return Create(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, e =>
            {
                e.ElectronicFile = edocData;
                e.FileType = "application/pdf";
                e.Pages.AddRange(pages);
            });
        }

        public int ImportUploadedPdf(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string uploadedFile, string pdfPassword) =>
            ImportPdf(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, Take(repositoryName, uploadedFile), pdfPassword);

        /// <summary>
        /// Creates the document (a taken name gets " (2)"...) in the folder at path, creating missing
        /// folders when asked (9001 otherwise), sets its template and field values and then its
        /// content. A failure after the document was made removes it again.
        /// </summary>
        private int Create(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, Action<StoreEntry> content)
        {
            Session session = S(repositoryName);
            StoreData data = RepositoryStore.Load();
            string volume = volumeId > 0 ? ById(data.Volumes, volumeId, 9001).Name : null;
            string template = templateId > 0 ? ById(data.Templates, templateId, 9015).Name : null;
            FolderInfo folder = Folder.GetFolderInfo("\\", session);
            foreach (string part in (path ?? "").Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    folder = Folder.GetFolderInfo(folder, part, session);
                }
                catch (ObnevioRepositoryException e) when (e.ErrorCode == 9001 && createPath)
                {
                    var created = new FolderInfo(session);
                    created.Create(folder, part, EntryNameOption.GenerateUniqueNameOrError);
                    folder = created;
                }
            }
            var document = new DocumentInfo(session);
            document.Create(folder, name, volume, EntryNameOption.GenerateUniqueNameAndAlias);
            try
            {
                var values = new FieldValueCollection();
                foreach (WAFieldValue value in fieldValues ?? new WAFieldValue[0])
                    values.Add(value.fieldName, Value(value.fieldValue));
                if (template != null)
                    document.SetTemplate(template, values, false);
                else
                    document.SetFieldValues(values);
                document.Save();
                if (content != null)
                    RepositoryStore.Update(d =>
                    {
                        content(d.Entry(document.Id));
                        return document.Id;
                    });
                return document.Id;
            }
            catch
            {
                document.Delete();
                document.Save();
                throw;
            }
        }

        /// <summary>One value as itself, several as object[], none as null (which clears the field).</summary>
        private static object Value(object[] values) => values == null || values.Length == 0 ? null : values.Length == 1 ? values[0] : values;

        /// <summary>A new upload takes a null token and gives one; later chunks append to it (9001 for an unknown token).</summary>
        public string UploadFileChunk(string repositoryName, string fileToken, byte[] fileData)
        {
            SignedIn signedIn = Current(repositoryName);
            if (fileToken == null)
                signedIn.Uploads[fileToken = Guid.NewGuid().ToString("N")] = new MemoryStream();
            if (!signedIn.Uploads.TryGetValue(fileToken, out MemoryStream file))
                throw new ObnevioRepositoryException(9001);
            file.Write(fileData ?? new byte[0], 0, fileData?.Length ?? 0);
            return fileToken;
        }

        public string UploadFile(string repositoryName, byte[] fileData) => UploadFileChunk(repositoryName, null, fileData);

        public bool RemoveUploadedFile(string repositoryName, string fileToken) => Current(repositoryName).Uploads.Remove(fileToken ?? "");

        private byte[] Take(string repositoryName, string fileToken)
        {
            SignedIn signedIn = Current(repositoryName);
            if (fileToken == null || !signedIn.Uploads.TryGetValue(fileToken, out MemoryStream file))
                throw new ObnevioRepositoryException(9001);
            signedIn.Uploads.Remove(fileToken);
            return file.ToArray();
        }

        /// <summary>
        /// On each entry: keeps, removes or assigns (templateId) the template, then sets each
        /// updated field (no value clears it); the other values stay.
        /// </summary>
        public void ApplyTemplateAndFieldChanges(string repositoryName, int[] entryIds, TemplateOperation templateOp, int templateId, WAFieldValueUpdate[] fieldUpdates)
        {
            Session session = S(repositoryName);
            string template = templateOp == TemplateOperation.AssignTemplate ? ById(RepositoryStore.Load().Templates, templateId, 9015).Name : null;
            foreach (int id in entryIds ?? new int[0])
            {
                using (EntryInfo entry = Entry.GetEntryInfo(id, session))
                {
                    FieldValueCollection values = entry.GetFieldValues();
                    foreach (WAFieldValueUpdate update in fieldUpdates ?? new WAFieldValueUpdate[0])
                        values.Add(update.fieldName, Value(update.fieldValue));
                    if (templateOp == TemplateOperation.RemoveTemplate)
                        entry.RemoveTemplate();
                    if (template != null)
                        entry.SetTemplate(template, values, false);
                    else
                        entry.SetFieldValues(values);
                    entry.Save();
                }
            }
        }

        /// <summary>The processes the user may start, without the disabled or retired ones (Flags 1, 2).</summary>
        private static IEnumerable<BusinessProcessInfo> Startable(Session session) => BusinessProcess.EnumAll(session).Where(p => (p.Flags & 3) == 0);

        public BPInfo[] GetAllBusinessProcesses(string repositoryName) =>
            Startable(S(repositoryName)).Select(p => new BPInfo { id = p.Id, name = p.Name }).ToArray();

        /// <summary>Records a start of the process on each entry that exists; 9507 when the user may not start it.</summary>
        public StartBusinessProcessResult[] StartBusinessProcess(string repositoryName, int[] entryIds, int businessProcessId)
        {
            Session session = S(repositoryName);
            BusinessProcessInfo process = Startable(session).FirstOrDefault(p => p.Id == businessProcessId) ?? throw new ObnevioRepositoryException(9507);
            return RepositoryStore.Update(d => (entryIds ?? new int[0]).Select(id =>
            {
                if (d.Entry(id) == null)
                    return new StartBusinessProcessResult { entryId = id, errorMessage = new ObnevioRepositoryException(9001).Message };
                d.ProcessStarts.Add(new StoreProcessStart { Process = process.Id, Entry = id, User = session.UserName, Time = DateTime.Now });
                return new StartBusinessProcessResult { entryId = id, success = true };
            }).ToArray());
        }
    }
}
