using System.Collections.Generic;
using System.Text;
using Obnevio.Connector.Token;

namespace Obnevio.Connector.Lib
{
    /// <summary>
    /// Command lines in the Windows convention: arguments split at white space outside double
    /// quotes, \" for a literal quote, backslashes literal unless they come before a quote.
    /// </summary>
    internal static class CommandLineArgumentParser
    {
        /// <summary>
        /// The arguments of a command line, with quotes and escapes removed.
        /// </summary>
        private static List<string> Split(string commandLine)
        {
            List<string> args = new List<string>();
            StringBuilder arg = new StringBuilder();
            bool inArg = false, quoted = false;
            for (int i = 0; i < commandLine.Length; i++)
            {
                char c = commandLine[i];
                if (!quoted && (c == ' ' || c == '\t'))
                {
                    if (inArg)
                        args.Add(arg.ToString());
                    arg.Length = 0;
                    inArg = false;
                    continue;
                }
                inArg = true;
                if (c == '\\')
                {
                    int n = 0;
                    while (i < commandLine.Length && commandLine[i] == '\\')
                    {
                        n++;
                        i++;
                    }
                    // 2n backslashes before a quote are n backslashes and the quote delimits;
                    // 2n+1 are n backslashes and a literal quote.
                    bool beforeQuote = i < commandLine.Length && commandLine[i] == '"';
                    arg.Append('\\', beforeQuote ? n / 2 : n);
                    if (beforeQuote && n % 2 == 1)
                        arg.Append('"');
                    else
                        i--;
                }
                else if (c == '"')
                    quoted = !quoted;
                else
                    arg.Append(c);
            }
            if (inArg)
                args.Add(arg.ToString());
            return args;
        }

        /// <summary>
        /// One argument written so that Split reads it back unchanged: quoted when empty or when it
        /// holds white space or quotes.
        /// </summary>
        private static string Quote(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                return arg;
            StringBuilder result = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes before a quote are doubled, and the quote escaped.
                result.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                result.Append(c);
                backslashes = 0;
            }
            // Backslashes before the closing quote are doubled.
            return result.Append('\\', backslashes * 2).Append('"').ToString();
        }

        internal static class ArgumentWithTokenParser
        {
            /// <summary>
            /// Substitutes the tokens of each argument on its own and writes the arguments back,
            /// so a value with spaces or quotes stays one argument: with Name = "John Smith",
            /// <c>/user %(Name) "C:\%(Name).txt"</c> gives <c>/user "John Smith" "C:\John Smith.txt"</c>.
            /// </summary>
            public static string GetArgumentsWithTokenSubstituted(string args, LFCTokenSubstituter tokenSubstituter)
            {
                List<string> result = new List<string>();
                foreach (string arg in Split(args))
                {
                    result.Add(Quote(tokenSubstituter.SubstituteTokens(arg)));
                }
                return string.Join(" ", result);
            }
        }
    }
}
