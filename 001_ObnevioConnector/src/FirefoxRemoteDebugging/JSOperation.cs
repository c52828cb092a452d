/*
 * Turns one JSON packet body into an instance of a data-contract type. Failure is reported by
 * returning the type's default instead of throwing, so callers check the result for null.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

using Obnevio.Connector.Utils;

namespace Obnevio.Connector.FirefoxRemoteDebugging
{
    internal class JSOperation

    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.FFJSOperation");

        /// <summary>
        /// Deserialize the specified result.
        /// </summary>
        /// <typeparam name="T">The data type of object</typeparam>
        /// <param name="result">The result.</param>
        /// <returns>the deserialize data</returns>
        public static T Deserialize<T>(string result)
        {
            DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(T));

            // Any failure is caught here and turned into default(T), which is null for the
            // reference types used with this method. This covers malformed JSON, JSON that does
            // not fit T, and a null input string, which makes Encoding.UTF8.GetBytes throw.
            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(result)))
                {
                    return (T)deserializer.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                log.Error("Invalid json result.", ex);
                return default(T);
            }
        }
    }
}
