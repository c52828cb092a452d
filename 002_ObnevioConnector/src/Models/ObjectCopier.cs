using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// Object deep copier.
    /// </summary>
    static public class ObjectCopier
    {
        /// <summary>
        /// Perform a deep Copy of the object, using binary serialization.
        /// Note: the object / property to be cloned has to be marked 
        /// [Serializable]
        /// </summary>
        /// <typeparam name="T">The type of object being copied.</typeparam>
        /// <param name="source">The object instance to copy.</param>
        /// <returns>The copied object.</returns>
        static public T Clone<T>(this T source)
        {

            // This checks the static type T, not the runtime type of source. A serializable
            // declared type can still hold a non-serializable object, or contain a
            // non-serializable member, and then the failure shows up in Serialize as a
            // SerializationException.
            if (!typeof(T).IsSerializable)
            {              
                    //original is not a serializable object, add more supported ones.
                throw new System.ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object
            if (ReferenceEquals(source, null))
            {
                // The null check comes after the type check, so a null source of a
                // non-serializable type still throws.
                return default(T);
            }

            IFormatter formatter = new BinaryFormatter();
            Stream stream = new MemoryStream();
            using (stream)
            {
                // The whole object graph is copied, so every type that can be reached from source
                // must carry [Serializable]. Fields marked [XmlIgnore] are still copied, because
                // that attribute has no effect on BinaryFormatter.
                formatter.Serialize(stream, source);
                // The stream must be rewound to the start, or Deserialize would begin reading at
                // the end of the written data.
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
