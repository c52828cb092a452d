/*
 * Escapes the characters ( ) ; : and % in field names and turns them back. EscapeField replaces
 * each of those five characters with an underscore and its hex code, such as "_0x28", and doubles
 * every underscore, so each underscore in its output begins either "__" or a five-character code.
 * UnEscapeField reads those sequences back with a two-state machine, so EscapeField output run
 * through it gives back the input. An underscore that is not followed by a known code is kept as
 * written.
 */
using System.Text;

namespace Obnevio.Connector.Token
{
  
    internal class CALDADOREntryToken
    {
        /// <summary>
        /// Builds the result in one pass over fieldName, which must not be null. Example: "a(b_c"
        /// becomes "a_0x28b__c". Codes are written with uppercase hex, as in "_0x3A", the only form
        /// UnEscapeField matches.
        /// </summary>
        public static string EscapeField(string fieldName)
        {
            StringBuilder sb = new StringBuilder(fieldName.Length);
            foreach (char c in fieldName)
            {
                switch (c)
                {
                    case '(':
                        sb.Append("_0x28");
                        break;
                    case ')':
                        sb.Append("_0x29");
                        break;
                    case ';':
                        sb.Append("_0x3B");
                        break;
                    case ':':
                        sb.Append("_0x3A");
                        break;
                    case '%':
                        sb.Append("_0x25");
                        break;
                    // Doubling the underscore keeps a literal "_0x28" in the input apart from an
                    // escaped parenthesis: it becomes "__0x28", which decodes to "_0x28" and not
                    // to "(".
                    case '_':
                        sb.Append("__");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// `_` followed by `0x**` will be converted to the corresponding escape character
        /// `_` followed by not `0x**` and not `_` will be retained
        /// `_` at end of string will be retained
        /// </summary>
        public static string UnEscapeField(string fieldName)
        {
            // Start means no underscore is pending, and UnderLine means an underscore was read but
            // not yet written. Trace of "a_0x28b__c": 'a' is copied, '_' sets UnderLine, "0x28"
            // gives '(' and skips 4, 'b' is copied, '_' sets UnderLine, the next '_' gives one
            // '_', and 'c' is copied, giving "a(b_c".
            var enumvalue = UnEscapeState.Start;
            StringBuilder sb = new StringBuilder(fieldName.Length);
            int index = 0;
            while (index < fieldName.Length)
            {
                switch (enumvalue)
                {
                    case UnEscapeState.Start:
                        //Read the next char
                        if (fieldName[index] == '_')
                        {
                            enumvalue = UnEscapeState.UnderLine;
                            index++;
                        }
                        else
                        {
                            sb.Append(fieldName[index]);
                            index++;
                        }
                        break;
                    case UnEscapeState.UnderLine:
                        // The character '_' followed by '`0x**`' we will take the '_' and '`0x**`' to be processing as a single character, that is '\(', '\;', '\:', '\)', '\%'.
                        // '_' at the end of the string will be added to the final result.
                        //Read the next char
                        if (fieldName[index] == '_')
                        {
                            // A second underscore completes the "__" pair and stands for one
                            // literal underscore.
                            enumvalue = UnEscapeState.Start;
                            sb.Append('_');
                            index++;
                        }
                        else if (index + 3 < fieldName.Length)
                        {
                            //if % return
                            if (fieldName.Substring(index, 4) == "0x25")
                            {
                                enumvalue = UnEscapeState.Start;
                                sb.Append('%');
                                index += 4;
                            }
                            //if ( return
                            else if (fieldName.Substring(index, 4) == "0x28")
                            {
                                enumvalue = UnEscapeState.Start;
                                sb.Append('(');
                                index += 4;
                            }
                            //if ) return;
                            else if (fieldName.Substring(index, 4) == "0x29")
                            {
                                enumvalue = UnEscapeState.Start;
                                sb.Append(')');
                                index += 4;
                            }
                            else if (fieldName.Substring(index, 4) == "0x3A")
                            {
                                enumvalue = UnEscapeState.Start;
                                sb.Append(':');
                                index += 4;
                            }
                            //if ; return;
                            else if (fieldName.Substring(index, 4) == "0x3B")
                            {
                                enumvalue = UnEscapeState.Start;
                                sb.Append(';');
                                index += 4;
                            }
                            //not found, return _
                            else
                            {
                                // No code matched, so the pending underscore and the current
                                // character are written as they are. Lowercase "_0x3a" is not
                                // matched and stays "_0x3a".
                                enumvalue = UnEscapeState.Start;
                                sb.Append('_');
                                sb.Append(fieldName[index]);
                                index++;
                            }
                        }
                        else
                        {
                            // Fewer than four characters remain, so no code can fit and
                            // Substring(index, 4) would run past the end. "_0x2" therefore stays
                            // "_0x2".
                            enumvalue = UnEscapeState.Start;
                            //not found, return _
                            sb.Append('_');
                            sb.Append(fieldName[index]);
                            index++;
                        }
                        break;
                }
            }
            //reach tail `_`
            if (enumvalue == UnEscapeState.UnderLine)
            {
                // A lone underscore at the end, as in "abc_", has nothing after it, so it is kept.
                sb.Append('_');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Tells whether an underscore is waiting for the next character to decide what it stands
        /// for.
        /// </summary>
        private enum UnEscapeState
        {
            Start,
            UnderLine
        }
    }
}
