using Obnevio.RepositoryAccess;
using Obnevio.WebAccess.ClientLib.WebAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Util to query localized names for metadata objects.
    /// </summary>
    internal class MetadataLocalizedNameUtil
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.MetadataLocalizedNameUtil");

        /// <summary>
        /// Volume and LinkType are served only by the Session overloads. The Web Access path
        /// returns an empty dictionary for them.
        /// </summary>
        private enum MetadataType
        {
            Template,
            Field,
            Tag,
            LinkType,
            Volume
        }

        #region RAC utils

        /// <summary>
        /// Get localized names for Templates.
        /// </summary>
        /// <param name="session">Sesison.</param>
        /// <returns>A dictionary that stores localized names per template name. The first key is template name, and the value is another dictionary with 
        /// Culture name (first key) and Localized Name (value) </returns>
        public static Dictionary<string, Dictionary<string, string>> GetAllTemplateLocalizedNames(Session session)
        {
            return GetAllMetadataLocalizedNames(MetadataType.Template, session);
        }


        /// <summary>
        /// Get localized names for Fields.
        /// </summary>
        /// <param name="session">Sesison.</param>
        /// <returns>A dictionary that stores localized names per template name. The first key is field name, and the value is another dictionary with 
        /// Culture name (first key) and Localized Name (value) </returns>
        public static Dictionary<string, Dictionary<string, string>> GetAllFieldLocalizedNames(Session session)
        {
            return GetAllMetadataLocalizedNames(MetadataType.Field, session);
        }


        /// <summary>
        /// Get localized names for Tags.
        /// </summary>
        /// <param name="session">Sesison.</param>
        /// <returns>A dictionary that stores localized names per template name. The first key is tag name, and the value is another dictionary with 
        /// Culture name (first key) and Localized Name (value) </returns>
        public static Dictionary<string, Dictionary<string, string>> GetAllTagLocalizedNames(Session session)
        {
            return GetAllMetadataLocalizedNames(MetadataType.Tag, session);
        }


        /// <summary>
        /// Get localized names for link types.
        /// </summary>
        /// <param name="session">Sesison.</param>
        /// <returns>A dictionary that stores localized names per link type name. The first key is link type name, and the value is another dictionary with 
        /// Culture name (first key) and Localized Name (value) </returns>
        public static Dictionary<string, Dictionary<string, string>> GetAllLinkTypeLocalizedNames(Session session)
        {
            return GetAllMetadataLocalizedNames(MetadataType.LinkType, session);
        }


        /// <summary>
        /// Get localized names for volumes.
        /// </summary>
        /// <param name="session">Sesison.</param>
        /// <returns>A dictionary that stores localized names per volume name. The first key is volume name, and the value is another dictionary with 
        /// Culture name (first key) and Localized Name (value) </returns>
        public static Dictionary<string, Dictionary<string, string>> GetAllVolumeLocalizedNames(Session session)
        {
            return GetAllMetadataLocalizedNames(MetadataType.Volume, session);
        }


        /// <summary>
        /// This never throws: failures are logged at Debug level, and whatever was gathered before
        /// the failure is returned. Item names are matched case-insensitively.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> GetAllMetadataLocalizedNames(MetadataType metadataType, Session session)
        {
            Dictionary<string, Dictionary<string, string>> allNames = new Dictionary<string, Dictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase);

            try
            {
                // Add a property to query, in this case it is "Name"
                List<PropValue> prop = new List<PropValue>();
                // Only Template, Field and Tag queries use this property list. LinkType and Volume
                // take just the session.
                prop.Add(new PropValue() { Namespace = "http://obnevio.com/namespaces/cr/fields/", Name = "LF:Name" });

                List<PropResponse> response;
                string filterString;
                switch (metadataType)
                {
                    case MetadataType.Template:
                        response = Template.GetExtendedProperties(prop, session);
                        // Each filter string marks where the item name starts in the decoded Href.
                        filterString = "+LF/pset/";
                        break;
                    case MetadataType.Field:
                        response = Field.GetExtendedProperties(prop, session);
                        filterString = "+LF/prop/";
                        break;
                    case MetadataType.Tag:
                        response = Tag.GetExtendedProperties(prop, session);
                        filterString = "+LF/tag/";
                        break;
                    case MetadataType.LinkType:
                        response = EntryLinkType.GetExtendedProperties(session);
                        filterString = "+LF/linktype?id=";
                        break;
                    case MetadataType.Volume:
                        response = Volume.GetExtendedProperties(session);
                        filterString = "+LF/vol/";
                        break;
                    default:
                        // No enum value reaches this branch now. If one did, it would be treated
                        // as Field.
                        response = Field.GetExtendedProperties(prop, session);
                        filterString = "+LF/prop/";
                        break;
                }

                foreach (PropResponse pr in response)
                {
                    // Only the first PropStat is examined. An entry whose status text lacks "200"
                    // is skipped entirely.
                    if (pr.PropStat[0].Status.Contains("200"))
                    { // Get  localized list for this set

                        string name = HttpUtility.UrlDecode(pr.Href);
                        // The item name is everything after the first occurrence of filterString
                        // in the decoded Href.
                        int pos = name.IndexOf(filterString) + filterString.Length;

                        string itemName = name.Substring(pos);
                        Dictionary<string, string> byCultureLocalizedNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

                        foreach (PropValue pv in pr.PropStat[0].Props)
                        {
                            // A value that fails to parse is skipped. The item is still added with
                            // the cultures that did parse.
                            try
                            {
                                // Deserialize returns Name->Value
                                Dictionary<string, string> LocalizedMappings = Deserialize(pv.Value);
                                foreach (KeyValuePair<string, string> keyValue in LocalizedMappings)
                                {
                                    // Add culture name mappings in standard culture name. This is a bug in old Lf product. 
                                    // The Laf name is culture name in lower case, but bridge API should return the standard culture name.
                                    string stdCulture = LocalizationUtil.GetStandardCulture(keyValue.Key);
                                    // After normalisation, the first name for a culture wins, and
                                    // later ones that map to the same culture are ignored.
                                    if (!byCultureLocalizedNames.ContainsKey(stdCulture))
                                    {
                                        byCultureLocalizedNames.Add(stdCulture, keyValue.Value);
                                    }
                                }
                            }
                            catch(Exception e)
                            {
                                // Parsing errors are ignored.
                                log.Debug("Ignore parsing response errors.", e);
                            }
                        }

                        // A duplicate item name, ignoring case, makes Add throw. The outer catch
                        // then stops the loop, and only items gathered so far are returned.
                        allNames.Add(itemName, byCultureLocalizedNames);
                    }
                }
            }
            catch (Exception e)
            {
                log.Debug("Error occured when trying to get localized strings.", e);
            }

            return allNames;
        }

        /// <summary>
        /// Parses one line per "name=value", e.g. "en-US=Invoice". Splitting at the first '=' lets
        /// values contain '='. Both sides are trimmed.
        /// </summary>
        private static Dictionary<string, string> Deserialize(string serializedString)
        {
            Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            if (string.IsNullOrEmpty(serializedString))
            {
                return map;
            }

            // Split each representation. Each representation is in the format of [Name=Value].
            List<string> results = serializedString.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            if (results == null || results.Count == 0)
            {
                return map;
            }
            foreach (string result in results)
            {
                int index = result.IndexOf('=');
                // A line without '=' rejects the whole value, and so does a repeated name, which
                // makes Add throw.
                if (index == -1)
                {
                    throw new Exception("Could not parse serialized properties");
                }
                string name = result.Substring(0, index).Trim();
                //To handle  ParseStrings for EntitySerializer >=9.0. 
                string value = result.Substring(index + 1).Trim();

                map.Add(name, value);
            }

            return map;
        }

        #endregion

        #region WAC utils

        /// <summary>
        /// Get localized names for Templates.
        /// </summary>
        /// <param name="client">Web Access client.</param>
        /// <returns>A dictionary that stores localized names per template name. The first key is template name, and the value is another dictionary with 
        /// Culture name (first key) and Localized Name (value) </returns>
        public static Dictionary<string, Dictionary<string, string>> GetAllTemplateLocalizedNames(WebAccessClientLib client)
        {
            return GetAllMetadataLocalizedNames(MetadataType.Template, client);
        }


        /// <summary>
        /// Get localized names for Fields.
        /// </summary>
        /// <param name="client">Web Access client.</param>
        /// <returns>A dictionary that stores localized names per template name. The first key is field name, and the value is another dictionary with 
        /// Culture name (first key) and Localized Name (value) </returns>
        public static Dictionary<string, Dictionary<string, string>> GetAllFieldLocalizedNames(WebAccessClientLib client)
        {
            return GetAllMetadataLocalizedNames(MetadataType.Field, client);
        }


        /// <summary>
        /// Get localized names for Tags.
        /// </summary>
        /// <param name="client">Web Access client.</param>
        /// <returns>A dictionary that stores localized names per template name. The first key is tag name, and the value is another dictionary with 
        /// Culture name (first key) and Localized Name (value) </returns>
        public static Dictionary<string, Dictionary<string, string>> GetAllTagLocalizedNames(WebAccessClientLib client)
        {
            return GetAllMetadataLocalizedNames(MetadataType.Tag, client);
        }

        /// <summary>
        /// Only Template, Field and Tag are fetched, and any other type gives an empty result.
        /// Fetch errors are logged and also give an empty result.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> GetAllMetadataLocalizedNames(MetadataType metadataType, WebAccessClientLib client)
        {
            ConnectorLocalizedName[] localizedNames;

            try
            {
                switch (metadataType)
                {
                    case MetadataType.Template:
                        localizedNames = client.GetAllTemplateLocalizedNames();
                        break;
                    case MetadataType.Field:
                        localizedNames = client.GetAllFieldLocalizedNames();
                        break;
                    case MetadataType.Tag:
                        localizedNames = client.GetAllTagLocalizedNames();
                        break;
                    default:
                        return new Dictionary<string, Dictionary<string, string>>();
                }
            }
            catch (Exception e)
            {
                log.Debug("Error occured when trying to get localized strings from Web Access.", e);
                return new Dictionary<string, Dictionary<string, string>>();
            }

            // This call is outside the try, so an exception from ConvertModel reaches the caller.
            return ConvertModel(localizedNames);
        }

        private static Dictionary<string, Dictionary<string, string>> ConvertModel(ConnectorLocalizedName[] localizedNames)
        {
            Dictionary<string, Dictionary<string, string>> allNames = new Dictionary<string, Dictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase);

            // A null array yields an empty dictionary.
            if (localizedNames == null)
            {
                return allNames;
            }

            foreach (ConnectorLocalizedName name in localizedNames)
            {
                string propName = name.PrimaryName;
                Dictionary<string, string> byCultureLocalizedNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                if (name.LocalizedMapping != null)
                {
                    foreach (ConnectorLocalizedMapping mapping in name.LocalizedMapping)
                    {
                        string lang = LocalizationUtil.GetStandardCulture(mapping.Language);
                        string localizedValue = mapping.Value;
                        // The first value for each standard culture wins.
                        if (!byCultureLocalizedNames.ContainsKey(lang))
                        {
                            byCultureLocalizedNames.Add(lang, localizedValue);
                        }
                    }
                }

                // A repeated PrimaryName, ignoring case, makes Add throw ArgumentException.
                allNames.Add(propName, byCultureLocalizedNames);
            }

            return allNames;
        }
        #endregion
    }
}
