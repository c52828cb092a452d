using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// Object Serializer
    /// </summary>
    public class CALDADORSerializer
    {
        /// <summary>
        /// Deserialize XML File to Object.
        /// </summary>
        /// <param name="inputFile"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object Deserialize(string inputFile, Type type)
        {
            // A new XmlSerializer is built on every call. For a constructor of this form, the .NET
            // runtime caches the generated serializer assembly per type, so repeated calls do not
            // generate new assemblies.
            XmlSerializer serializer = new XmlSerializer(type);
            // The handlers are empty, so unknown elements and attributes are skipped silently.
            // This lets files with extra content still load, but misspelled names are dropped
            // without notice.
            serializer.UnknownNode += new XmlNodeEventHandler(OnUnknownNode);
            serializer.UnknownAttribute += new XmlAttributeEventHandler(OnUnknownAttribute);

            // The file is opened read-only and closed even when deserialization throws. Malformed
            // XML raises InvalidOperationException to the caller.
            using (FileStream fs = File.OpenRead(inputFile))
            {
                return serializer.Deserialize(fs);
            }
        }

        /// <summary>
        /// Deserialize XML stream to Object.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object DeserializeString(Stream stream, Type type)
        {

            // Unlike Deserialize, this method does not close the stream; the caller owns it.
            // Reading starts at the stream's current position.
            XmlSerializer serializer = new XmlSerializer(type);
            serializer.UnknownNode += new XmlNodeEventHandler(OnUnknownNode);
            serializer.UnknownAttribute += new XmlAttributeEventHandler(OnUnknownAttribute);

            return serializer.Deserialize(stream);
        }

        /// <summary>
        /// Ignore the unknown attributes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnUnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
        }

        /// <summary>
        /// Ignore the unknown xml nodes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnUnknownNode(object sender, XmlNodeEventArgs e)
        {
        }
        

        /// <summary>
        /// Serializes an object to the specified output file.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="outputFile"></param>
        public static void Serialize(object obj, string outputFile)
        {
            // FileMode.Create truncates an existing file before writing. If serialization then
            // fails, the file is left partial or empty.
            using (FileStream stream = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
            {
                Serialize(obj, stream);
            }
        }

        /// <summary>
        /// Serializes the input object to the output stream.
        /// </summary>
        /// <param name="inputObject"></param>
        /// <param name="outputStream"></param>
        public static void Serialize(object inputObject, Stream outputStream)
        {
            // The serializer is built from the runtime type, so a derived object is written as
            // itself. A null inputObject throws NullReferenceException here.
            XmlSerializer serializer = new XmlSerializer(inputObject.GetType());
            serializer.Serialize(outputStream, inputObject);

        }

    }  // class CALDADORSerializer
}
