/*
 * Loads four script files from the folder that holds the executing assembly into static string
 * fields, and opens an embedded XSD as a stream kept in a static field. InitializeJavaScript
 * rereads every file on each call. InitializeProfileSchema loads only while the field is null, so
 * the stream is opened once and handed out still open. Callers must run the matching initializer
 * before reading a field, or they get null.
 */
using System.IO;
using System.Linq;
using System.Reflection;

namespace Obnevio.Connector.Utils
{
    internal static class GlobalResource
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.GlobalResource");

        public static string JQuery;
        public static string FindElementJs;
        public static string FindElementForFFJs;
        public static string AnalyzeWebpageLayout;
        public static Stream ProfileSchema;

        public static void InitializeJavaScript()
        {
            log.Info("load js resource to memory");
            log.Info("load jquery");
            JQuery = GetExternalResourceString("jquery.js");
            log.Info("jquery loaded");
            log.Info("load find element js");
            FindElementJs = GetExternalResourceString("findelement.js");
            log.Info("find element js loaded");
            log.Info("load find element for Firefox js");
            FindElementForFFJs = GetExternalResourceString("findElementForFF.js");
            log.Info("find element for Firefox js loaded");
            log.Info("load analyze web page js");
            AnalyzeWebpageLayout = GetExternalResourceString("analyzeWebpageLayout.js");
            log.Info("analyze web page js loaded");
            log.Info("js resource loaded");
        }

        /// <summary>
        /// The null check means a successful load happens once; if no embedded resource matches,
        /// the field stays null and a later call tries again.
        /// </summary>
        public static void InitializeProfileSchema()
        {
            if (ProfileSchema == null)
            {
                log.Info("load Profile schema");
                ProfileSchema = GetInternalResourceStream("ProfileSchema.xsd");
                log.Info("Profile schema loaded");
            }

        }

        /// <summary>
        /// The name is resolved against the executing assembly's folder, not the working directory.
        /// A missing file throws straight out of InitializeJavaScript, which has no catch. Passing
        /// true lets a byte order mark override Encoding.Default.
        /// </summary>
        private static string GetExternalResourceString(string id)
        {
            string strResult = string.Empty;

            string assemblyFilePath = Assembly.GetExecutingAssembly().Location;
            var filePath = Path.Combine(Path.GetDirectoryName(assemblyFilePath), id);
            using (StreamReader sr = new StreamReader(filePath, System.Text.Encoding.Default, true))
            {
                strResult = sr.ReadToEnd();
            }
            return strResult;
        }

        private static string GetInternalResourceString(string id)
        {
            string strResult = string.Empty;

            using (StreamReader sr = new StreamReader(GetInternalResourceStream(id)))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Matches by suffix because manifest names carry namespace and folder prefixes, so
        /// "ProfileSchema.xsd" finds "Some.Namespace.ProfileSchema.xsd". The first match wins, and
        /// null is returned when nothing ends with id.
        /// </summary>
        private static Stream GetInternalResourceStream(string id)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceNames = assembly.GetManifestResourceNames();
            return resourceNames.Where(resourceName => resourceName.EndsWith(id)).Select(resourceName => assembly.GetManifestResourceStream(resourceName)).FirstOrDefault();
        }
    }
}
