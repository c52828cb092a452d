/*
 * Creates a document entry in the repository from a step definition, building the folder path and
 * the name from flow tokens. The constructor pulls the folder path, template, document name and
 * volume from the step attributes. Execute and CreateEntry then resolve tokens, check names and
 * lengths, and confirm that the template exists. They find or create every missing folder level
 * before creating the entry. Field values are assigned by AssignFields; if that fails, the new
 * document is deleted before the error is rethrown. Execute returns the new id, while CreateEntry
 * returns the live DocumentInfo.
 */
using System;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;
using Obnevio.RepositoryAccess.Common;

namespace Obnevio.Connector.Service
{
  /// <summary>
  /// Invokes the SDK methods to create a document.
  /// </summary>
  internal class CreateDocument
  {
    /// <summary>
    /// Repository session supplied by the caller and used for every lookup and create; this class
    /// does not dispose it.
    /// </summary>
    private Session _session;
    /// <summary>
    /// Rebuilt from the flow context at the start of each Execute or CreateEntry call, so token
    /// values reflect the current context.
    /// </summary>
    private TokenUtility _tokenUtility;
    /// <summary>
    /// Passed unchanged to AssignFields.Run.
    /// </summary>
    private LFCStepDef _workerDef;
    private bool _metadataInitialized = false;
    private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.CreateDocument");

    /// <summary>
    /// Creates a new instance of the <see cref="CreateDocument"/> class with the
    /// specified Obnevio Service task.
    /// </summary>
    /// <param name="stepDef">The source</param>
    public CreateDocument(LFCStepDef stepDef, Session session)
    {
      _workerDef = stepDef;
      _session = session;
      // Attributes are matched by exact name; a repeated name overwrites the earlier value, and
      // unmatched attributes are ignored.
      foreach (LFCAttributeDef item in stepDef.Attributes)
      {
        if (item.Name == BuiltInConstant.LFTemplate)
          TemplateName = item.Value;
        else if (item.Name == BuiltInConstant.LFFolderPath)
          LFFolderPath = item.Value;
        else if (item.Name == BuiltInConstant.LFDocumentName)
          DocumentName = item.Value;
        else if (item.Name == BuiltInConstant.VolumeName)
          VolumeName = item.Value;
      }
      // Only TemplateName gets a default; the folder path, document name and volume stay null when
      // their attribute is absent.
      TemplateName = TemplateName ?? string.Empty;
    }

    /// <summary>
    /// Gets the name of the folder that the document will be stored to.
    /// </summary>
    public string LFFolderPath { get; private set; }

    /// <summary>
    /// Gets the name of the Template that the document will be assigned.
    /// </summary>
    public string TemplateName { get; private set; }

    /// <summary>
    /// Gets the name of the document that the document will be stored as.
    /// </summary>
    public string DocumentName { get; private set; }

    public string VolumeName { get; private set; }

