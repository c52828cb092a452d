/*
 * Reads the current user's import options from repository trustee attributes, fetching an
 * [Options] group and a [Settings] group once each, and copies them into an ImportDocSettings
 * object. Each attribute that is missing falls back to a fixed default, so the returned object has
 * every property filled.
 */
using System;
using System.Globalization;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Factory to create a new instance of <see cref="ImportDocSettings"/>.
    /// </summary>
    internal class ImportDocSettingsFactory
    {
        public static ImportDocSettings GetUserAtrributes(Session session)
        {
            ImportDocSettings settings = new ImportDocSettings();

            string value = "";
            TrusteeAttributeCollection optionAttributes = Trustee.GetAttributes(session.UserIdentity, "[Options]", session);
            if (!optionAttributes.TryGetValue("[Options]ImportConversionList", out value))
                value = "";
            settings.ImportConversionList = value;

            //Extract text from Word, Excel, and PowerPoint documents when importing
            string intValueOfFlag = "0";
            TrusteeAttributeCollection attributes = Trustee.GetAttributes(session.UserIdentity, "[Settings]", session);
            // A missing or unparsable MImportFlags value counts as 0, parsed with the invariant
            // culture. Only the bit with value 4 sets ExtractEdocTextOnImportFlags: 5 gives 5 & 4
            // = 4 and true, while 3 gives 0 and false.
            if (!attributes.TryGetValue("[Settings]MImportFlags", out intValueOfFlag))
                intValueOfFlag = "0";

            int flag = 0;
            settings.ExtractEdocTextOnImportFlags = false;
            if (int.TryParse(intValueOfFlag, NumberStyles.Integer, CultureInfo.InvariantCulture, out flag) &&
                flag != 0)
            {
                settings.ExtractEdocTextOnImportFlags =
                    (flag & 4) == 4;
            }

            // email import options
            string strValue = "0";
            if (!attributes.TryGetValue("[Settings]MsgImp_OptionFlags", out strValue))
                strValue = "0";
            // Kept as the raw string, defaulting to "0"; it is not parsed here.
            settings.MsgImpOptionFlags = strValue;

            // Import extension settings
            strValue = "";
            if (!optionAttributes.TryGetValue("[Options]RetainFileExtensions", out strValue))
                strValue = "";
            // Missing boolean attributes become an empty string before GetBooleanValue. Its second
            // argument is false here and for the two settings below, but true for
            // GeneratePagesOnPdfImport and KeepPDFFile.
            settings.RetainEdocFileExtensions = StringUtils.GetBooleanValue(strValue, false);

            // Keep PDF format when converting Files
            strValue = "";
            if (!attributes.TryGetValue("[Settings]ImportPreservePdfAnnotations", out strValue))
                strValue = "";
            settings.ConvertPdfAnnotsWhenGeneratingPages = StringUtils.GetBooleanValue(strValue, false);

            // PDF pages monochrome
            strValue = "";
            if (!attributes.TryGetValue("[Settings]PdfImportMonochrome", out strValue))
                strValue = "";
            settings.PdfImportMonochrome = StringUtils.GetBooleanValue(strValue, false);

            // Generate pages on PDF import
            strValue = "";
            if (!attributes.TryGetValue("[Settings]ImportPDFPages", out strValue))
                strValue = "";
            settings.GeneratePagesOnPdfImport = StringUtils.GetBooleanValue(strValue, true);

            // PDF pages Resolution
            strValue = "";
            if (!attributes.TryGetValue("[Settings]PdfImportResolution", out strValue))
                strValue = "";
            int resolution;
            // Parsed with the current culture, unlike the flags above; a missing or non-numeric
            // value leaves PdfImportResolution null rather than 0.
            if (!String.IsNullOrEmpty(strValue) && int.TryParse(strValue, out resolution))
                settings.PdfImportResolution = resolution;
            else
                settings.PdfImportResolution = null;

            // Keep PDF File on Import
            strValue = "";
            if (!attributes.TryGetValue("[Settings]KeepPDFFile", out strValue))
                strValue = "";
            settings.KeepPDFFile = StringUtils.GetBooleanValue(strValue, true);
            return settings;
        }
    }

    /// <summary>
    /// Settable property bag filled by ImportDocSettingsFactory.GetUserAtrributes.
    /// </summary>
    internal class ImportDocSettings
    {
        public ImportDocSettings()
        {

        }

        public string ImportConversionList { get; set; }

        public bool ExtractEdocTextOnImportFlags { get; set; }

        public string MsgImpOptionFlags { get; set; }

        public bool RetainEdocFileExtensions { get; set; }

        public bool ConvertPdfAnnotsWhenGeneratingPages { get; set; }

        public bool PdfImportMonochrome { get; set; }

        public bool GeneratePagesOnPdfImport { get; set; }

        /// <summary>
        /// Null means no usable resolution was configured.
        /// </summary>
        public int? PdfImportResolution { get; set; }

        public bool KeepPDFFile { get; set; }

    }

}
