/*
 * Starts a Web Access scanning session by opening a URL built from the step configuration and the
 * flow's tokens. The constructor reads the URL, folder, document name, template, scan mode and
 * volume from the step attributes and requires the URL. Execute checks that scanning is installed
 * and not already running, then calls ProduceWebScanningUrl. That method substitutes tokens,
 * escapes each value and appends field metadata that InitializeMetadata gathers once. It then
 * places the result into the URL's format placeholder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;

namespace Obnevio.Connector.Service
{
  /// <summary>
  /// Implements the <see cref="IWork"/> to open Web Access scanning page.
  /// </summary>
  internal class OpenWAScanning : IWork
  {
    /// <summary>
    /// Holds every value configured for one field; the list is a shared reference, so values can be
    /// added through a copy of the struct taken from the dictionary.
    /// </summary>
    private struct LFMetadataMapping
    {
      public string FieldName;
      public List<string> FieldValue;
    }

    private LFCStepDef _workerDef;
    private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.OpenWAScanning");
    /// <summary>
    /// Maps each field name to its mapping; built lazily by InitializeMetadata on the first URL
    /// build and reused afterwards.
    /// </summary>
    private Dictionary<string, LFMetadataMapping> _fieldMappings;
    private TokenUtility _tokenUtility;

    /// <summary>
    /// Set once InitializeMetadata has filled _fieldMappings, so later calls skip rebuilding it.
    /// </summary>
    private bool _metadataInitialized = false;

    /// <summary>
    /// Creates the instance of the <see cref="OpenWAScanning"/>.
    /// </summary>
    /// <param name="stepDef"></param>
    public OpenWAScanning(LFCStepDef stepDef)
    {
      _workerDef = stepDef;
      // Attribute names are matched exactly, and a later duplicate overwrites an earlier one.
      foreach (LFCAttributeDef item in stepDef.Attributes)
      {
        if (item.Name == BuiltInConstant.LFTemplate)
          Template = item.Value;
        else if (item.Name == BuiltInConstant.Url)
          Url = item.Value;
        else if (item.Name == BuiltInConstant.LFFolderPath)
          LFFolderPath = item.Value;
        else if (item.Name == BuiltInConstant.LFDocumentName)
          DocumentName = item.Value;
        else if (item.Name == BuiltInConstant.ScanMode)
        {
          LFCScanMode mode = LFCScanMode.Default;
          // On failure, TryParse overwrites mode with default(LFCScanMode), so an unparsable value
          // keeps the preset LFCScanMode.Default only if that member has that value.
          Enum.TryParse(item.Value, out mode);
          LFScanMode = mode;
        }
        else if (item.Name == BuiltInConstant.VolumeName)
        {
          VolumeName = item.Value;
        }
      }
      // Folder, name and template default to empty strings; VolumeName may stay null and is
      // handled when the URL is built.
      LFFolderPath = LFFolderPath ?? string.Empty;
      DocumentName = DocumentName ?? string.Empty;
      Template = Template ?? string.Empty;

      // The URL is the only required attribute; without it, the step is reported as not
      // configured.
      if (string.IsNullOrEmpty(Url))
        throw new LFCServiceException(CALDADORServiceErrorCode.WAScanningNotConfigured);
    }

    /// <summary>
    /// Gets the domain name of the Web Access Session.
    /// </summary>
    public string Url { get; private set; }

    /// <summary>
    /// Gets the name of the folder that the document will be stored to.
    /// </summary>
    public string LFFolderPath { get; private set; }

    /// <summary>
    /// Gets the name of the Template that the document will be assigned.
    /// </summary>
    public string Template { get; private set; }

    /// <summary>
    /// Gets the Name of the document that the document will be stored as.
    /// </summary>
    public string DocumentName { get; private set; }

    /// <summary>
    /// Gets whether to automatically close the scanning dialog after scanning.
    /// </summary>
    public bool CloseAfterStore { get; private set; }

    /// <summary>
    /// Gets the scan mode.
    /// </summary>
    public LFCScanMode LFScanMode { get; private set; }

    /// <summary>
    /// Gets the volume.
    /// </summary>
    public string VolumeName { get; private set; }

    /// <summary>
    /// Gets the name of the task.
    /// </summary>
    public string WorkName
    {
      get
      {
        return Properties.Resources.STR_OPENING_SCAN;
      }
    }

    /// <summary>
    /// Opens the scanning page.
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    /// <exception cref="LFCServiceException"></exception>
    public bool Execute(FlowContext context)
    {
      log.Info("start");

      // A scanning process that is already running blocks a second one; this is checked before any
      // URL is built.
      if (!SupportScanUtil.DetectScanInstalled())
      {
        throw new LFCServiceException(CALDADORServiceErrorCode.ScanningNotInstalled);
      }

      if (SupportScanUtil.DetectScanRun())
      {
        throw new LFCServiceException(CALDADORServiceErrorCode.NoMultipleScanning);
      }

      string url = ProduceWebScanningUrl(context);
      try
      {
        UrlUtils.OpenUri(url);
      }
      catch (System.ComponentModel.Win32Exception we)
      {
        // One specific Win32 HResult from opening the URL is reported as scanning not installed;
        // other Win32 errors are rethrown.
        if (we.HResult == -2147467259) throw new LFCServiceException(CALDADORServiceErrorCode.ScanningNotInstalled);
        throw we;
      }

      log.Info("end");
      return true;
    }

    /// <summary>
    /// Builds the final URL. Example: Standard mode, name Inv, path \Scans\, no template or volume
    /// and one mapping Dept = Sales give the custom text
    /// &amp;c=1&amp;custom=name:'Inv'path:'\\Scans\\'[Dept]'Sales'. A de-DE culture then adds
    /// &amp;ci=de-DE.
    /// </summary>
    internal string ProduceWebScanningUrl(FlowContext context)
    {
      _tokenUtility = new TokenUtility(context, false);

      string scanMode;
      switch (LFScanMode)
      {
        case LFCScanMode.Basic: scanMode = "b"; break;
        case LFCScanMode.Standard: scanMode = "c"; break;
        default: scanMode = ""; break;
      }

      // build custom string
      string folderName = EscapeString(_tokenUtility.SubstituteTokens(DocumentName, true));
      // The name is escaped before these checks, so escapes count toward the limit: A&B becomes
      // A%26B, five characters.
      if (string.IsNullOrEmpty(folderName))
      {
        throw new LFCServiceException(CALDADORServiceErrorCode.EmptyDocName);
      }
      if (folderName.Length > LFSpecifications.EntryNameMaximumLength)
      {
        throw new LFCServiceException(CALDADORServiceErrorCode.TooLongDocName);
      }
      // Unlike the name, an empty folder path is allowed and simply leaves out the path part.
      string parsedFolderPath = _tokenUtility.SubstituteTokens(LFFolderPath, true);
      if (parsedFolderPath.EndsWith("\\"))
      {
        parsedFolderPath = parsedFolderPath.TrimEnd('\\').TrimEnd(' ') + "\\";
      }
      else
      {
        parsedFolderPath = parsedFolderPath.TrimEnd(' ');
      }
      parsedFolderPath = EscapeString(parsedFolderPath);

      string fullpath = parsedFolderPath + folderName;
      if (fullpath.Length > LFSpecifications.EntryFullPathMaximumLength)
      {
        throw new LFCServiceException(CALDADORServiceErrorCode.TooLongPathName);
      }

      string templateName = EscapeString(_tokenUtility.SubstituteTokens(Template, true));

      // A null VolumeName becomes an empty string, which leaves out the volume part.
      string volumeName = VolumeName == null ? "" : EscapeString(_tokenUtility.SubstituteTokens(VolumeName, true));

      StringBuilder metadataBuilder = new StringBuilder(128);
      InitializeMetadata();
      // Each field becomes [name] followed by its values inside single quotes. A value that names
      // a context token contributes all of its raw values joined by |; any other value contributes
      // its token-substituted text. Values from several mappings of one field are written one
      // after another inside the same quotes.
      foreach (var pair in _fieldMappings)
      {
        metadataBuilder.Append('[');
        metadataBuilder.Append(EscapeFieldName(pair.Key));
        metadataBuilder.Append(']');

        metadataBuilder.Append("'");
        if (pair.Value.FieldValue != null)
        {
          foreach (string variable in pair.Value.FieldValue)
          {
            if (context.TryGetToken(variable, out LFCTokenValue tokenValue))
            {
              List<object> items = _tokenUtility.ParseRawValues(tokenValue);
              for (int i = 0; i < items.Count; i++)
              {
                if (i != 0) metadataBuilder.Append("|");
                metadataBuilder.Append(EscapeString(RAUtil.ValueToString(items[i])));
              }
            }
            else
            {
              string substitutedValue = _tokenUtility.SubstituteTokens(variable, true);
              metadataBuilder.Append(EscapeString(substitutedValue));
            }
          }
        }
        metadataBuilder.Append("'");
      }

      StringBuilder customStringBuilder = new StringBuilder(128);
      if (!string.IsNullOrEmpty(scanMode))
      {
        customStringBuilder.Append("&");
        customStringBuilder.Append(scanMode);
        customStringBuilder.Append("=1");
      }

      // An empty name has already thrown, so folderName is never empty here and custom= is
      // appended on every call that reaches this point.
      if (!(string.IsNullOrEmpty(folderName) && string.IsNullOrEmpty(parsedFolderPath)
        && string.IsNullOrEmpty(templateName) && string.IsNullOrEmpty(volumeName)) || metadataBuilder.Length > 0)
      {
        customStringBuilder.Append("&");
        customStringBuilder.Append("custom=");
      }

      if (!string.IsNullOrEmpty(folderName))
      {
        customStringBuilder.Append("name:");
        customStringBuilder.Append("'");
        customStringBuilder.Append(folderName);
        customStringBuilder.Append("'");
      }
      if (!string.IsNullOrEmpty(parsedFolderPath))
      {
        customStringBuilder.Append("path:");
        customStringBuilder.Append("'");
        customStringBuilder.Append(parsedFolderPath);
        customStringBuilder.Append("'");
      }
      if (!string.IsNullOrEmpty(templateName))
      {
        customStringBuilder.Append("template:");
        customStringBuilder.Append("'");
        customStringBuilder.Append(templateName);
        customStringBuilder.Append("'");
      }
      if (!string.IsNullOrEmpty(volumeName))
      {
        customStringBuilder.Append("volume:");
        customStringBuilder.Append("'");
        customStringBuilder.Append(volumeName);
        customStringBuilder.Append("'");
      }
      if (metadataBuilder.Length > 0)
        customStringBuilder.Append(metadataBuilder.ToString());

      // The culture parameter is added for any culture other than en-US or en, compared
      // case-insensitively; the invariant culture, whose name is empty, adds &ci= with no value.
      string currentCulture = Thread.CurrentThread.CurrentCulture.Name;
      if (string.Compare(currentCulture, "en-US", true) != 0 && string.Compare(currentCulture, "en", true) != 0)
        customStringBuilder.Append(string.Format("&ci={0}", Thread.CurrentThread.CurrentCulture.Name));

      // Url is used as a composite format string, so its {0} receives the custom text; any other
      // braces in it would make string.Format throw.
      return string.Format(Url, customStringBuilder.ToString());
    }

    /// <summary>
    /// Escapes a value for the custom text: single quotes, double quotes and backslashes get a
    /// backslash, while #, &amp; and % are percent-encoded, so O'Neil &amp; Co becomes O\'Neil %26
    /// Co. str must not be null, because its Length is read first.
    /// </summary>
    private string EscapeString(string str)
    {
      StringBuilder temp = new StringBuilder(str.Length);
      foreach (char c in str)
      {
        if (c == '\'')
          temp.Append("\\'");
        else if (c == '"')
          temp.Append("\\\"");
        else if (c == '\\')
          temp.Append("\\\\");
        else if (c == '#')
          temp.Append("%23");
        else if (c == '&')
          temp.Append("%26");
        else if (c == '%')
          temp.Append("%25");
        else temp.Append(c);
      }
      return temp.ToString();
    }

    /// <summary>
    /// Field names get a lighter escape: only double quotes, backslashes and # change, while single
    /// quotes, &amp; and % pass through.
    /// </summary>
    private string EscapeFieldName(string str)
    {
      StringBuilder temp = new StringBuilder(str.Length);
      foreach (char c in str)
      {
        if (c == '"')
          temp.Append("\\\"");
        else if (c == '\\')
          temp.Append("\\\\");
        else if (c == '#')
          temp.Append("%23");
        else temp.Append(c);
      }
      return temp.ToString();
    }

    /// <summary>
    /// Runs once per instance. Each LFFieldMapping element supplies a name and a value, and the
    /// last matching attribute wins. Mappings with an empty name are logged and skipped, and a
    /// repeated name appends its value, which may be null, to the existing list.
    /// </summary>
    private void InitializeMetadata()
    {
      if (_metadataInitialized) return;

      log.Info("initialize the metadata mapping");
      _fieldMappings = new Dictionary<string, LFMetadataMapping>();

      foreach (LFCElementDef element in _workerDef.Elements)
      {
        if (element.Name == BuiltInConstant.LFFieldMapping)
        {
          string fieldName = null;
          string fieldValue = null;
          foreach (LFCAttributeDef att in element.Attributes)
          {
            if (att.Name == BuiltInConstant.LFFieldName)
              fieldName = att.Value;
            else if (att.Name == BuiltInConstant.LFFieldValue)
              fieldValue = att.Value;
          }
          if (!string.IsNullOrEmpty(fieldName))
          {
            if (_fieldMappings.ContainsKey(fieldName))
            {
              // The indexer returns a copy of the struct, but FieldValue refers to the same list,
              // so the add reaches the stored mapping.
              _fieldMappings[fieldName].FieldValue.Add(fieldValue);
            }
            else
            {
              LFMetadataMapping map = new LFMetadataMapping();
              map.FieldName = fieldName;
              map.FieldValue = new List<string>();
              map.FieldValue.Add(fieldValue);
              _fieldMappings.Add(fieldName, map);
            }
          }
          else
            log.InfoFormat("the field name of the mapping is empty");
        }
      }
      log.InfoFormat("there are {0} field mappings", _fieldMappings.Count);
      _metadataInitialized = true;
    }
  }
}
