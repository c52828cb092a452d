using System;
using System.Collections.Generic;
using System.Text;

namespace Obnevio.Connector.FirefoxRemoteDebugging
{
    internal class FirefoxProtocolUtils
    {
        /// <summary>
        /// Parses the packets.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>the packet list</returns>
        /// <exception cref="System.Exception">Cannot convert to JSON because the format of input string is invalid</exception>
        public static List<string> ParsePackets(string input)
        {
            // Never returns null. Null or empty input gives an empty list.
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(input))
            {
                return result;
            }
            else
            {
                // The length prefix counts UTF-8 bytes, so two indexes are kept: bytes into buffer
                // and chars into input. For "4:éé" the prefix is 4 bytes, but the string index
                // moves by only 2 chars.
                byte[] buffer = Encoding.UTF8.GetBytes(input);
                int bufferIndex = 0;
                int stringIndex = 0;
                while (bufferIndex < buffer.Length)
                {
                    int indexBeforeColon = stringIndex;
                    while (Char.IsDigit(input[indexBeforeColon])) indexBeforeColon++; // Find the numbers before colon
                    if (indexBeforeColon > stringIndex) // found the prefix numbers
                    {
                        string prefixLength = input.Substring(stringIndex, indexBeforeColon - stringIndex);
                        int colonLength = prefixLength.Length + 1; // include colon length
                        // Example: "5:hello3:abc" gives "hello" and then "abc".
                        int parsedLength = int.Parse(prefixLength); // parsing the prefix length
                        string parsedString = Encoding.UTF8.GetString(buffer, bufferIndex + colonLength, parsedLength); // meaningful parsed string
                        result.Add(parsedString);
                        bufferIndex = bufferIndex + colonLength + parsedLength; // index for whole buffer byte use
                        stringIndex = stringIndex + colonLength + parsedString.Length; // index for input string use
                    }
                    else
                    {
                        // Any packet that does not start with digits makes the whole input fail.
                        throw new Exception("Cannot convert to JSON because the format of input string is invalid");
                    }
                }

                return result;
            }
        }
    }
}
