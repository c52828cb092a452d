/*
 * Imports a local file or a stream as a new repository entry through a WebAccess client.
 * ImportEntry sorts the source into Image, Text, Electronic or Briefcase by its extension, and for
 * image extensions by whether the imaging SDK can open it. It then builds the entry name and
 * target folder by substituting flow-context tokens into step attributes, checks their lengths,
 * and builds field values from the step definition against the server's field definitions. Finally
 * it calls the import method that matches the document type. InitializeSettings resolves the
 * volume, template, folder pattern and name pattern on the first call and caches them on the
 * instance for every later call. The import calls report no progress, so a timer-driven
 * ProgressHandler raises estimated progress through ReportPercent while a call runs.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.Imaging;
using Obnevio.RepositoryAccess;
using Obnevio.WebAccess.ClientLib.WebAccess;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;

namespace Obnevio.Connector.Service
{
    internal class ImportDocToWA
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ImportDocToWA");

        /// <summary>
        /// Context tokens that this class sets before substitution, so the name and folder patterns
        /// can refer to the source file's base name and its full path.
        /// </summary>
        private const string OriginalNameToken = "%(FileName)";
        private const string OriginalPathToken = "%(FilePath)";
        /// <summary>
        /// Extensions treated as image candidates by GetDocumentType; each gets a leading dot and
        /// is compared against the lowercased source extension.
        /// </summary>
        private const string ImportConversionList = "tif,tiff,bmp,pcx,jpg,jpeg,txt,gif,png";

        /// <summary>
        /// Forwarded to a fresh ProgressHandler on every import; the handler copies the subscribers
        /// present at that moment, so later subscriptions miss an import already running.
        /// </summary>
        public event EventHandler<ImportEventArgs> ReportPercent;
        /// <summary>
        /// Consulted only when a PDF import fails with a password message; when it is null, that
        /// failure is rethrown to the caller.
        /// </summary>
        public IPDFPasswordProvider PDFPasswordProvider { get; set; }

        /// <summary>
        /// Set by InitializeSettings and never cleared, so the four fields below keep the values
        /// from the first step definition this instance saw.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Stays -1 when the configured volume name matches no volume on the server; the same holds
        /// for the template id.
        /// </summary>
        private int _volumeId;
        private int _templateId;
        private string _lfPath;
        private string _lfFileName;


        public ImportDocToWA()
        {
            _initialized = false;
        }

        /// <summary>
        /// Return MimeType based on the extension from fileName. 
        /// </summary>
        /// <param name="fileName">fullpath/fileName of a electronic document</param>
        /// <returns>MimeType, otherwise return "application/unknown"</returns>
        internal static string GetMimeType(string fileName)
        {
            var mimeType = "application/unknown";
            var ext = System.IO.Path.GetExtension(fileName).ToLower();
            using (var regKey = Registry.ClassesRoot.OpenSubKey(ext))
            {
                if (null != regKey && null != regKey.GetValue("Content Type"))
                    mimeType = regKey.GetValue("Content Type").ToString();
            }
            return mimeType;
        }

        /// <summary>
        /// Classifies a file as "Image", "Text", "Briefcase" or "Electronic". For example,
        /// "scan.TIF" that decodes gives Image, and "notes.txt" that fails to decode gives Text. A
        /// listed extension whose file does not exist gives Image, "report.docx" gives Electronic,
        /// and a name with no extension gives Electronic.
        /// </summary>
        internal static string GetDocumentType(string fullPath)
        {
            var typeArray = ImportConversionList;
            var extension = System.IO.Path.GetExtension(fullPath);

            if (string.IsNullOrEmpty(extension))
                return "Electronic";

            extension = extension.ToLower();
            if (extension.Equals(".lfb"))
                return "Briefcase";

            var exts = typeArray.Split(new[] { ',' });
            foreach (var ext in exts)
            {
                var str = "." + ext.ToLower();
                if (extension.Equals(str))
                {
                    if (System.IO.File.Exists(fullPath))
                    {
                        try
                        {
                            // Constructing the bitmap acts as a probe: if the SDK throws while
                            // reading the stream, the file is classified as Text. Text files from
                            // the list are sorted by this same probe.
                            using (var stream = System.IO.File.OpenRead(fullPath))
                            {
                                // check if the file is a real image using imaging sdk
                                new LfiWriteableBitmap(stream);
                                return "Image";
                            }
                        }
                        catch (Exception)
                        {
                            return "Text";
                        }
                    }
                    return "Image";
                }
            }
            return "Electronic";
        }

        /// <summary>
        /// Sets the %(FileName) token, substitutes tokens into the name pattern and, for Electronic
        /// documents only, appends the source extension unless the name already ends with it. For
        /// example, pattern "%(FileName)" on "C:\in\report.pdf" gives "report.pdf", while
        /// "%(FileName).PDF" stays "report.PDF" because the comparison ignores case. A name like
        /// "v1.2 draft" ends in ".2 draft", so it becomes "v1.2 draft.pdf".
        /// </summary>
        private string UpdateEntryName(FlowContext context, string fullPath, string docNameInProfile, string extType)
        {
            string finalName;
            string originalExtName = System.IO.Path.GetExtension(fullPath);
            string originalName = System.IO.Path.GetFileNameWithoutExtension(fullPath);

            var originalNameTokenValue = new CALDADORTokenValue()
            {
                Name = OriginalNameToken,
                Type = CALDADORTokenType.String,
            };
            originalNameTokenValue.Value.Add(originalName);
            context.AddOrUpdateToken(OriginalNameToken, originalNameTokenValue);

            var tu = new TokenUtility(context, false);
            finalName = tu.SubstituteTokens(docNameInProfile, true);
            // Backslashes in the substituted name become forward slashes, so the name carries none
            // of the backslash separators used in the folder part.
            finalName = finalName.Replace('\\', '/');

            if (extType == "Electronic")
            {
                int pos = finalName.LastIndexOf('.');
                if (pos == -1)
                {
                    finalName = $"{finalName}{originalExtName}";
                }
                else
                {
                    string additionalExt = finalName.Substring(pos);
                    if (string.Compare(originalExtName, additionalExt, true) != 0)
                    {
                        finalName = $"{finalName}{originalExtName}";
                    }
                }
            }

            return finalName;
        }

        public int ImportEntry(WebAccessClientLib waService, string repository, string parsedSourceFile, CALDADORStepDef stepDef, FlowContext context)
        {
            // Resolves and caches the step settings on the first call; later calls reuse them even
            // when stepDef differs.
            InitializeSettings(stepDef, waService, repository);

            int entryId = -1;
            string docType = GetDocumentType(parsedSourceFile);
            string importName = UpdateEntryName(context, parsedSourceFile, _lfFileName, docType);

            // Both checks run on the name after token substitution, so a pattern that substitutes
            // to nothing fails here.
            if (string.IsNullOrEmpty(importName))
            {
                throw new CALDADORServiceException(CALDADORError.ImportNameMissing);
            }
            else if (importName.Length > LFSpecifications.EntryNameMaximumLength)
            {
                throw new CALDADORServiceException(CALDADORError.ImportNameTooLong);
            }

            // The name token is set again with the same base name, and the path token is added
            // with forward slashes, so the folder pattern below can use both.
            var originalNameTokenValue = new CALDADORTokenValue()
            {
                Name = OriginalNameToken,
                Type = CALDADORTokenType.String,
            };
            originalNameTokenValue.Value.Add(System.IO.Path.GetFileNameWithoutExtension(parsedSourceFile));
            context.AddOrUpdateToken(OriginalNameToken, originalNameTokenValue);


            var originalPathTokenValue = new CALDADORTokenValue()
            {
                Name = OriginalPathToken,
                Type = CALDADORTokenType.String,
            };
            originalPathTokenValue.Value.Add(parsedSourceFile.Replace('\\', '/'));
            context.AddOrUpdateToken(OriginalPathToken, originalPathTokenValue);

            var tu = new TokenUtility(context, false);
            string importFolder = tu.SubstituteTokens(_lfPath, true);
            // Trailing spaces before the closing separator are removed and runs of trailing
            // backslashes collapse to one. For example, "\Docs \" becomes "\Docs\", "\A\\\"
            // becomes "\A\", and "\Docs  " becomes "\Docs".
            if (importFolder.EndsWith("\\"))
            {
                importFolder = importFolder.TrimEnd('\\').TrimEnd(' ') + '\\';
            }
            else
            {
                importFolder = importFolder.TrimEnd(' ');
            }
            // Joined only for the length check; importFolder and importName are passed to the
            // server separately, so a folder without a trailing backslash does not change the
            // import target.
            string fullPath = importFolder + importName;

            if (fullPath.Length > LFSpecifications.EntryFullPathMaximumLength)
            {
                throw new CALDADORServiceException(CALDADORError.ImportFullPathTooLong);
            }

            var allFields = waService.GetAllFieldDefinitions();
            var fieldValuesInitializer = new FieldValuesInitializer();
            // Supplies field metadata to the initializer by a case-insensitive name match against
            // the definitions fetched once above. Any field the step names that the server lacks
            // raises ImportFieldNameNotExisted.
            fieldValuesInitializer.OnRetrieveFieldInfo += (fieldName) => {
                var loc = new LocalizedStringWAProvider(waService);
                foreach (FieldDefinition field in allFields)
                {
                    if (string.Compare(field.name, fieldName, true) == 0)
                    {
                        return new FieldValuesInitializer.LFFieldInfo()
                        {
                            FieldName = fieldName,
                            LocalizedName = loc.GetFieldLocalizedName(fieldName),
                            Constraint = field.regex,
                            ConstraintError = field.regexErrorMsg,
                            DefaultValue = field.defaultValue,
                            IsMultiValue = field.multiValue,
                            IsRequired = field.required,
                            Length = field.size,
                            Type = field.type
                        };
                    }
                }
                throw new CALDADORServiceException(CALDADORError.ImportFieldNameNotExisted, (Exception)null, fieldName);
            };
            var fv = fieldValuesInitializer.Run(context, tu, stepDef, null, new Dictionary<string, int>(), true);
            var waFVList = new List<WAFieldValue>();
            // Converts each value to the object array the client expects. An array such as
            // string[] {"a","b"} is copied element by element into object[] {"a","b"}, and a
            // scalar or null is wrapped as a one-element array.
            foreach (KeyValuePair<string, object> item in fv)
            {
                if (item.Value != null && item.Value.GetType().IsArray)
                {
                    var objArr = new object[((Array)item.Value).Length];
                    Array.Copy((Array)item.Value, objArr, objArr.Length);
                    waFVList.Add(new WAFieldValue() { fieldName = item.Key, fieldValue = objArr });
                }
                else
                {
                    waFVList.Add(new WAFieldValue() { fieldName = item.Key, fieldValue = new object[] { item.Value } });
                }
            }
            var fieldValues = waFVList.ToArray();

            // The source file's existence is checked only after field values are built, so field
            // errors are raised before a missing-source error.
            if (System.IO.File.Exists(parsedSourceFile))
            {
                // Progress is estimated against the file size in bytes; disposing the handler
                // stops its timer when the import returns or throws.
                using (var handler = new ProgressHandler(new FileInfo(parsedSourceFile).Length))
                {
                    if (ReportPercent != null)
                        handler.ReportPercent += ReportPercent;
                    handler.Start();


                    // A "Briefcase" type matches no branch, so nothing is imported and the method
                    // returns -1.
                    if (docType == "Image")
                        entryId = waService.ImportImages(importName, importFolder, true, _volumeId, _templateId, fieldValues, parsedSourceFile);
                    else if (docType == "Text")
                        entryId = waService.ImportText(importName, importFolder, true, _volumeId, _templateId, fieldValues, parsedSourceFile);
                    else if (docType == "Electronic")
                    {
                        if (System.IO.Path.GetExtension(parsedSourceFile).Equals(".pdf", StringComparison.InvariantCultureIgnoreCase))
                        {

                            // The first attempt passes no password; each password failure that the
                            // provider answers causes another attempt with the newly supplied
                            // password.
                            bool bRetry = true;
                            System.Security.SecureString pword = null;

                            while (bRetry)
                            {
                                try
                                {
                                    entryId = waService.ImportPdf(importName, importFolder, true, _volumeId, _templateId, fieldValues, parsedSourceFile, StringUtils.GetStringFromSecureString(pword));
                                    handler.Start();
                                    bRetry = false;
                                }
                                catch (Exception ex)
                                {
                                    // The timer is stopped so no progress events fire while the
                                    // provider may be prompting for a password.
                                    handler.Stop();

                                    // Password failures are recognized only by these message
                                    // substrings; "Invalid password" tells the provider that the
                                    // last password was wrong.
                                    if (ex.Message.Contains("Password needed") || ex.Message.Contains("Invalid password") || ex.Message.Contains("Bad user password"))
                                    {
                                        var invalidPassword = false;
                                        if (ex.Message.Contains("Invalid password"))
                                        {
                                            invalidPassword = true;
                                        }
                                        if (PDFPasswordProvider != null)
                                        {
                                            var hasPW = PDFPasswordProvider.TryGetPassword(invalidPassword, out pword, out var storePassword);

                                            // A false result ends the loop by throwing a generic
                                            // exception, which replaces the original password
                                            // error.
                                            if (!hasPW)
                                            {
                                                log.Info("User cancelled importing pdf.");
                                                bRetry = false;
                                                throw new Exception("Import pdf file cancelled!");
                                            }
                                        }
                                        else
                                        {
                                            bRetry = false;
                                            // With no provider, the original exception is rethrown
                                            // with its stack trace intact.
                                            throw;
                                        }

                                    }
                                    else
                                    {
                                        bRetry = false;
                                        throw;
                                    }
                                }
                            }

                        }
                        else
                        {
                            // Non-PDF electronic documents are sent with the registry-derived MIME
                            // type, or "application/unknown" when the registry has none.
                            string mimeType = GetMimeType(parsedSourceFile);

                            entryId = waService.ImportEdoc(importName, importFolder, true, _volumeId, _templateId, fieldValues, mimeType, parsedSourceFile);
                        }
                    }
                }
            }
            else
            {
                throw new CALDADORServiceException(CALDADORError.ImportSourceNotExists, parsedSourceFile);
            }
            return entryId;
        }

        /// <summary>
        /// Imports a stream as an image entry, using entryName as given: no token substitution, no
        /// extension handling and no type detection. %(FileName) is set to the whole entryName
        /// including any extension, and %(FilePath) is not touched here. The folder trimming,
        /// length checks and field-value building repeat those of ImportEntry.
        /// </summary>
        public int ImportNewImageFromStream(WebAccessClientLib waService, string entryName, string repository, Stream sourceFileStream, CALDADORStepDef stepDef, FlowContext context)
        {
            InitializeSettings(stepDef, waService, repository);

            int entryId = -1;

            if (string.IsNullOrEmpty(entryName))
            {
                throw new CALDADORServiceException(CALDADORError.ImportNameMissing);
            }
            else if (entryName.Length > LFSpecifications.EntryNameMaximumLength)
            {
                throw new CALDADORServiceException(CALDADORError.ImportNameTooLong);
            }

            var originalNameTokenValue = new CALDADORTokenValue()
            {
                Name = OriginalNameToken,
                Type = CALDADORTokenType.String,
            };
            originalNameTokenValue.Value.Add(entryName);
            context.AddOrUpdateToken(OriginalNameToken, originalNameTokenValue);


            var tu = new TokenUtility(context, false);
            string importFolder = tu.SubstituteTokens(_lfPath, true);
            if (importFolder.EndsWith("\\"))
            {
                importFolder = importFolder.TrimEnd('\\').TrimEnd(' ') + '\\';
            }
            else
            {
                importFolder = importFolder.TrimEnd(' ');
            }
            string fullPath = importFolder + entryName;

            if (fullPath.Length > LFSpecifications.EntryFullPathMaximumLength)
            {
                throw new CALDADORServiceException(CALDADORError.ImportFullPathTooLong);
            }

            var allFields = waService.GetAllFieldDefinitions();
            var fieldValuesInitializer = new FieldValuesInitializer();
            fieldValuesInitializer.OnRetrieveFieldInfo += (fieldName) => {
                var loc = new LocalizedStringWAProvider(waService);
                foreach (FieldDefinition field in allFields)
                {
                    if (string.Compare(field.name, fieldName, true) == 0)
                    {
                        return new FieldValuesInitializer.LFFieldInfo()
                        {
                            FieldName = fieldName,
                            LocalizedName = loc.GetFieldLocalizedName(fieldName),
                            Constraint = field.regex,
                            ConstraintError = field.regexErrorMsg,
                            DefaultValue = field.defaultValue,
                            IsMultiValue = field.multiValue,
                            IsRequired = field.required,
                            Length = field.size,
                            Type = field.type
                        };
                    }
                }
                throw new CALDADORServiceException(CALDADORError.ImportFieldNameNotExisted, (Exception)null, fieldName);
            };
            var fv = fieldValuesInitializer.Run(context, tu, stepDef, null, new Dictionary<string, int>(), true);
            var waFVList = new List<WAFieldValue>();
            foreach (KeyValuePair<string, object> item in fv)
            {
                if (item.Value != null && item.Value.GetType().IsArray)
                {
                    var objArr = new object[((Array)item.Value).Length];
                    Array.Copy((Array)item.Value, objArr, objArr.Length);
                    waFVList.Add(new WAFieldValue() { fieldName = item.Key, fieldValue = objArr });
                }
                else
                {
                    waFVList.Add(new WAFieldValue() { fieldName = item.Key, fieldValue = new object[] { item.Value } });
                }
            }
            var fieldValues = waFVList.ToArray();

            // Progress is sized by the stream's Length, so the stream must support Length.
            using (var handler = new ProgressHandler(sourceFileStream.Length))
            {
                if (ReportPercent != null)
                {
                    handler.ReportPercent += ReportPercent;
                }
                handler.Start();
                entryId = waService.ImportImageFromStream(entryName, importFolder, true, _volumeId, _templateId, fieldValues, sourceFileStream);
            }

            return entryId;
        }


        /// <summary>
        /// Runs only on the first call. Missing attributes become empty strings, and the volume and
        /// template names resolve to ids by case-insensitive match, taking the first match or -1.
        /// The two server lookups therefore happen once per instance.
        /// </summary>
        private void InitializeSettings(CALDADORStepDef stepDef, WebAccessClientLib waService, string repository)
        {
            if (!_initialized)
            {
                var vol = stepDef.Attributes.Find(r => r.Name == BuiltInConstant.VolumeName);
                var volumeName = vol != null ? vol.Value : string.Empty;

                var temp = stepDef.Attributes.Find(r => r.Name == BuiltInConstant.LFTemplate);
                var templateName = temp != null ? temp.Value : string.Empty;

                var lfPath = stepDef.Attributes.Find(r => r.Name == BuiltInConstant.LFFolderPath);
                _lfPath = lfPath != null ? lfPath.Value : string.Empty;

                var name = stepDef.Attributes.Find(r => r.Name == BuiltInConstant.LFDocumentName);
                _lfFileName = name != null ? name.Value : string.Empty;

                var volumes = waService.GetVolumes();
                _volumeId = -1;
                foreach (var volume in volumes)
                {
                    if (string.Compare(volumeName, volume.name, true) == 0)
                    {
                        _volumeId = volume.id;
                        break;
                    }
                }

                var templates = waService.GetAllTemplates();
                _templateId = -1;
                foreach (var template in templates)
                {
                    if (string.Compare(templateName, template.name, true) == 0)
                    {
                        _templateId = template.id;
                        break;
                    }
                }

                _initialized = true;
            }
        }

        /// <summary>
        /// Simulates progress with a timer. Every Interval milliseconds it reports the current
        /// estimate and then adds Step bytes, and it stops reporting once the estimate reaches 80%
        /// of the total.
        /// </summary>
        private class ProgressHandler : IDisposable            // Progress Handler since import doc API does not provide progress
        {
            private const double Step = 56832;
            private const double Interval = 500;
            private double _completedSize;
            private double _totalSize;
            private Timer _timer;
            private const double ThresholdPercent = 0.8;

            public event EventHandler<ImportEventArgs> ReportPercent;

            public ProgressHandler(long totalSize)
            {
                _completedSize = 0;
                _totalSize = totalSize;
                _timer = new Timer(Interval);
                _timer.Elapsed += OnTimerTick;
            }

            /// <summary>
            /// For a 1,000,000-byte file the limit is 800,000. Reports carry 0, 56,832 and so on up
            /// to 795,648, which is 15 ticks over about 7.5 seconds; after that nothing more is
            /// raised. The estimate advances only while a subscriber exists, and it runs on the
            /// timer's thread.
            /// </summary>
            public void OnTimerTick(Object sender, ElapsedEventArgs e)
            {
                if (_completedSize < _totalSize * ThresholdPercent)
                {
                    if (ReportPercent != null)
                    {
                        var args = new ImportEventArgs(_completedSize, _totalSize);
                        ReportPercent(sender, args);
                        _completedSize += Step;
                    }
                }
            }

            public void Start()
            {
                if (_timer != null)
                    _timer.Start();
            }

            /// <summary>
            /// Stopping keeps _completedSize, so a later Start resumes from the same estimate.
            /// </summary>
            public void Stop()
            {
                if (_timer != null)
                    _timer.Stop();
            }

            /// <summary>
            /// Nulling the timer makes Start and Stop do nothing after disposal.
            /// </summary>
            public void Dispose()
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }
    }

    /// <summary>
    /// Carries the byte estimate from before the current step, along with the total size;
    /// subscribers derive a percentage from the two, which stays below 80%.
    /// </summary>
    internal class ImportEventArgs : EventArgs
    {
        public ImportEventArgs(double currentSize, double totalSize)
        {
            this.CurrentSize = currentSize;
            this.TotalSize = totalSize;
        }

        public double CurrentSize
        {
            get;
            private set;
        }

        public double TotalSize
        {
            get;
            private set;
        }
    }
}