    /// <summary>
    /// Invoked to creates a new document with the specified source file.
    /// </summary>
    /// <param name="context">The context of the flow</param>
    /// <returns>The id of the created document</returns>
    public int Execute(FlowContext context)
    {
      _tokenUtility = new TokenUtility(context, false);

      string parsedFolderPath = _tokenUtility.SubstituteTokens(LFFolderPath, true);
      if (string.IsNullOrEmpty(parsedFolderPath)) throw new LFCServiceException(CALDADORServiceErrorCode.PathNotExisted);
      // Trailing spaces are removed, and a trailing run of backslashes collapses to one: `\Docs\In
      // \\` becomes `\Docs\In\`, while `\Docs\In  ` becomes `\Docs\In`.
      if (parsedFolderPath.EndsWith("\\"))
      {
        parsedFolderPath = parsedFolderPath.TrimEnd('\\').TrimEnd(' ') + "\\";
      }
      else
      {
        parsedFolderPath = parsedFolderPath.TrimEnd(' ');
      }

      string parsedDocumentName = _tokenUtility.SubstituteTokens(DocumentName, true);
      // The name length is checked before backslashes become slashes, and the swap leaves the
      // length unchanged; after it, the name adds no backslash to the full path.
      if (string.IsNullOrEmpty(parsedDocumentName)) throw new LFCServiceException(CALDADORServiceErrorCode.EmptyDocName);
      if (parsedDocumentName.Length > LFSpecifications.EntryNameMaximumLength) throw new LFCServiceException(CALDADORServiceErrorCode.TooLongDocName);
      parsedDocumentName = parsedDocumentName.Replace('\\', '/');

      // fullpath is used only for the length limit; when the folder has no trailing backslash it
      // is a plain join, so \Docs\In plus Scan gives \Docs\InScan.
      string fullpath = parsedFolderPath + parsedDocumentName;
      if (fullpath.Length > LFSpecifications.EntryFullPathMaximumLength)
      {
        throw new LFCServiceException(CALDADORServiceErrorCode.TooLongPathName);
      }

      // The returned TemplateInfo is discarded; what matters is the TemplateNotExisted exception
      // it can raise before any folder or document is created.
      GetTemplate(_session);

      // Missing folder levels are created here, so they remain even if a later step fails. A path
      // that resolves to a document entry is rejected with CreateDocumentUnderRecordSeries.
      FolderInfo folderInfo = GetOrCreateFolder(parsedFolderPath, _session);
      if (folderInfo.EntryType == EntryType.Document)
      {
        throw new LFCServiceException(CALDADORServiceErrorCode.CreateDocumentUnderRecordSeries);
      }

      using (DocumentInfo target = new DocumentInfo(_session))
      {
        // VolumeName comes straight from the attribute and may be null; a clashing name is handled
        // by the GenerateUniqueNameAndAlias option.
        target.Create(folderInfo, parsedDocumentName, VolumeName, EntryNameOption.GenerateUniqueNameAndAlias);
        AssignFields assignFields = new AssignFields();
        assignFields.TemplateName = TemplateName;
        // On failure, the half-filled document is deleted and saved, any cleanup error is
        // swallowed, and the original exception goes on to the caller.
        try
        {
          assignFields.Run(target, context, _session, _tokenUtility, _workerDef);
        }
        catch (Exception e)
        {
          try
          {
            target.Delete();
            target.Save();
          }
          catch { }
          throw e;
        }
        // Only the id leaves the method; the using block disposes the DocumentInfo.
        return target.Id;
      }
    }

