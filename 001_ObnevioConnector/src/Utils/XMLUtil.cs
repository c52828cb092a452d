/*
 * Checks a profile XML file against the schema in GlobalResource.ProfileSchema and returns the
 * validation messages. The list is empty when the document passes or when no schema is loaded.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace Obnevio.Connector.Utils
{
    internal static class XMLUtil
    {
        private static ICollection<string> Validate(XmlSchemaSet schemas, XDocument document)
        {
            var errors = new List<string>();
            // Errors arrive through the callback, so an invalid document adds messages instead of
            // throwing.
            document.Validate(schemas, (sender, args) =>
            {
                errors.Add(args.Message);
            });
            return errors;
        }

        public static ICollection<string> ProfileVerification(string xml)
        {
            List<string> errors = new List<string>();
            GlobalResource.InitializeProfileSchema();
            if (GlobalResource.ProfileSchema != null)
            {
                // The shared schema stream is rewound because each call reads it to the end.
                GlobalResource.ProfileSchema.Position = 0;
                XmlSchemaSet schema = new XmlSchemaSet();
                schema.Add(null, XmlReader.Create(GlobalResource.ProfileSchema));
                // XDocument.Load takes a file path or URI here, not XML text.
                var xmlDoc = XDocument.Load(xml);
                errors.AddRange(Validate(schema, xmlDoc));
            }
            return errors;
        }
    }
}