    /// <summary>
    /// Does the same validation and folder handling as Execute, but the entry name is passed in. A
    /// given volume name is resolved through Volume.GetInfo and its Name is used; with no volume
    /// name, the overload without a volume is called. The DocumentInfo is returned undisposed, so
    /// disposing it falls to the caller.
    /// </summary>
    public DocumentInfo CreateEntry(FlowContext context, string entryName, string volumeName)
    {
      _tokenUtility = new TokenUtility(context, false);

      string parsedFolderPath = _tokenUtility.SubstituteTokens(LFFolderPath, true);
      if (string.IsNullOrEmpty(parsedFolderPath)) throw new LFCServiceException(CALDADORServiceErrorCode.PathNotExisted);
      if (parsedFolderPath.EndsWith("\\"))
      {
        parsedFolderPath = parsedFolderPath.TrimEnd('\\').TrimEnd(' ') + "\\";
      }
      else
      {
        parsedFolderPath = parsedFolderPath.TrimEnd(' ');
      }

      string parsedDocumentName = _tokenUtility.SubstituteTokens(entryName, true);
      if (string.IsNullOrEmpty(parsedDocumentName)) throw new LFCServiceException(CALDADORServiceErrorCode.EmptyDocName);
      if (parsedDocumentName.Length > LFSpecifications.EntryNameMaximumLength) throw new LFCServiceException(CALDADORServiceErrorCode.TooLongDocName);
      parsedDocumentName = parsedDocumentName.Replace('\\', '/');

      string fullpath = parsedFolderPath + parsedDocumentName;
      if (fullpath.Length > LFSpecifications.EntryFullPathMaximumLength)
      {
        throw new LFCServiceException(CALDADORServiceErrorCode.TooLongPathName);
      }

      GetTemplate(_session);

      FolderInfo folderInfo = GetOrCreateFolder(parsedFolderPath, _session);
      if (folderInfo.EntryType == EntryType.Document)
      {
        throw new LFCServiceException(CALDADORServiceErrorCode.CreateDocumentUnderRecordSeries);
      }

      DocumentInfo target = new DocumentInfo(_session);
      if (!string.IsNullOrEmpty(volumeName))
      {
        VolumeInfo vi = Volume.GetInfo(volumeName, _session);
        target.Create(folderInfo, parsedDocumentName, vi.Name, EntryNameOption.GenerateUniqueNameAndAlias);
      }
      else
      {
        target.Create(folderInfo, parsedDocumentName, EntryNameOption.GenerateUniqueNameAndAlias);
      }
      AssignFields assignFields = new AssignFields();
      assignFields.TemplateName = TemplateName;
      try
      {
        assignFields.Run(target, context, _session, _tokenUtility, _workerDef);
      }
      catch (Exception e)
      {
        try
        {
          target.Delete();
          target.Save();
        }
        catch { }
        throw e;
      }
      return target;
    }

    /// <summary>
    /// Resolves a folder path and creates missing levels from the root down by recursion. Only
    /// error code 9001 leads to creation; any other repository error is rethrown. After trailing
    /// backslashes are trimmed, the path is split at its last backslash: \A\B\ gives parent \A and
    /// name B, \A gives parent \ and name A, and a path with no backslash gets \ as parent.
    /// </summary>
    private FolderInfo GetOrCreateFolder(string path, Session session)
    {
      try
      {
        return Folder.GetFolderInfo(path, session);
      }
      catch (ObnevioRepositoryException lfe)
      {
        if (lfe.ErrorCode == 9001)
        {
          string newPath = path.TrimEnd('\\');
          int index = newPath.LastIndexOf('\\');
          string parentPath = null;
          string currentName = null;
          if (index < 0)
          {
            parentPath = "\\";
            currentName = newPath;
          }
          else if (index == 0)
          {
            parentPath = "\\";
            currentName = newPath.Substring(index + 1);
          }
          else
          {
            parentPath = newPath.Substring(0, index);
            currentName = newPath.Substring(index + 1);
          }

          // The parent is resolved or created first. Tokens in the last name are then substituted
          // against it, and this level is looked up again; on 9001 once more, it is created with
          // GenerateUniqueNameOrError and reloaded by id.
          FolderInfo parentInfo = GetOrCreateFolder(parentPath, session);
          currentName = SubstituteEntryName(currentName, parentInfo, session);
          try
          {
            return Folder.GetFolderInfo(parentInfo, currentName, session);
          }
          catch (ObnevioRepositoryException lfe2)
          {
            if (lfe2.ErrorCode == 9001)
            {
              using (FolderInfo target = new FolderInfo(session))
              {
                target.Create(parentInfo, currentName, EntryNameOption.GenerateUniqueNameOrError);
                target.Dispose();
                return Folder.GetFolderInfo(target.Id, session);
              }
            }
            throw;
          }
        }
        throw;
      }
    }

    /// <summary>
    /// Substitutes system tokens in a new folder name, using the parent folder as context and the
    /// session locale; backslashes in the result become slashes, so the name adds no path
    /// separator.
    /// </summary>
    private string SubstituteEntryName(string name, FolderInfo parent, Session session)
    {
      TokenSubstituter substituter = new TokenSubstituter(session);
      substituter.RegisterSystemTokens();
      ITokenSubstitutionContext context = new NewEntrySubstitutionContext(parent);
      string new_name = substituter.SubstituteTokens(name, context, session.GetSessionLocale());
      return new_name.Replace('\\', '/');
    }

    /// <summary>
    /// Gets the <see cref="TemplateInfo"/> based on the specified source form info.
    /// </summary>
    /// <param name="session">The Obnevio server connection object</param>
    /// <returns>The <see cref="TemplateInfo"/> based on the source form.</returns>
    private TemplateInfo GetTemplate(Session session)
    {
      // Returns null when no template name is set. Error code 9015 from the lookup becomes
      // TemplateNotExisted carrying the name; other repository errors pass through unchanged.
      TemplateInfo ti = null;
      if (!string.IsNullOrEmpty(TemplateName))
      {
        try
        {
          ti = Template.GetInfo(TemplateName, true, session);
        }
        catch (ObnevioRepositoryException lfe)
        {
          if (lfe.ErrorCode == 9015) throw new LFCServiceException(CALDADORServiceErrorCode.TemplateNotExisted, lfe, new string[] { TemplateName });
          throw;
        }
      }
      return ti;
    }

    /// <summary>
    /// Token context for naming a new folder; field values and system properties are answered from
    /// the parent folder and the session.
    /// </summary>
    private class NewEntrySubstitutionContext : ITokenSubstitutionContext
    {
      private FolderInfo folderInfo;
      private Session session;

      public NewEntrySubstitutionContext(FolderInfo f)
      {
        folderInfo = f;
        session = f.Session;
      }

      /// <summary>
      /// Type, format, currency and pattern come from the repository field definition, which is
      /// looked up before objectType is checked. Data is supplied only for objectType PARENT in any
      /// case and is read from the parent folder; other object types throw NotSupportedException.
      /// </summary>
      public FieldValue GetFieldValue(string objectType, string fieldName)
      {
        FieldValue fv = new FieldValue();
        FieldInfo fieldInfo = Field.GetInfo(fieldName, folderInfo.Session);
        fv.DataType = fieldInfo.FieldType;
        fv.Format = fieldInfo.Format;
        fv.Currency = fieldInfo.Currency;
        fv.FormatPattern = fieldInfo.FormatPattern;
        if (string.Compare(objectType, "PARENT", true) == 0)
          fv.Data = folderInfo.GetFieldValue(fieldName);
        else
          throw new NotSupportedException(objectType);
        return fv;
      }

      /// <summary>
      /// Date and DateOrTime give the current UTC time, and Time gives its hour, minute and second.
      /// Folder id, name and GUID are those of the parent folder, and user name and SID come from
      /// the session. FolderCount, Id, IndexingTime and GlobalId return fixed %(...) strings
      /// instead of values, and other properties throw.
      /// </summary>
      public object GetSystemProperty(SystemProperty systemProperty)
      {
        switch (systemProperty)
        {
          case SystemProperty.Date:
            return DateTime.UtcNow;
          case SystemProperty.Time:
            DateTime d = DateTime.UtcNow;
            return new TimeOfDay(d.Hour, d.Minute, d.Second);
          case SystemProperty.DateOrTime:
            return DateTime.UtcNow;
          case SystemProperty.ContainingFolderId:
            return folderInfo.Id;
          case SystemProperty.FolderCount:
            return "%(GCount)";
          case SystemProperty.Id:
            return "%(Id)";
          case SystemProperty.IndexingTime:
            return "%(UUID)";
          case SystemProperty.Name:
            return folderInfo.Name;
          case SystemProperty.EntryGuid:
            return folderInfo.Uuid;
          case SystemProperty.UserName:
            return session.UserName;
          case SystemProperty.UserSid:
            return session.UserIdentity.Value;
          case SystemProperty.GlobalId:
            return "%(Name)";

          default:
            throw new NotSupportedException(nameof(systemProperty));
        }
      }
    }
  }
}
