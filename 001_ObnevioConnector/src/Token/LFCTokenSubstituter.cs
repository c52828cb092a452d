using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;             // StringBuilder
using System.Text.RegularExpressions;    // RegEx class
using Obnevio.RepositoryAccess;          // FieldInfo, Field, etc..
using Obnevio.RepositoryAccess.Common;    // Timeofday
using Obnevio.I18n;

namespace Obnevio.Connector.Token
{
    /// <summary>
    /// Provides facilities to substitute tokens in a string.
    /// </summary>
    public sealed class LFCTokenSubstituter : ICloneable
    {
        /// <summary>
        /// Definitions are searched front to back by ReplaceToken and GetTokenValueCount and the
        /// first match wins, so a definition added later never shadows an earlier one with the same
        /// name, locale and format. Duplicates are allowed and are simply never reached.
        /// </summary>
        private List<LFCTokenDefinition> tokens;

        /// <summary>
        /// Creates a new instance of the class.
        /// </summary>
        public LFCTokenSubstituter()
        {
            // With this empty list every lookup fails, and tokens are copied through unchanged
            // unless an OnProcessingToken handler supplies a definition.
            this.tokens = new List<LFCTokenDefinition>();
        }

        /// <summary>
        /// Creates a new instance that is a copy of an existing one.
        /// </summary>
        /// <param name="source">The instance to copy from.</param>
        public LFCTokenSubstituter(LFCTokenSubstituter source)
        {
            // Copying from null is rejected before any state is set.
            if (source == null)
                throw new ArgumentNullException("source");

            // Only WillEscapeOutput and the token list carry over; the copy starts with
            // EscapeChars null, IgnoreErrorTokens false and no OnProcessingToken handlers.
            this.WillEscapeOutput = source.WillEscapeOutput;
            // A new list holding the same definition references: registering on the copy leaves
            // the source's list alone, but changing a definition object is seen by both.
            this.tokens = new List<LFCTokenDefinition>(source.tokens);
        }


        /// <summary>
        /// Obtains the context for substitution of system and field tokens.
        /// </summary>
        /// <param name="entryInfo">An entry in the repository.</param>
        /// <returns>The created context.</returns>
        public static ILFCTokenSubstitutionContext GetDefaultContext(EntryInfo entryInfo)
        {
            // Checks run in this order, so a null entry reports ArgumentNullException, a new one
            // InvalidOperationException, and only then is the connection tested.
            if (entryInfo == null)
                throw new ArgumentNullException("entryInfo");

            if (entryInfo.IsNew)
                throw new InvalidOperationException("New objects don't support this operation.");

            if (entryInfo.IsConnected == false)
                throw new NoConnectionException();

            // The returned context captures the entry, its session and its parent folder at this
            // moment, so later changes to the entry's location are not seen.
            return new DefaultSubstitutionContext(entryInfo);
        }


        /// <summary>
        /// When set to true, will escape % signs in strings found in tokens.
        /// </summary>
        public bool WillEscapeOutput { get; set; } = false;

        /// <summary>
        /// If the WillEscapeOutput property is set to true, escape characters for user customizable tokens
        /// </summary>
        public List<KeyValuePair<string, string>> EscapeChars { get; set; }

        /// <summary>
        /// When set to true, tokens with an invalid regular expression are replaced with an empty string instead of being left unreplaced.
        /// </summary>
        public bool IgnoreErrorTokens { get; set; }

        /// <summary>
        /// Perform token substitution using the OnProcessingToken event to perform lookups of tokens.
        /// If no event is provided, no tokens can be processed.
        /// </summary>
        public event ProcessTokenDelegate OnProcessingToken;


        /// <summary>
        /// Substitutes tokens in an input string.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="preProcess">Determines whether or not preciprocal system values will be preprocessed. Such as %(Date:%(DateTime:#[-1]))%.</param>
        /// <returns>Processed string.</returns>
        public string SubstituteTokens(string input, bool preProcess = true)
        {
            // Runs with a null context, so only fixed-string, callback and Date/Time/DateTime
            // system tokens can resolve; the offline locale is disposed once the inner call
            // returns, and the list of replaced tokens is dropped.
            using (Utils.LFOfflineLocale locale = new Utils.LFOfflineLocale())
                return SubstituteTokens(input, null, locale, out IList<KeyValuePair<string, int>> replacedTokens, preProcess);
        }

        /// <summary>
        /// Substitutes tokens in an input string.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="locale">A LfLocale used for locale customization.</param>
        /// <param name="preProcess">Determines whether or not preciprocal system values will be preprocessed. Such as %(Date:%(DateTime:#[-1]))%.</param>
        /// <returns>Processed string.</returns>
        public string SubstituteTokens(string input, ILfLocale locale, bool preProcess = true)
        {
            // The caller owns and disposes locale; the context is null, so template-field tokens
            // and entry-based system tokens stay as written.
            return SubstituteTokens(input, null, locale, out IList<KeyValuePair<string, int>> replacedTokens, preProcess);
        }

        /// <summary>
        /// Substitutes tokens in an input string.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="replacedTokens">A list of tokens that were successfully replaced, with each item being a pair of the original token string and its position in the original input string.</param>
        /// <param name="preProcess">Determines whether or not preciprocal system values will be preprocessed. Such as %(Date:%(DateTime:#[-1]))%.</param>
        /// <returns>Processed string.</returns>
        public string SubstituteTokens(string input, out IList<KeyValuePair<string, int>> replacedTokens, bool preProcess = true)
        {
            // Hands back the replaced tokens; their positions index into the preprocessed text,
            // which differs from the text passed in when an LFCReStr formula was expanded.
            using (Utils.LFOfflineLocale locale = new Utils.LFOfflineLocale())
                return SubstituteTokens(input, null, locale, out replacedTokens, preProcess);
        }

        /// <summary>
        /// Substitutes tokens in an input string.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="replacedTokens">A list of tokens that were successfully replaced, with each item being a pair of the original token string and its position in the original input string.</param>
        /// <param name="parsedMultiValues">The input string after the multiValues have been parsed and only the final value for each token remains.</param>
        /// <returns>Processed string.</returns>
        public string SubstituteTokens(string input, out IList<KeyValuePair<string, int>> replacedTokens, out string parsedMultiValues)
        {
            // Always preprocesses, because preProcess takes its default in the overload called;
            // parsedMultiValues receives the input after LFCReStr expansion and before token
            // replacement.
            using (Utils.LFOfflineLocale locale = new Utils.LFOfflineLocale())
                return SubstituteTokens(input, null, locale, out replacedTokens, out parsedMultiValues);
        }

        /// <summary>
        /// Performs token substitution in a string.
        /// </summary>
        /// <param name="input">The input string to analyze.</param>
        /// <param name="context">The context for substitution of system and field tokens.  May be null.</param>
        /// <param name="locale">A LfLocale used for locale customization.</param>
        /// <returns>The resultant string.</returns>
        public string SubstituteTokens(string input, ILFCTokenSubstitutionContext context, ILfLocale locale)
        {
            // Preprocessing is on by default here and the replaced-token list is discarded.
            return SubstituteTokens(input, context, locale, out IList<KeyValuePair<string, int>> replacedTokens);
        }


        /// <summary>
        /// Registers a new, client-defined token.
        /// </summary>
        /// <param name="tokenDef">The token definition.</param>
        public void RegisterToken(LFCTokenDefinition tokenDef)
        {
            // Null definitions are rejected here, while RegisterTokens skips them silently.
            if (tokenDef == null)
                throw new ArgumentNullException("tokenDef");

            // Appended last, so it only wins a lookup when no earlier definition matches the same
            // name, locale and format.
            tokens.Add(tokenDef);
        }

        /// <summary>
        /// Registers a number of new, client-defined tokens.
        /// </summary>
        /// <param name="tokenDefs">The token definitions.</param>
        public void RegisterTokens(IEnumerable<LFCTokenDefinition> tokenDefs)
        {
            // Only the sequence itself must be non-null; it is enumerated once.
            if (tokenDefs == null)
                throw new ArgumentNullException("tokenDefs");

            foreach (LFCTokenDefinition tokenDef in tokenDefs)
            {
                // Null items are skipped rather than thrown on, so a partly null sequence still
                // registers the rest in their order.
                if (tokenDef != null)
                    tokens.Add(tokenDef);
            }
        }

        /// <summary>
        /// Substitutes tokens in an input string.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="context">The context for substitution of system and field tokens.  May be null.</param>
        /// <param name="locale">A LfLocale used for locale customization.</param>
        /// <param name="replacedTokens">A list of tokens that were successfully replaced, with each item being a pair of the original token string and its position in the original input string.</param>
        /// <param name="preProcess">Determines whether or not preciprocal system values will be preprocessed. Such as %(Date:%(DateTime:#[-1]))%.</param>
        /// <returns>Processed string.</returns>
        public string SubstituteTokens(string input, ILFCTokenSubstitutionContext context, ILfLocale locale, out IList<KeyValuePair<string, int>> replacedTokens, bool preProcess = true)
        {
            string parsedMultiValues = "";
            // The preprocessed text is computed by the callee but discarded here.
            return SubstituteTokens(input, context, locale, out replacedTokens, out parsedMultiValues, preProcess);
        }

        /// <summary>
        /// Substitutes tokens in an input string.
        /// </summary>
        /// <param name="rawInput">The input string.</param>
        /// <param name="context">The context for substitution of system and field tokens.  May be null.</param>
        /// <param name="locale">A LfLocale used for locale customization.</param>
        /// <param name="replacedTokens">A list of tokens that were successfully replaced, with each item being a pair of the original token string and its position in the original input string.</param>
        /// <param name="input">The input string after preprocessing.</param>
        /// <param name="preProcess">Determines whether or not preciprocal system values will be preprocessed. Such as %(Date:%(DateTime:#[-1]))%.</param>
        /// <returns>Processed string.</returns>
        public string SubstituteTokens(string rawInput, ILFCTokenSubstitutionContext context, ILfLocale locale, out IList<KeyValuePair<string, int>> replacedTokens, out string input, bool preProcess = true)
        {
            // The exception names "input" although the parameter is rawInput.
            if (rawInput == null)
                throw new ArgumentNullException("input");

            // A locale is required because ReplaceToken reads its LocaleName and TokenSpelling for
            // every lookup and uses it for all formatting.
            if (locale == null)
                throw new ArgumentNullException("locale");

            // The out value is set before preprocessing so it holds the raw text when preProcess
            // is false.
            input = rawInput;
            if (preProcess)
            {
                // LFCReStr formulas are expanded before scanning, so tokens produced by the
                // expansion are replaced in this same pass and every position below refers to this
                // expanded text.
                input = PreProcessInput(rawInput, context, locale);
            }

            // Each entry pairs the exact token text, such as "%(date)", with the index of its '%'
            // in the scanned text.
            replacedTokens = new List<KeyValuePair<string, int>>();

            // Scratch buffers reused across tokens; the name, property, format and index buffers
            // are emptied at each "%(" opener, while the regex buffer is emptied when "#<" starts.
            StringBuilder tokenName = new StringBuilder();
            StringBuilder propName = new StringBuilder();
            StringBuilder formatStr = new StringBuilder();
            StringBuilder regString = new StringBuilder();
            StringBuilder indexStr = new StringBuilder();

            // isLegacy is reset to false at each "%(" opener; it picks whether ')' or '$' closes a
            // token and whether DollarSign definitions match.
            bool isLegacy = false;
            bool isPropQuoted = false;
            // Becomes true when any token is replaced or a "%%" is collapsed; if it stays false
            // the scanned text is returned as is and the end-of-input handling below is skipped.
            bool success = false;
            char antiQuote = '\0';

            // Index of the '%' that opened the current token, used to copy the token's original
            // text when it cannot be replaced.
            int tokenStart = 0;
            // Pre-sized to the input length; replacements may make the result longer or shorter.
            StringBuilder result = new StringBuilder(input.Length);

            ParseState state = ParseState.Normal;
            // Each character is handled by exactly one state; a token's characters are held in the
            // buffers and written to result only when the token is replaced or abandoned.
            for (int i = 0; i < input.Length; ++i)
            {
                switch (state)
                {
                    case ParseState.Normal:
                        // Outside tokens every character except '%' is copied straight through.
                        if (input[i] == '%')
                            state = ParseState.Percent;
                        else
                            result.Append(input[i]);
                        break;

                    // The preceding '%' has not been written yet; this character decides whether
                    // it was an escape, a token opener or plain text.
                    case ParseState.Percent:
                        if (input[i] == '%')
                        {
                            // "%%" collapses to "%" only when output is not being escaped; with
                            // WillEscapeOutput set it stays doubled in the result.
                            if (WillEscapeOutput == false) // TL1337-D; only replace escaped percent sign if not escaping output.
                            {
                                // Marking success ensures the collapsed form is returned even if
                                // no token in the string gets replaced.
                                success = true;
                                result.Append('%');
                            }
                            else
                            {
                                result.Append("%%");
                            }
                            state = ParseState.Normal;
                        }
                        else if (input[i] == '(')
                        {
                            // The '%' sits one position back; for "ab%(date)" the '(' is at index
                            // 3, so tokenStart is 2.
                            tokenStart = i - 1;
                            // Clearing here keeps parts of a previous or abandoned token from
                            // leaking into this one.
                            tokenName.Length = 0;
                            propName.Length = 0;
                            formatStr.Length = 0;
                            indexStr.Length = 0;
                            isLegacy = false;
                            state = ParseState.TokenName;
                        }
                        else
                        {
                            // A lone '%' followed by anything else is plain text, so "50%x" is
                            // emitted unchanged.
                            result.Append('%');
                            result.Append(input[i]);
                            state = ParseState.Normal;
                        }
                        break;

                    case ParseState.TokenName:
                        // ':' ends the name and starts the property, which names a field for
                        // template-field tokens or is handed to a callback.
                        if (input[i] == ':')
                            state = ParseState.PropertyNameBegin;
                        else if (input[i] == ';' && isLegacy == false)
                        {
                            // "%(;" has no name, so it is copied literally and scanning resumes
                            // after it.
                            if (tokenName.Length == 0)
                            {
                                result.Append(input, tokenStart, i - tokenStart + 1);
                                state = ParseState.Normal;
                            }
                            else
                            {
                                state = ParseState.FormatBegin;
                            }
                        }
                        else if ((input[i] == '$' && isLegacy == true) || (input[i] == ')' && isLegacy == false))
                        {
                            // At ')' the name is complete and the property and format are empty,
                            // since both were cleared at the opener.
                            if (propName.Length != 0 || formatStr.Length != 0)
                                throw new NotSupportedException();

                            // ReplaceToken appends the value to result itself; for "x%(id)y" the
                            // token runs from tokenStart 1 to the ')' at index 5.
                            if (ReplaceToken(locale, context, isLegacy, tokenName.ToString(), propName.ToString(), formatStr.ToString(), result))
                            {
                                success = true;
                                // The recorded text is input.Substring(1, 5 - 1 + 1), which is
                                // "%(id)" in the example above, paired with position 1.
                                replacedTokens.Add(new KeyValuePair<string, int>(input.Substring(tokenStart, i - tokenStart + 1), tokenStart));
                            }
                            else
                                result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                            // Only the name is cleared here; the other buffers are cleared at the
                            // next opener.
                            tokenName.Length = 0;
                        }
                        else if (input[i] == '%')
                        {
                            // A '%' inside a name abandons the token: for "%(a%(date)" the text
                            // "%(a" (tokenStart 0, length 3) is copied and the new '%' is examined
                            // as a possible opener.
                            result.Append(input, tokenStart, i - tokenStart);
                            state = ParseState.Percent;
                            tokenName.Length = 0;
                        }
                        else
                            tokenName.Append(input[i]);
                        break;

                    // Entered right after ':'; the first character decides between a
                    // bracket-quoted property, an empty property and an unquoted one.
                    case ParseState.PropertyNameBegin:
                        if (propName.Length != 0)
                            throw new NotSupportedException();

                        // A '[' makes the property quoted, so ';' and ')' inside it are kept as
                        // part of the name; "%(field:[A;B])" gives property "A;B".
                        if (input[i] == '[')
                        {
                            isPropQuoted = true;
                            state = ParseState.PropertyName;
                        }
                        else if (input[i] == ';' && isLegacy == false)
                            state = ParseState.FormatBegin;
                        else if ((input[i] == '$' && isLegacy == true) || (input[i] == ')' && isLegacy == false))
                        {
                            if (propName.Length != 0 || formatStr.Length != 0)
                                throw new NotSupportedException();

                            // "%(name:)" resolves with an empty property.
                            if (ReplaceToken(locale, context, isLegacy, tokenName.ToString(), propName.ToString(), formatStr.ToString(), result))
                            {
                                success = true;
                                replacedTokens.Add(new KeyValuePair<string, int>(input.Substring(tokenStart, i - tokenStart + 1), tokenStart));
                            }
                            else
                                result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                            tokenName.Length = 0;
                        }
                        else
                        {
                            // The first character of an unquoted property is kept; such a property
                            // ends at ';' or ')'.
                            isPropQuoted = false;
                            propName.Append(input[i]);
                            state = ParseState.PropertyName;
                        }
                        break;

                    case ParseState.PropertyName:
                        // Inside quotes only ']' is special; whether it ends the quote or,
                        // doubled, stands for a literal ']' is decided in PropertyNameQuote.
                        if (input[i] == ']' && isPropQuoted == true)
                            state = ParseState.PropertyNameQuote;
                        else if (input[i] == ';' && isLegacy == false && isPropQuoted == false)
                            state = ParseState.FormatBegin;
                        else if (isPropQuoted == false && ((input[i] == '$' && isLegacy == true) || (input[i] == ')' && isLegacy == false)))
                        {
                            if (formatStr.Length != 0)
                                throw new NotSupportedException();

                            // Only an unquoted property reaches this ')' branch, since a quoted
                            // one takes ')' into its name.
                            if (ReplaceToken(locale, context, isLegacy, tokenName.ToString(), propName.ToString(), formatStr.ToString(), result))
                            {
                                success = true;
                                replacedTokens.Add(new KeyValuePair<string, int>(input.Substring(tokenStart, i - tokenStart + 1), tokenStart));
                            }
                            else
                                result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                            tokenName.Length = 0;
                        }
                        else
                            propName.Append(input[i]);
                        break;

                    // Reached after a ']' inside a quoted property.
                    case ParseState.PropertyNameQuote:
                        if (isPropQuoted == false)
                            throw new NotSupportedException();

                        // "]]" stands for one literal ']': "%(f:[a]]b])" gives property "a]b", and
                        // the scan returns to the quoted name.
                        if (input[i] == ']')
                        {
                            propName.Append(']');
                            state = ParseState.PropertyName;
                        }
                        else if (input[i] == ';' && isLegacy == false)
                            state = ParseState.FormatBegin;
                        else if ((input[i] == '$' && isLegacy == true) || (input[i] == ')' && isLegacy == false))
                        {
                            if (formatStr.Length != 0)
                                throw new NotSupportedException();

                            // A closed quote followed by ')' completes the token, as in
                            // "%(f:[A;B])".
                            if (ReplaceToken(locale, context, isLegacy, tokenName.ToString(), propName.ToString(), formatStr.ToString(), result))
                            {
                                success = true;
                                replacedTokens.Add(new KeyValuePair<string, int>(input.Substring(tokenStart, i - tokenStart + 1), tokenStart));
                            }
                            else
                                result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                            tokenName.Length = 0;
                        }
                        else
                        {
                            // Any other character after the closing ']' abandons the token; its
                            // text through this character is copied, and the characters after it
                            // are read as plain text.
                            if (formatStr.Length != 0)
                                throw new NotSupportedException();

                            result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                        }
                        break;

                    // Entered after ';'; an immediate ')' means an empty format, which the
                    // formatters treat as a request for the locale's default pattern.
                    case ParseState.FormatBegin:
                        if (formatStr.Length != 0 || isLegacy == true)
                            throw new NotSupportedException();
                        if (input[i] == ')')
                        {
                            if (ReplaceToken(locale, context, isLegacy, tokenName.ToString(), propName.ToString(), formatStr.ToString(), result))
                            {
                                success = true;
                                replacedTokens.Add(new KeyValuePair<string, int>(input.Substring(tokenStart, i - tokenStart + 1), tokenStart));
                            }
                            else
                                result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                            tokenName.Length = 0;
                        }
                        else if (input[i] == '#')
                        {
                            // A '#' right after ';' starts the regex or index section with no
                            // format, as in "%(f;#<\d+>#)".
                            state = ParseState.Sharp;
                        }
                        else
                        {
                            // Any other first character starts the format text, which ReplaceToken
                            // passes to the locale's FormatCustom.
                            formatStr.Append(input[i]);
                            state = ParseState.Format;
                        }
                        break;

                    // Format text runs up to ')' or '#'; a '#' could still be a format character,
                    // a regex opener or an index opener, so Sharp decides.
                    case ParseState.Format:
                        if (isLegacy == true || (isPropQuoted == true && antiQuote == '\0'))
                            throw new NotSupportedException();

                        if (isPropQuoted == true && input[i] == antiQuote)
                            state = ParseState.FormatQuote;
                        else if (input[i] == ')')
                        {
                            // For "%(date;yyyy)" the format passed is "yyyy".
                            if (ReplaceToken(locale, context, isLegacy, tokenName.ToString(), propName.ToString(), formatStr.ToString(), result))
                            {
                                success = true;
                                replacedTokens.Add(new KeyValuePair<string, int>(input.Substring(tokenStart, i - tokenStart + 1), tokenStart));
                            }
                            else
                                result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                            tokenName.Length = 0;
                        }
                        else if (input[i] == '#')
                            state = ParseState.Sharp;
                        else
                            formatStr.Append(input[i]);
                        break;

                    // Inside a quoted format, a doubled quote character adds one literal quote,
                    // and ')' after a closing quote completes the token, also clearing the format,
                    // regex and index buffers.
                    case ParseState.FormatQuote:
                        if (isLegacy == true || isPropQuoted == false || antiQuote == '\0')
                            throw new NotSupportedException();

                        if (input[i] == antiQuote)
                        {
                            formatStr.Append(antiQuote);
                            state = ParseState.Format;
                        }
                        else if (input[i] == ')')
                        {
                            if (ReplaceToken(locale, context, isLegacy, tokenName.ToString(), propName.ToString(), formatStr.ToString(), result))
                            {
                                success = true;
                                replacedTokens.Add(new KeyValuePair<string, int>(input.Substring(tokenStart, i - tokenStart + 1), tokenStart));
                            }
                            else
                                result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                            tokenName.Length = 0;
                            formatStr.Length = 0;
                            regString.Length = 0;
                            indexStr.Length = 0;
                        }
                        else
                        {
                            // Any other character after a closing quote abandons the token and
                            // copies its text through this character.
                            result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                        }
                        break;

                    // Resolves a pending '#'. For "%(n;#,##0)": '#' enters Sharp, ',' appends "#,"
                    // to the format, '#' re-enters Sharp, the next '#' appends "#", '0' appends
                    // "#0", and ')' in Format completes with format "#,##0".
                    case ParseState.Sharp:
                        if (isLegacy == true)
                            throw new NotSupportedException();

                        // "#<" opens a regular expression; the pending '#' is part of that opener
                        // and is not added to the format.
                        if (input[i] == '<')
                            state = ParseState.RegularBegin;
                        else if (input[i] == ')')
                        {
                            // A '#' right before ')' belongs to the format: "%(n;0.#)" resolves
                            // with format "0.#"; the name, format, regex and index buffers are
                            // emptied afterwards.
                            formatStr.Append("#");
                            if (ReplaceToken(locale, context, isLegacy, tokenName.ToString(), propName.ToString(), formatStr.ToString(), result, regString.ToString()))
                            {
                                success = true;
                                replacedTokens.Add(new KeyValuePair<string, int>(input.Substring(tokenStart, i - tokenStart + 1), tokenStart));
                            }
                            else
                                result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                            tokenName.Length = 0;
                            formatStr.Length = 0;
                            regString.Length = 0;
                            indexStr.Length = 0;
                        }
                        else if (input[i] == '#')
                        {
                            // Each further '#' appends the pending one and leaves itself pending,
                            // so a run of '#' keeps its full length once ')' or another character
                            // follows: "%(n;0.##)" gives "0.##".
                            formatStr.Append("#");
                            state = ParseState.Sharp;
                        }
                        else if (input[i] == '[')
                        {
                            // "#[" opens an index without a regex, as in "%(f;#[1]#)".
                            state = ParseState.IndexBegin;
                        }
                        else
                        {
                            // '#' followed by any other character was a literal format '#'; both
                            // are appended and the format continues.
                            formatStr.Append("#" + input[i]);
                            state = ParseState.Format;
                        }
                        break;

                    // Reached after '>' inside a regex; only a following '#' ends the regex, so a
                    // '>' anywhere else is kept.
                    case ParseState.CloseAngle:
                        if (isLegacy == true)
                            throw new NotSupportedException();

                        // ">#" closes the regex; that '>' is not part of the pattern.
                        if (input[i] == '#')
                            state = ParseState.RegularClose;
                        else
                        {
                            if (input[i] == '>')
                            {
                                // For a regex written "x>>#" the first '>' is kept here and the
                                // second closes it, giving pattern "x>".
                                regString.Append(">");
                                state = ParseState.CloseAngle;
                            }
                            else
                            {
                                // A '>' followed by another character is kept with it and the
                                // regex continues: "a>b>#" gives "a>b".
                                regString.Append(">" + input[i]);
                                state = ParseState.Regular;
                            }
                        }
                        break;

                    case ParseState.RegularClose:
                    /*
                        Normal:          %(field:#<>#)
                        Index defined:   %(field:#<>#[0])
                        Array:           %(field:#<a>#<b>#)

                        In case of Normal. input[i] would be ')'.
                        In case of Array, input[i] would be a character that's not ')' nor '#'.
                        */
                        if (isLegacy == true)
                            throw new NotSupportedException();

                        // ')' directly after ">#" completes the token with its regex and any index
                        // collected; "%(f;#<\d+>#)" is resolved with pattern "\d+".
                        if (input[i] == ')')
                        {
                            if (ReplaceToken(locale, context, isLegacy, tokenName.ToString(), propName.ToString(), formatStr.ToString(), result, regString.ToString(), indexStr.ToString()))
                            {
                                success = true;
                                replacedTokens.Add(new KeyValuePair<string, int>(input.Substring(tokenStart, i - tokenStart + 1), tokenStart));
                            }
                            else
                                result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                            tokenName.Length = 0;
                            formatStr.Length = 0;
                            regString.Length = 0;
                            indexStr.Length = 0;
                        }
                        else if (input[i] == '#')
                        {
                            state = ParseState.SharpStartIndex;
                        }
                        else
                        {
                            // Any other character abandons the token; its text through this
                            // character is copied unchanged.
                            result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                        }
                        break;

                    // Reached after "]#" closes an index; only ')' may follow.
                    case ParseState.CloseBracket:
                        if (isLegacy == true)
                            throw new NotSupportedException();

                        if (input[i] == ')')
                        {
                            // "%(f;#[1]#)" resolves with index "1", which selects the second value
                            // of a multi-valued token.
                            if (ReplaceToken(locale, context, isLegacy, tokenName.ToString(), propName.ToString(), formatStr.ToString(), result, regString.ToString(), indexStr.ToString()))
                            {
                                success = true;
                                replacedTokens.Add(new KeyValuePair<string, int>(input.Substring(tokenStart, i - tokenStart + 1), tokenStart));
                            }
                            else
                                result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                            tokenName.Length = 0;
                            formatStr.Length = 0;
                            regString.Length = 0;
                            indexStr.Length = 0;
                        }
                        else
                        {
                            // Anything else after "]#" abandons the token and copies its text
                            // through this character.
                            result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                        }
                        break;

                    // Entered after "#<"; the regex buffer is emptied here because it is not
                    // cleared at the token opener.
                    case ParseState.RegularBegin:
                        if (isLegacy == true)
                            throw new NotSupportedException();

                        if (regString.Length != 0)
                        {
                            regString.Clear();
                        }

                        // "#<>" gives an empty pattern, which ReplaceToken treats as no filter.
                        if (input[i] == '>')
                            state = ParseState.CloseAngle;
                        else
                        {
                            regString.Append(input[i]);
                            state = ParseState.Regular;
                        }
                        break;

                    // Regex characters accumulate until '>', so '#', ';' and ')' can appear in a
                    // pattern such as "(\d+)" without ending the token.
                    case ParseState.Regular:
                        if (isLegacy == true || (isPropQuoted == true && antiQuote == '\0'))
                            throw new NotSupportedException();

                        if (isPropQuoted == true && input[i] == antiQuote)
                            state = ParseState.RegualrQuote;
                        else if (input[i] == '>')
                            state = ParseState.CloseAngle;
                        else
                        {
                            regString.Append(input[i]);
                            state = ParseState.Regular;
                        }
                        break;

                    // A doubled quote character inside a quoted regex stands for one literal
                    // quote, and any unexpected character abandons the token.
                    case ParseState.RegualrQuote:
                        if (isLegacy == true || isPropQuoted == false || antiQuote == '\0')
                            throw new NotSupportedException();

                        if (input[i] == antiQuote)
                        {
                            regString.Append(antiQuote);
                            state = ParseState.Regular;
                        }
                        else if (input[i] == '>')
                            state = ParseState.CloseAngle;
                        else
                        {
                            result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                        }
                        break;

                    // Entered after ">##"; only '[' starting an index is allowed.
                    case ParseState.SharpStartIndex:
                        if (isLegacy == true)
                            throw new NotSupportedException();

                        if (input[i] == '[')
                        {
                            state = ParseState.IndexBegin;
                        }
                        else
                        {
                            result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                        }
                        break;

                    // Entered after '['; the index buffer is emptied in case an earlier or
                    // abandoned token left characters in it.
                    case ParseState.IndexBegin:
                        if (isLegacy == true) {
                            throw new NotSupportedException();
                        }

                        if (indexStr.Length != 0) {
                            indexStr.Clear();
                        }

                        // "[]" leaves the index empty, and ReplaceToken then joins all values.
                        if (input[i] == ']') {
                            state = ParseState.CloseSquareBracket;
                        }
                        else {
                            indexStr.Append(input[i]);
                            state = ParseState.Index;
                        }
                        break;

                    // Index characters accumulate until ']'; ReplaceToken later keeps the index
                    // only if it parses as an int.
                    case ParseState.Index:
                        if (isLegacy == true || (isPropQuoted == true && antiQuote == '\0')) {
                            throw new NotSupportedException();
                        }

                        if (isPropQuoted == true && input[i] == antiQuote) {
                            throw new NotSupportedException();
                        }
                        else if (input[i] == ']') {
                            state = ParseState.CloseSquareBracket;
                        }
                        else {
                            indexStr.Append(input[i]);
                            state = ParseState.Index;
                        }
                        break;

                    // Reached after ']' in an index; like '>' in a regex, a ']' only ends the
                    // index when '#' follows.
                    case ParseState.CloseSquareBracket:
                        if (isLegacy == true) {
                            throw new NotSupportedException();
                        }

                        // "]#" closes the index; ')' must come next.
                        if (input[i] == '#') {
                            state = ParseState.CloseBracket;
                        }
                        else {
                            if (input[i] == ']') {
                                // "1]]#" keeps one ']' in the index text "1]", which then fails
                                // int parsing and acts as no index.
                                indexStr.Append("]");
                                state = ParseState.CloseSquareBracket;
                            }
                            else {
                                // A ']' followed by another character stays in the index, as in
                                // "[a]b]#" giving "a]b".
                                indexStr.Append("]" + input[i]);
                                state = ParseState.Index;
                            }
                        }
                        break;

                }
            }

            // When nothing was replaced and no "%%" was collapsed, the scanned text is returned
            // unchanged, including any unfinished token at its end.
            if (success == false) {
                return input;
            }

            // Input ending in a single '%' left it pending in Percent; it is written back here.
            if (state == ParseState.Percent) {
                result.Append('%');
            }
            else if (state != ParseState.Normal) {
                // An unfinished token at the end is copied as written; one that opened at index 0
                // raises NotSupportedException instead.
                if (tokenStart == 0) {
                    throw new NotSupportedException();
                }
                // For "%(date) and %(na" the date is replaced and "%(na" is copied from its
                // tokenStart 12 to the end.
                result.Append(input, tokenStart, input.Length - tokenStart);
            }

            return result.ToString();
        }

        /// <summary>
        /// Parses a token string and fills in the parts of the token that were found.
        /// </summary>
        /// <param name="input">The string to parse.  Typically this is a complete token string (e.g. '%(Date)%'), but the method will return successful as long as
        /// it encounters a complete entry.  Partial entries at the beginning or end of the string are ignored.</param>
        /// <param name="tokenName">The name of the token parsed.</param>
        /// <param name="formatStr">The format string parsed.</param>
        /// <param name="regexStr">The regular expression string parsed.</param>
        /// <param name="indexStr">The index string parsed.</param>
        /// <returns>Whether or not a successful entry is found.</returns>
        public static bool ParseTokenString(string input, out string tokenName, out string formatStr, out string regexStr, out string indexStr)
        {
            // Uses the same grammar as SubstituteTokens but only records parts; nothing is looked
            // up, formatted or written out, so it needs no locale, context or registered
            // definitions.
            StringBuilder tokenNameSB = new StringBuilder();
            StringBuilder propNameSB = new StringBuilder();
            StringBuilder formatStrSB = new StringBuilder();
            StringBuilder regStrSB = new StringBuilder();
            StringBuilder indexStrSB = new StringBuilder();

            // Every out value starts empty, so a string with no complete token yields empty parts
            // and false.
            tokenName = "";
            formatStr = "";
            regexStr = "";
            indexStr = "";

            bool isLegacy = false;
            bool isPropQuoted = false;
            bool success = false;
            char antiQuote = '\0';

            int tokenStart = 0;

            ParseState state = ParseState.Normal;
            // input is not checked for null, so a null string throws NullReferenceException at
            // input.Length.
            for (int i = 0; i < input.Length; ++i)
            {
                switch (state)
                {
                    case ParseState.Normal:
                        if (input[i] == '%')
                            state = ParseState.Percent;
                        break;

                    case ParseState.Percent:
                        // "%%" is skipped as an escape and never starts a token.
                        if (input[i] == '%')
                        {
                            state = ParseState.Normal;
                        }
                        else if (input[i] == '(')
                        {
                            // Each "%(" resets the buffers, so a complete token later in the
                            // string overwrites the parts of an earlier one: "%(a) %(b)" gives
                            // tokenName "b".
                            tokenStart = i - 1;
                            tokenNameSB.Length = 0;
                            propNameSB.Length = 0;
                            formatStrSB.Length = 0;
                            indexStrSB.Length = 0;
                            isLegacy = false;
                            state = ParseState.TokenName;
                        }
                        else
                        {
                            state = ParseState.Normal;
                        }
                        break;

                    case ParseState.TokenName:
                        if (input[i] == ':')
                            state = ParseState.PropertyNameBegin;
                        else if (input[i] == ';' && isLegacy == false)
                        {
                            // "%(;" with no name is not a token and scanning continues.
                            if (tokenNameSB.Length == 0)
                            {
                                state = ParseState.Normal;
                            }
                            else
                            {
                                state = ParseState.FormatBegin;
                            }
                        }
                        else if ((input[i] == '$' && isLegacy == true) || (input[i] == ')' && isLegacy == false))
                        {
                            if (propNameSB.Length != 0 || formatStrSB.Length != 0)
                                throw new NotSupportedException();

                            // Plain completions set only tokenName and formatStr; regexStr and
                            // indexStr keep any values an earlier complete token in the same
                            // string assigned.
                            tokenName = tokenNameSB.ToString();
                            formatStr = formatStrSB.ToString();
                            success = true;
                            state = ParseState.Normal;
                            tokenNameSB.Length = 0;
                        }
                        else if (input[i] == '%')
                        {
                            // A '%' inside a name abandons it, and the '%' may open a new token.
                            state = ParseState.Percent;
                            tokenNameSB.Length = 0;
                        }
                        else
                            tokenNameSB.Append(input[i]);
                        break;

                    case ParseState.PropertyNameBegin:
                        if (propNameSB.Length != 0)
                            throw new NotSupportedException();

                        // Quoted properties are parsed as in SubstituteTokens, but the property
                        // text is not reported through any out value.
                        if (input[i] == '[')
                        {
                            isPropQuoted = true;
                            state = ParseState.PropertyName;
                        }
                        else if (input[i] == ';' && isLegacy == false)
                            state = ParseState.FormatBegin;
                        else if ((input[i] == '$' && isLegacy == true) || (input[i] == ')' && isLegacy == false))
                        {
                            if (propNameSB.Length != 0 || formatStrSB.Length != 0)
                                throw new NotSupportedException();

                            tokenName = tokenNameSB.ToString();
                            formatStr = formatStrSB.ToString();
                            success = true;
                            state = ParseState.Normal;
                            tokenNameSB.Length = 0;
                        }
                        else
                        {
                            isPropQuoted = false;
                            propNameSB.Append(input[i]);
                            state = ParseState.PropertyName;
                        }
                        break;

                    case ParseState.PropertyName:
                        if (input[i] == ']' && isPropQuoted == true)
                            state = ParseState.PropertyNameQuote;
                        else if (input[i] == ';' && isLegacy == false && isPropQuoted == false)
                            state = ParseState.FormatBegin;
                        else if (isPropQuoted == false && ((input[i] == '$' && isLegacy == true) || (input[i] == ')' && isLegacy == false)))
                        {
                            if (formatStrSB.Length != 0)
                                throw new NotSupportedException();

                            tokenName = tokenNameSB.ToString();
                            formatStr = formatStrSB.ToString();
                            success = true;
                            state = ParseState.Normal;
                            tokenNameSB.Length = 0;
                        }
                        else
                            propNameSB.Append(input[i]);
                        break;

                    case ParseState.PropertyNameQuote:
                        if (isPropQuoted == false)
                            throw new NotSupportedException();

                        // "]]" stays inside the quoted property as one ']'.
                        if (input[i] == ']')
                        {
                            propNameSB.Append(']');
                            state = ParseState.PropertyName;
                        }
                        else if (input[i] == ';' && isLegacy == false)
                            state = ParseState.FormatBegin;
                        else if ((input[i] == '$' && isLegacy == true) || (input[i] == ')' && isLegacy == false))
                        {
                            if (formatStrSB.Length != 0)
                                throw new NotSupportedException();

                            tokenName = tokenNameSB.ToString();
                            formatStr = formatStrSB.ToString();
                            success = true;
                            state = ParseState.Normal;
                            tokenNameSB.Length = 0;
                        }
                        else
                        {
                            // Any other character after a closing ']' abandons the token without
                            // setting success.
                            if (formatStrSB.Length != 0)
                                throw new NotSupportedException();

                            state = ParseState.Normal;

                        }
                        break;

                    case ParseState.FormatBegin:
                        if (formatStrSB.Length != 0 || isLegacy == true)
                            throw new NotSupportedException();

                        // An empty format after ';' still counts as a complete token, with
                        // formatStr "".
                        if (input[i] == ')')
                        {
                            success = true;
                            tokenName = tokenNameSB.ToString();
                            formatStr = formatStrSB.ToString();
                            state = ParseState.Normal;
                            tokenNameSB.Length = 0;
                        }
                        else if (input[i] == '#')
                        {
                            state = ParseState.Sharp;
                        }
                        else
                        {
                            formatStrSB.Append(input[i]);
                            state = ParseState.Format;
                        }
                        break;

                    case ParseState.Format:
                        if (isLegacy == true || (isPropQuoted == true && antiQuote == '\0'))
                            throw new NotSupportedException();

                        if (isPropQuoted == true && input[i] == antiQuote)
                            state = ParseState.FormatQuote;
                        else if (input[i] == ')')
                        {
                            success = true;
                            tokenName = tokenNameSB.ToString();
                            formatStr = formatStrSB.ToString();
                            state = ParseState.Normal;
                            tokenNameSB.Length = 0;
                        }
                        else if (input[i] == '#')
                            state = ParseState.Sharp;
                        else
                            formatStrSB.Append(input[i]);
                        break;

                    case ParseState.FormatQuote:
                        if (isLegacy == true || isPropQuoted == false || antiQuote == '\0')
                            throw new NotSupportedException();

                        if (input[i] == antiQuote)
                        {
                            formatStrSB.Append(antiQuote);
                            state = ParseState.Format;
                        }
                        else if (input[i] == ')')
                        {
                            success = true;
                            tokenName = tokenNameSB.ToString();
                            formatStr = formatStrSB.ToString();
                            state = ParseState.Normal;
                            tokenNameSB.Length = 0;
                            formatStrSB.Length = 0;
                            regStrSB.Length = 0;
                            indexStrSB.Length = 0;
                        }
                        else
                        {
                            state = ParseState.Normal;
                        }
                        break;

                    case ParseState.Sharp:
                        if (isLegacy == true)
                            throw new NotSupportedException();

                        // "#<" starts a regex; the format seen so far is kept.
                        if (input[i] == '<')
                            state = ParseState.RegularBegin;
                        else if (input[i] == ')')
                        {
                            // A trailing '#' before ')' joins the format, so "%(n;0.#)" gives
                            // formatStr "0.#"; all four buffers are then emptied.
                            formatStrSB.Append("#");
                            success = true;
                            tokenName = tokenNameSB.ToString();
                            formatStr = formatStrSB.ToString();
                            regexStr = regStrSB.ToString();
                            state = ParseState.Normal;
                            tokenNameSB.Length = 0;
                            formatStrSB.Length = 0;
                            regStrSB.Length = 0;
                            indexStrSB.Length = 0;
                        }
                        else if (input[i] == '#')
                        {
                            // Each further '#' keeps the run of '#' in the format at full length,
                            // as in SubstituteTokens.
                            formatStrSB.Append("#");
                            state = ParseState.Sharp;
                        }
                        else if (input[i] == '[')
                        {
                            state = ParseState.IndexBegin;
                        }
                        else
                        {
                            formatStrSB.Append("#" + input[i]);
                            state = ParseState.Format;
                        }
                        break;

                    case ParseState.CloseAngle:
                        if (isLegacy == true)
                            throw new NotSupportedException();

                        // ">#" ends the regex; other '>' characters stay in it.
                        if (input[i] == '#')
                            state = ParseState.RegularClose;
                        else
                        {
                            if (input[i] == '>')
                            {
                                regStrSB.Append(">");
                                state = ParseState.CloseAngle;
                            }
                            else
                            {
                                regStrSB.Append(">" + input[i]);
                                state = ParseState.Regular;
                            }
                        }
                        break;

                    case ParseState.RegularClose:
                        if (isLegacy == true)
                            throw new NotSupportedException();

                        // "%(f;#<\d+>#)" gives tokenName "f", formatStr "", regexStr "\d+" and
                        // indexStr "".
                        if (input[i] == ')')
                        {
                            success = true;
                            tokenName = tokenNameSB.ToString();
                            formatStr = formatStrSB.ToString();
                            regexStr = regStrSB.ToString();
                            indexStr = indexStrSB.ToString();
                            state = ParseState.Normal;
                            tokenNameSB.Length = 0;
                            formatStrSB.Length = 0;
                            regStrSB.Length = 0;
                            indexStrSB.Length = 0;
                        }
                        else if (input[i] == '#')
                        {
                            // ">##" leads to an index: "%(f;#<x>##[2]#)" gives regexStr "x" and
                            // indexStr "2".
                            state = ParseState.SharpStartIndex;
                        }
                        else
                        {

                            state = ParseState.Normal;
                        }
                        break;

                    case ParseState.CloseBracket:
                        if (isLegacy == true)
                            throw new NotSupportedException();

                        if (input[i] == ')')
                        {
                            // "%(f;#[0]#)" gives tokenName "f" and indexStr "0".
                            success = true;
                            tokenName = tokenNameSB.ToString();
                            formatStr = formatStrSB.ToString();
                            regexStr = regStrSB.ToString();
                            indexStr = indexStrSB.ToString();
                            state = ParseState.Normal;
                            tokenNameSB.Length = 0;
                            formatStrSB.Length = 0;
                            regStrSB.Length = 0;
                            indexStrSB.Length = 0;
                        }
                        else
                        {
                            state = ParseState.Normal;
                        }
                        break;

                    case ParseState.RegularBegin:
                        if (isLegacy == true)
                            throw new NotSupportedException();

                        // The regex buffer is emptied when "#<" starts, not at the token opener.
                        if (regStrSB.Length != 0)
                        {
                            regStrSB.Clear();
                        }

                        if (input[i] == '>')
                            state = ParseState.CloseAngle;
                        else
                        {
                            regStrSB.Append(input[i]);
                            state = ParseState.Regular;
                        }
                        break;

                    case ParseState.Regular:
                        if (isLegacy == true || (isPropQuoted == true && antiQuote == '\0'))
                            throw new NotSupportedException();

                        if (isPropQuoted == true && input[i] == antiQuote)
                            state = ParseState.RegualrQuote;
                        else if (input[i] == '>')
                            state = ParseState.CloseAngle;
                        else
                        {
                            regStrSB.Append(input[i]);
                            state = ParseState.Regular;
                        }
                        break;

                    case ParseState.RegualrQuote:
                        if (isLegacy == true || isPropQuoted == false || antiQuote == '\0')
                            throw new NotSupportedException();

                        if (input[i] == antiQuote)
                        {
                            regStrSB.Append(antiQuote);
                            state = ParseState.Regular;
                        }
                        else if (input[i] == '>')
                            state = ParseState.CloseAngle;
                        else
                        {
                            state = ParseState.Normal;
                        }
                        break;

                    case ParseState.SharpStartIndex:
                        if (isLegacy == true)
                            throw new NotSupportedException();

                        // After ">##" only '[' continues; anything else abandons the token.
                        if (input[i] == '[')
                        {
                            state = ParseState.IndexBegin;
                        }
                        else
                        {
                            state = ParseState.Normal;
                        }
                        break;

                    case ParseState.IndexBegin:
                        if (isLegacy == true)
                            throw new NotSupportedException();

                        if (indexStrSB.Length != 0)
                        {
                            indexStrSB.Clear();
                        }

                        // "[]" gives an empty indexStr.
                        if (input[i] == ']')
                        {
                            state = ParseState.CloseSquareBracket;
                        }
                        else
                        {
                            indexStrSB.Append(input[i]);
                            state = ParseState.Index;
                        }
                        break;

                    case ParseState.Index:
                        if (isLegacy == true || (isPropQuoted == true && antiQuote == '\0'))
                            throw new NotSupportedException();

                        if (isPropQuoted == true && input[i] == antiQuote)
                            throw new NotSupportedException();
                        else if (input[i] == ']')
                            state = ParseState.CloseSquareBracket;
                        else
                        {
                            indexStrSB.Append(input[i]);
                            state = ParseState.Index;
                        }
                        break;

                    case ParseState.CloseSquareBracket:
                        if (isLegacy == true)
                            throw new NotSupportedException();


                        // ']' ends the index only when '#' follows; otherwise it stays in the
                        // index text.
                        if (input[i] == '#')
                        {
                            state = ParseState.CloseBracket;
                        }
                        else
                        {
                            if (input[i] == ']')
                            {
                                indexStrSB.Append("]");
                                state = ParseState.CloseSquareBracket;
                            }
                            else
                            {
                                indexStrSB.Append("]" + input[i]);
                                state = ParseState.Index;
                            }
                        }
                        break;

                }
            }

            // True if at least one complete token was seen anywhere in the input; the out values
            // describe the last one, with regexStr and indexStr possibly left from an earlier one.
            return success;
        }

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns>A copy of this instance.</returns>
        public object Clone()
        {
            // Goes through the copy constructor, so the clone shares definition objects and has no
            // EscapeChars, IgnoreErrorTokens setting or event handlers.
            return new LFCTokenSubstituter(this);
        }


        /// <summary>
        /// Registers all system tokens defined in TokenLanguages.  Repeated invocations may register duplicate system tokens, but will not harm function.
        /// </summary>
        public void RegisterSystemTokens()
        {
            // The "%()%" format token defs.
            for (int i = 0; i < TokenProperties.Length; ++i)
            {
                // One PercentSign definition per entry of TokenProperties, named in every language
                // of TokenLanguages; the "" language gives the neutral name that ReplaceToken
                // tries last.
                LFCTokenDefinition tokenDef = new LFCTokenDefinition();
                tokenDef.Format = LFCTokenFormat.PercentSign;
                tokenDef.SourceLocation = LFCTokenSource.SystemProperty;
                tokenDef.SourceValue = TokenProperties[i];

                // Row i of TokenNames must line up with TokenProperties[i] and column j with
                // TokenLanguages[j]; a row shorter than TokenLanguages would throw
                // IndexOutOfRangeException here.
                for (int j = 0; j < TokenLanguages.Length; ++j)
                    tokenDef.AddName(TokenNames[i][j], TokenLanguages[j]);

                tokens.Add(tokenDef);

                // FindToken requires a definition's format to match the token's legacy flag, so a
                // DollarSign twin is registered for the same names to resolve in legacy tokens.
                LFCTokenDefinition formatDef = (LFCTokenDefinition)tokenDef.Clone();
                formatDef.Format = LFCTokenFormat.DollarSign;
                tokens.Add(formatDef);
            }

            // Definition for the %(Parent)% token.
            LFCTokenDefinition parentDef = new LFCTokenDefinition();
            parentDef.Format = LFCTokenFormat.PercentSign;
            // A variable template field takes its field name from the token's property, and
            // ObjectType "PARENT" makes DefaultSubstitutionContext read it from the parent folder,
            // as in "%(parent:Title)".
            parentDef.SourceLocation = LFCTokenSource.VariableTemplateField;
            parentDef.ObjectType = "PARENT";
            parentDef.AddName("parent");
            for (int i = 0; i < TokenLanguages.Length; ++i)
                parentDef.AddName(LocalizedParent[i], TokenLanguages[i]);
            tokens.Add(parentDef);

            // Definition for the $(Parent)$ token.
            LFCTokenDefinition legacyParentDef = (LFCTokenDefinition)parentDef.Clone();
            // Legacy twin, registered for the same reason as the system-token twins.
            legacyParentDef.Format = LFCTokenFormat.DollarSign;
            tokens.Add(legacyParentDef);


        }

        /// <summary>
        /// Registers the date and time system tokens defined in TokenLanguages.  Repeated invocations may register duplicate system tokens, but will not harm function.
        /// </summary>
        public void RegisterSystemDateTimeTokens()
        {
            // Only the three clock tokens are registered; names are read from TokenNames, whose
            // first three rows equal DateTimeTokenNames, and properties from
            // DateTimeTokenProperties in the same order.
            for (int i = 0; i < DateTimeTokenNames.Length; ++i)
            {
                LFCTokenDefinition tokenDef = new LFCTokenDefinition();
                tokenDef.Format = LFCTokenFormat.PercentSign;
                tokenDef.SourceLocation = LFCTokenSource.SystemProperty;
                tokenDef.SourceValue = DateTimeTokenProperties[i];

                for (int j = 0; j < TokenLanguages.Length; ++j)
                    tokenDef.AddName(TokenNames[i][j], TokenLanguages[j]);

                tokens.Add(tokenDef);

                LFCTokenDefinition formatDef = (LFCTokenDefinition)tokenDef.Clone();
                formatDef.Format = LFCTokenFormat.DollarSign;
                tokens.Add(formatDef);
            }
        }

        // regularExpression is the raw regular expression
        private bool ReplaceToken(ILfLocale locale, ILFCTokenSubstitutionContext context, bool isLegacy,
                                  string token, string propName, string format, StringBuilder output,
                                  string regularExpression = "", string indexStr = "")
        {
            // An empty name, as in "%()", fails, so the caller copies the token text unchanged.
            if (string.IsNullOrEmpty(token))
                return false;

            // Try to find the token definition in the list.
            LFCTokenDefinition tokenDef = null;
            // The outer loop is over definitions: each one is tried with the locale name, then the
            // token spelling, then the neutral "" name, so an earlier definition matched only by
            // its neutral name beats a later one matched by the locale name.
            for (int i = 0; i < tokens.Count; ++i)
            {
                bool found = false;
                if (!string.IsNullOrEmpty(locale.LocaleName))
                    found = FindToken(tokens[i], token, isLegacy, locale.LocaleName);
                if (found == false && !string.IsNullOrEmpty(locale.TokenSpelling))
                    found = FindToken(tokens[i], token, isLegacy, locale.TokenSpelling);
                if (found == false)
                    found = FindToken(tokens[i], token, isLegacy, "");

                if (found == true)
                {
                    tokenDef = tokens[i];

                    break;
                }
            }

            // Allow client to augment with their own handling.
            if (this.OnProcessingToken != null)
            {
                // The handler receives the raw name, the context and the definition found, which
                // may be null; a non-null return replaces it, while null keeps the lookup result.
                LFCTokenDefinition newDef = this.OnProcessingToken(token, context, tokenDef);
                if (newDef != null)
                {
                    tokenDef = newDef;
                }
            }

            // Unknown names report false so the caller keeps the original text.
            if (tokenDef == null)
                return false;

            // Calculate the property.
            object tokenValue;
            // A Delegate definition without a callback falls to the switch, which has no Delegate
            // case and reports false.
            if (tokenDef.SourceLocation == LFCTokenSource.Delegate && tokenDef.CustomCallback != null)
            {
                // The callback gets the token name and the raw property text, so "%(x:abc)" passes
                // "x" and "abc".
                tokenValue = tokenDef.CustomCallback(token, propName);
            }
            else
            {
                string objectType = tokenDef.ObjectType;

                switch (tokenDef.SourceLocation)
                {
                    case LFCTokenSource.FixedString:
                        // Fixed strings need no context and are formatted below by the runtime
                        // type of SourceValue.
                        tokenValue = tokenDef.SourceValue;
                        break;

                    case LFCTokenSource.SystemProperty:
                        // SourceValue must be a boxed LFCSystemProperty here, otherwise the
                        // unboxing cast throws InvalidCastException.
                        if ((LFCSystemProperty)tokenDef.SourceValue == LFCSystemProperty.Date
                            || (LFCSystemProperty)tokenDef.SourceValue == LFCSystemProperty.Time
                            || (LFCSystemProperty)tokenDef.SourceValue == LFCSystemProperty.DateTime)
                        {
                            // Clock tokens read the UTC clock directly, so they resolve even with
                            // a null context.
                            tokenValue = GetSystemTimeProperty((LFCSystemProperty)tokenDef.SourceValue);
                        }
                        else
                        {
                            // Entry and user properties need a context; without one the token
                            // stays as written.
                            if (context == null)
                                return false;

                            tokenValue = context.GetSystemProperty((LFCSystemProperty)tokenDef.SourceValue);
                        }
                        break;

                    case LFCTokenSource.FixedTemplateField:
                        if (context == null)
                            return false;

                        // SourceValue names the field, and ObjectType tells the context whether to
                        // read it from the entry or the parent folder.
                        tokenValue = context.GetFieldValue(objectType, (string)tokenDef.SourceValue);
                        break;

                    case LFCTokenSource.VariableTemplateField:
                        if (context == null)
                            return false;

                        // The field name comes from the token itself, so "%(parent:Title)" reads
                        // the parent folder's Title field.
                        tokenValue = context.GetFieldValue(objectType, propName);
                        break;
                    default:
                        return false;
                }
            }

            StringBuilder appendString = new StringBuilder();
            // A value that is not an IList is wrapped as one item so single and multi-valued
            // results share the loop below; a string is not an IList and stays whole.
            if (!(tokenValue is IList valueList)) {
                valueList = new List<object>();
                valueList.Add(tokenValue);
            }

            bool hasIndex = false;
            int parsedIndexThroughString = 0;
            // The index is used only when it parses as an int: "abc" or an empty index selects all
            // values, while a negative or too large index selects none, giving an empty
            // replacement that still counts as success.
            if (!string.IsNullOrEmpty(indexStr) && int.TryParse(indexStr, out parsedIndexThroughString))
            {
                hasIndex = true;
            }

            for (int i = 0; i < valueList.Count; i++)
            {
                // With index 1 and values [a, b, c] only "b" is formatted.
                if (hasIndex && (i != parsedIndexThroughString))
                {
                    continue;
                }
                object value = valueList[i];

                // Null values are skipped entirely.
                if (value == null) {
                    // Null items add nothing, not even a separator: [a, null, c] becomes "a;c".
                    continue;
                }

                // apply formatting
                string appendString1;

                Type valueType = value.GetType();
                // Numeric types in this list go through FormatInt, floating and decimal ones
                // included; any type not matched by a branch below is written with ToString.
                if (valueType == typeof(int) || valueType == typeof(uint) || valueType == typeof(short) ||
                    valueType == typeof(ushort) || valueType == typeof(float) || valueType == typeof(double) ||
                    valueType == typeof(long) || valueType == typeof(ulong) || valueType == typeof(decimal)) {
                    appendString1 = FormatInt(locale, format, value);
                }
                else if (valueType == typeof(string) || valueType == typeof(char) || valueType == typeof(Guid)) {
                    // Strings, chars and GUIDs ignore the format text.
                    appendString1 = value.ToString();
                }
                else if (valueType == typeof(DateTime)) {
                    // The && short-circuit casts SourceValue only for system-property definitions.
                    // Date-only output is used for the Date system property and for definitions
                    // whose ObjectType is DateToken; every other DateTime gets date and time.
                    if (tokenDef.SourceLocation == LFCTokenSource.SystemProperty && (LFCSystemProperty)tokenDef.SourceValue == LFCSystemProperty.Date)
                        appendString1 = FormatDate(locale, format, (DateTime)value);
                    else if (tokenDef.ObjectType == LFCTokenDefinition.DateToken)
                        appendString1 = FormatDate(locale, format, (DateTime)value);
                    else
                        appendString1 = FormatDateTime(locale, format, (DateTime)value);
                }
                else if (valueType == typeof(TimeOfDay)) {
                    appendString1 = FormatTime(locale, format, (TimeOfDay)value);
                }
                else if (valueType == typeof(LFCFieldValue)) {
                    LFCFieldValue fieldValue = (LFCFieldValue)value;
                    // Field values are formatted by their declared field type, not the runtime
                    // type of Data, so for the three date and time types Data must hold a DateTime
                    // or the cast throws InvalidCastException.
                    switch (fieldValue.DataType) {
                        case FieldType.DateTime:
                            appendString1 = FormatDateTime(locale, format, (DateTime)fieldValue.Data);
                            break;
                        case FieldType.Date:
                            appendString1 = FormatDate(locale, format, (DateTime)fieldValue.Data);
                            break;
                        case FieldType.Time:
                            // Time fields are stored as a DateTime; only its time of day is used.
                            appendString1 = FormatTime(locale, format, new TimeOfDay(((DateTime)fieldValue.Data).TimeOfDay));
                            break;
                        case FieldType.ShortInteger:
                        case FieldType.LongInteger:
                        case FieldType.Number:
                            appendString1 = FormatInt(locale, format, fieldValue.Data);
                            break;
                        default:
                            // Other field types, such as text, are rendered by the field value's
                            // own locale-aware ToString.
                            appendString1 = fieldValue.ToString(locale);
                            break;
                    }
                }
                else {
                    appendString1 = value.ToString();
                }

                // Make the result string null if the RegEx isn't found in the string
                if (!string.IsNullOrEmpty(regularExpression)) {
                    // The regex text is unescaped again for each value; an invalid escape gives
                    // null, which fails the token unless IgnoreErrorTokens is set.
                    string regexUnescaped = UnescapeRegularExpression(regularExpression);

                    if (regexUnescaped == null) {
                        if (!IgnoreErrorTokens)
                            return false;

                        // With IgnoreErrorTokens an empty pattern is used; it matches the empty
                        // string at position 0, so the value becomes "".
                        regexUnescaped = "";
                    }

                    // The value is replaced by what the pattern extracts, or "" when it does not
                    // match; null here means the pattern did not compile.
                    appendString1 = OutputFromRegularExpression(appendString1, regexUnescaped);

                    if (appendString1 == null) {
                        if (!IgnoreErrorTokens)
                            return false;

                        appendString1 = "";
                    }
                }

                // A separator is added only once something has been written, so values ["", "b"]
                // give "b", not ";b".
                if (appendString.Length > 0) appendString.Append(";");
                appendString.Append(appendString1);
            }
            string resultString = appendString.ToString();

            // Finally, escape the string, if necessary.
            if (EscapeChars != null && EscapeChars.Count > 0)
            {
                foreach (KeyValuePair<string, string> pair in EscapeChars)
                {
                    resultString = resultString.Replace(pair.Key, pair.Value);
                }
            }
            // The value lands at the current end of the caller's result, which is where the token
            // began, since the token text itself was never written.
            output.Append(resultString);
            return true;
        }

        private object GetSystemTimeProperty(LFCSystemProperty systemProperty)
        {
            // UTC, so the formatters, which convert only Local and Unspecified values, use it as
            // is.
            DateTime now = DateTime.UtcNow;

            switch (systemProperty)
            {
                case LFCSystemProperty.Date:
                    return now;
                case LFCSystemProperty.Time:
                    // Time keeps whole seconds and drops milliseconds.
                    return new TimeOfDay(now.Hour, now.Minute, now.Second);
                case LFCSystemProperty.DateTime:
                    return now;
                default:
                    // Only the three clock properties are expected, as ReplaceToken routes only
                    // those here.
                    throw new NotSupportedException("systemProperty");
            }
        }

        /// <summary>
        /// Order matters: RegisterSystemTokens pairs entry i with row i of TokenNames.
        /// </summary>
        private static readonly LFCSystemProperty[] TokenProperties =
        {
            LFCSystemProperty.Date,
            LFCSystemProperty.Time,
            LFCSystemProperty.DateTime,
            LFCSystemProperty.GCount,
            LFCSystemProperty.EntryId,
            LFCSystemProperty.EntryName,
            LFCSystemProperty.EntryUuid,
            LFCSystemProperty.ParentId,
            LFCSystemProperty.ParentName,
            LFCSystemProperty.ParentUuid,
            LFCSystemProperty.UserName,
            LFCSystemProperty.UserSid
        };

        /// <summary>
        /// Same order as the first three entries of TokenProperties and the first three rows of
        /// TokenNames.
        /// </summary>
        private static readonly LFCSystemProperty[] DateTimeTokenProperties =
{
            LFCSystemProperty.Date,
            LFCSystemProperty.Time,
            LFCSystemProperty.DateTime
        };

        /// <summary>
        /// Column order for TokenNames and LocalizedParent; the empty first entry is the neutral
        /// language that ReplaceToken falls back to.
        /// </summary>
        private static readonly string[] TokenLanguages =
        {
            "", "zh-Hans", "zh-Hant", "pt", "it", "fr", "es", "ar", "vi", "tr", "de"
        };

        /// <summary>
        /// Twelve rows, one per TokenProperties entry, each read at the column index of its
        /// language in TokenLanguages.
        /// </summary>
        private static readonly string[][] TokenNames =
        {
            new string[]{ "date", "日期", "日期", "data", "data", "date", "fecha", "التاريخ", "ngày", "tarih", "datum" },
            new string[]{ "time", "时间", "時間", "hora", "tempo", "heure", "hora", "الوقت", "giờ", "saat", "uhrzeit" },
            new string[]{ "datetime", "日期时间", "日期時間", "datahora", "datatempo", "dateheure", "fechahora", "تاريخ التاريخ_والوقت", "ngày_giờ", "tarihsaat", "datum_uhrzeit" },
            new string[]{ "gcount", "全局计数", "全域計數", "contagem_global", "conteggio_globale", "compte_global", "contador_global", "العدد_العام", "đếm_toàn_cục", "genelsayım", "repositoryzähler" },
            new string[]{ "id", "ID", "ID", "id", "id", "id", "id", "المعرف", "id", "id", "id" },
            new string[]{ "name", "名称", "名稱", "nome", "nome", "nom", "nombre", "الاسم", "tên", "ad", "entragsname" },
            new string[]{ "uuid", "UUID", "UUID", "uuid", "uuid", "uuid", "uuid", "المعرف_العالمي_الفريد", "uuid", "uuid", "uuid" },
            new string[]{ "parentid", "父ID", "父ID", "id_do_pai", "id_padre", "id_du_parent", "id_padre", "معرف_الأصل", "id_cha_mẹ", "üstklasörid", "übergeordnerte_id" },
            new string[]{ "parentname", "父名称", "父名稱", "nome_do_pai", "nome_padre", "nom_du_parent", "nombre_padre", "إاسم_الأصل", "tên_cha_mẹ", "üstklasöradı", "übergeordneter_name" },
            new string[]{ "parentuuid", "父UUID", "父UUID", "uuid_do_pai", "uuid_padre", "parentuuid", "uuid_padre", "معرف_الأصل_العالمي_الفري", "uuid_cha_mẹ", "üst_uuid", "übergeordnerte_uuid" },
            new string[]{ "username", "用户名", "使用者名稱", "nome_de_usuário", "nome_utente", "nom_utilisateur", "nombre_de_usuario", "اسم_المستخدم", "tên_người_dùng", "kullanıcıadı", "benutzername" },
            new string[]{ "usersid", "用户SID", "使用者SID", "sid_de_usuário", "sid_utente", "sid_utilisateur", "sid_de_usuario", "معرف_أمان_المستخدم", "sid_người_dùng" , "kullanıcıgid", "benutzer_sid" }
        };

        /// <summary>
        /// Only its length bounds the loop in RegisterSystemDateTimeTokens.
        /// </summary>
        private static readonly string[][] DateTimeTokenNames =
        {
            new string[]{ "date", "日期", "日期", "data", "data", "date", "fecha", "التاريخ", "ngày", "tarih", "datum" },
            new string[]{ "time", "时间", "時間", "hora", "tempo", "heure", "hora", "الوقت", "giờ", "saat", "uhrzeit" },
            new string[]{ "datetime", "日期时间", "日期時間", "datahora", "datatempo", "dateheure", "fechahora", "تاريخ التاريخ_والوقت", "ngày_giờ", "tarihsaat", "datum_uhrzeit" }
        };
        /// <summary>
        /// One name per TokenLanguages column for the parent token.
        /// </summary>
        private static readonly string[] LocalizedParent =
        {
            "parent", "父级", "父級", "pai", "padre", "parent", "padre", "الأصل", "cha_mẹ", "üstklasör", "übergeordnetes"
        };

        /// <summary>
        /// Binds token lookups to one repository entry, its session and its parent folder, all
        /// captured when the context is built.
        /// </summary>
        private class DefaultSubstitutionContext : ILFCTokenSubstitutionContext
        {
            public DefaultSubstitutionContext(EntryInfo entry)
            {
                this.session = entry.Session;
                this.entryInfo = entry;
                // An entry with Id 1 is used as its own parent folder and must then be a
                // FolderInfo, or the cast throws InvalidCastException; any other entry fetches its
                // parent folder once, here.
                this.folderInfo = entry.Id == 1 ? (FolderInfo)entry : entry.GetParentFolder();
            }

            /// <summary>
            /// Values are read at call time, so clock tokens show the moment of substitution; Date
            /// and DateTime return the same UTC value type.
            /// </summary>
            public object GetSystemProperty(LFCSystemProperty systemProperty)
            {
                switch (systemProperty)
                {
                    case LFCSystemProperty.Date:
                        return DateTime.UtcNow;
                    case LFCSystemProperty.Time:
                        DateTime now1 = DateTime.UtcNow;
                        return new TimeOfDay(now1.Hour, now1.Minute, now1.Second);
                    case LFCSystemProperty.DateTime:
                        return DateTime.UtcNow;
                    case LFCSystemProperty.GCount:
                        // A new RepositoryOptions is built on each call to read the counter value.
                        RepositoryOptions ro = new RepositoryOptions(this.session);
                        return ro.CounterTokenValue;
                    case LFCSystemProperty.EntryId:
                        return this.entryInfo.Id;
                    case LFCSystemProperty.EntryName:
                        return this.entryInfo.Name;
                    case LFCSystemProperty.EntryUuid:
                        return this.entryInfo.Uuid;
                    case LFCSystemProperty.ParentId:
                        // Parent values come from the folder captured by the constructor and are
                        // not re-read.
                        return this.folderInfo.Id;
                    case LFCSystemProperty.ParentName:
                        return this.folderInfo.Name;
                    case LFCSystemProperty.ParentUuid:
                        return this.folderInfo.Uuid;
                    case LFCSystemProperty.UserName:
                        return this.session.UserName;
                    case LFCSystemProperty.UserSid:
                        // UserSid returns the Value of the session's UserIdentity.
                        return this.session.UserIdentity.Value;
                    default:
                        throw new NotSupportedException("systemProperty");
                }
            }

            /// <summary>
            /// Builds an LFCFieldValue whose type and formatting come from the field definition, so
            /// ReplaceToken can format Data by declared field type.
            /// </summary>
            public LFCFieldValue GetFieldValue(string objectType, string fieldName)
            {
                LFCFieldValue fieldValue = new LFCFieldValue();

                // Field metadata is looked up by name for the session before the object type is
                // checked.
                FieldInfo fieldInfo = Field.GetInfo(fieldName, this.session);

                fieldValue.DataType = fieldInfo.FieldType;
                fieldValue.Format = fieldInfo.Format;
                fieldValue.Currency = fieldInfo.Currency;
                fieldValue.FormatPattern = fieldInfo.FormatPattern;

                // ObjectType is compared ignoring case, so "parent" and "PARENT" both read from
                // the parent folder.
                if (string.Compare(objectType, "PARENT", true) == 0)
                    fieldValue.Data = this.folderInfo.GetFieldValue(fieldName);
                else if (string.Compare(objectType, "ENTRY", true) == 0)
                {
                    // Entries of type Error cannot supply field values and raise
                    // NotSupportedException, as does any object type other than PARENT or ENTRY.
                    if (this.entryInfo.EntryType != EntryType.Error)
                        fieldValue.Data = this.entryInfo.GetFieldValue(fieldName);
                    else
                        throw new NotSupportedException(objectType);
                }
                else
                    throw new NotSupportedException(objectType);

                return fieldValue;
            }

            /// <summary>
            /// Set once by the constructor and held for the context's lifetime.
            /// </summary>
            private readonly Session session;
            private readonly EntryInfo entryInfo;
            private readonly FolderInfo folderInfo;
        }

        /// <summary>
        /// States walked by the three scanners, SubstituteTokens, ParseTokenString and
        /// GetTokensWithIndexDefined, which share the same token grammar.
        /// </summary>
        private enum ParseState
        {
            Normal = 0,
            Percent = 1,
            TokenName = 2,
            PropertyNameBegin = 3,
            PropertyName = 4,
            PropertyNameQuote = 5,
            FormatBegin = 6,
            Format = 7,
            FormatQuote = 8,
            RegularBegin = 9,
            Regular = 10,
            RegualrQuote = 11,
            RegularClose = 12,
            Sharp = 13,
            SharpStartIndex = 14,
            IndexBegin = 15,
            Index = 16,
            IndexClose = 17,
            CloseAngle = 18,
            CloseSquareBracket = 19,
            CloseBracket = 20
        }

        /// <summary>
        /// Extracts text from the first successful match only; later matches are ignored.
        /// </summary>
        private static string OutputFromRegularExpression(string source, string pattern)
        {
            Regex regex = null;
            try
            {
                // A pattern that does not compile reports null instead of throwing, which lets
                // ReplaceToken apply IgnoreErrorTokens.
                regex = new Regex(pattern);
            }
            catch (ArgumentException)
            {
                return null;
            }

            MatchCollection matches = regex.Matches(source);
            if (matches.Count > 0)
            {
                foreach (Match match in matches)
                {
                    if (match.Success)
                    {
                        // Groups[0] is the whole match, so a count above 1 means the pattern has
                        // capture groups: "(\d+)-(\d+)" on "12-34" yields "1234".
                        if (match.Groups.Count > 1)
                        {
                            // More than one group, which means we want to concatenate the capture groups.
                            StringBuilder resultStr = new StringBuilder();
                            // Tracks where the last appended group ends so a group nested in an
                            // earlier one is skipped: "((a)b)" on "ab" gives "ab", since group 2
                            // ends at 1, before group 1's end at 2.
                            int lastIndex = -1;
                            for (int i = 1; i < match.Groups.Count; i++)
                            {
                                Group group = match.Groups[i];
                                // Groups that did not take part in the match, such as an unused
                                // alternative, contribute nothing.
                                if (group.Success)
                                {
                                    int endPosition = group.Index + group.Value.Length;
                                    if (lastIndex < endPosition)
                                    {
                                        resultStr.Append(group.Value);
                                        lastIndex = endPosition;
                                    }
                                }
                            }
                            // Returns after the first match, so a pattern matching several times
                            // yields only the first.
                            return resultStr.ToString();
                        }
                        else
                        {
                            // There is only one group, so just return the whole match.
                            return match.Groups[0].Value;
                        }
                    }
                }
                // No usable match gives "", not null, so an unmatched value is replaced by
                // nothing.
                return string.Empty;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The token syntax escapes with '/': "//" is '/' and "/#" is '#'. A bare '#', or a '/'
        /// before any other character or at the end, is invalid and gives null. For "a/#b" the
        /// pattern is "a#b"; backslashes pass through untouched.
        /// </summary>
        private static string UnescapeRegularExpression(string regstring)
        {
            StringBuilder regex = new StringBuilder(regstring.Length);

            for (int i = 0; i < regstring.Length; ++i)
            {
                if (regstring[i] == '#')
                    return null;

                if (regstring[i] == '/')
                {
                    // Step past the '/' to read the escaped character.
                    ++i;
                    if (i == regstring.Length)
                        return null;

                    if (regstring[i] == '/')
                        regex.Append('/');
                    else if (regstring[i] == '#')
                        regex.Append('#');
                    else
                        return null;
                }
                else
                    regex.Append(regstring[i]);
            }

            return regex.ToString();
        }

        /// <summary>
        /// A definition matches when it covers localeName, one of its names for that locale equals
        /// the token under ordinal case-insensitive comparison, and it is DollarSign exactly when
        /// the token is legacy; "DATE" thus finds a definition named "date".
        /// </summary>
        private static bool FindToken(LFCTokenDefinition tokenDef, string token, bool isLegacy, string localeName)
        {
            string name;
            // DoesLocaleMatch yields the key under which GetNames lists that locale's names.
            if (tokenDef.DoesLocaleMatch(localeName, out name))
            {
                bool found = false;
                foreach (string otherName in tokenDef.GetNames(name))
                {
                    if (string.Compare(otherName, token, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        found = true;
                        break;
                    }
                }

                if (found && (tokenDef.Format == LFCTokenFormat.DollarSign) == isLegacy)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Maps an opening quote to its closing partner: a double or single quote closes itself,
        /// '[' closes with ']', and any other character gives '\0'.
        /// </summary>
        private static char GetAntiQuote(char ch)
        {
            switch (ch)
            {
                case '\"': return '\"';
                case '\'': return '\'';
                case '[': return ']';
            }

            return '\0';
        }

        /// <summary>
        /// Without a format, a fresh NumberFormat writes at most five fraction digits and no
        /// grouping separators; with a format, the locale's FormatCustom is used.
        /// </summary>
        private static string FormatInt(ILfLocale locale, string format, object value)
        {
            if (format.Length == 0)
            {
                using (NumberFormat defaultFormat = NumberFormat.CreateInstance())
                {
                    defaultFormat.MaximumFractionDigits = 5;
                    defaultFormat.IsGroupingUsed = false;

                    Type type = value.GetType();
                    // Small integer types are widened to int, floating and decimal to double, long
                    // and ulong to long; a ulong above long.MaxValue makes Convert.ToInt64 throw
                    // OverflowException, and other types raise NotSupportedException.
                    if (type == typeof(int) || type == typeof(uint) || type == typeof(short) || type == typeof(ushort) || type == typeof(sbyte) || type == typeof(byte))
                    {
                        int intValue = Convert.ToInt32(value);
                        return defaultFormat.Format(intValue);
                    }
                    else if (type == typeof(double) || type == typeof(decimal) || type == typeof(float))
                    {
                        double doubleValue = Convert.ToDouble(value);
                        // decimal is converted to double here, so digits beyond double precision
                        // are lost.
                        return defaultFormat.Format(doubleValue);
                    }
                    else if (type == typeof(long) || type == typeof(ulong))
                    {
                        long longValue = Convert.ToInt64(value);
                        return defaultFormat.Format(longValue);
                    }
                    else
                        throw new NotSupportedException("value");
                }
            }
            else
            {
                try
                {
                    // Any exception from custom formatting falls back to the value's ToString, so
                    // a bad format gives an unformatted number rather than failing the token.
                    return locale.FormatCustom(value, format);
                }
                catch (Exception)
                {
                    return value.ToString();
                }
            }
        }

        private static string FormatDate(ILfLocale locale, string format, DateTime date)
        {
            // Local and Unspecified values are converted with ToUniversalTime, which treats
            // Unspecified as local time; Utc values are used as they are.
            DateTime utcDate = date;
            if (utcDate.Kind == DateTimeKind.Local || utcDate.Kind == DateTimeKind.Unspecified)
                utcDate = date.ToUniversalTime();

            // An empty format uses the locale's short date pattern, converted by
            // FromWinDatePattern.
            if (format.Length == 0)
                return locale.FormatCustom(utcDate, GetShortDatePattern(locale.LocaleName));
            else
                return locale.FormatCustom(utcDate, format);
        }

        private static string FormatDateTime(ILfLocale locale, string format, DateTime dateTime)
        {
            DateTime utcDateTime = dateTime;
            if (utcDateTime.Kind == DateTimeKind.Local || utcDateTime.Kind == DateTimeKind.Unspecified)
                utcDateTime = dateTime.ToUniversalTime();

            // An empty format joins the locale's short date and long time patterns with a space.
            if (format.Length == 0)
                return locale.FormatCustom(utcDateTime, GetShortDateTimePattern(locale.LocaleName));
            else
                return locale.FormatCustom(utcDateTime, format);
        }

        private static string FormatTime(ILfLocale locale, string format, TimeOfDay time)
        {
            // Times are passed as UTC; an empty format uses the locale's long time pattern.
            if (format.Length == 0)
                return locale.FormatCustom(time.ToUniversalTime(), GetLongTimePattern(locale.LocaleName));
            else
                return locale.FormatCustom(time.ToUniversalTime(), format);
        }

        private static string GetShortDateTimePattern(string localeName)
        {
            // Locale name to Lcid to a CultureInfo with user overrides; its .NET patterns are
            // converted before FormatCustom sees them, and the Locale is disposed once the pattern
            // is built.
            using (Locale lfLocale = Locale.CreateFromName(localeName))
            {
                System.Globalization.CultureInfo cultureInfo =
                     new System.Globalization.CultureInfo(lfLocale.Lcid, true);
                System.Globalization.DateTimeFormatInfo dateTimeFormat = cultureInfo.DateTimeFormat;
                string shortDatePattern = FromWinDatePattern(dateTimeFormat.ShortDatePattern);
                string longTimePattern = FromWinTimePattern(dateTimeFormat.LongTimePattern);

                // For patterns "M/d/yyyy" and "h:mm:ss tt" the result is "M/d/yyyy h:mm:ss a".
                return shortDatePattern + " " + longTimePattern;
            }
        }

        private static string GetShortDatePattern(string localeName)
        {
            using (Locale lfLocale = Locale.CreateFromName(localeName))
            {
                System.Globalization.CultureInfo cultureInfo =
                     new System.Globalization.CultureInfo(lfLocale.Lcid, true);
                System.Globalization.DateTimeFormatInfo dateTimeFormat = cultureInfo.DateTimeFormat;

                return FromWinDatePattern(dateTimeFormat.ShortDatePattern);
            }
        }

        private static string GetLongTimePattern(string localeName)
        {
            using (Locale lfLocale = Locale.CreateFromName(localeName))
            {
                System.Globalization.CultureInfo cultureInfo =
                     new System.Globalization.CultureInfo(lfLocale.Lcid, true);
                System.Globalization.DateTimeFormatInfo dateTimeFormat = cultureInfo.DateTimeFormat;

                return FromWinTimePattern(dateTimeFormat.LongTimePattern);
            }
        }

        private static string FromWinTimePattern(string pattern)
        {
            // An empty pattern gives null, which is passed on to FormatCustom unchanged.
            if (String.IsNullOrEmpty(pattern))
                return null;

            StringBuilder sb = new StringBuilder(pattern);
            // "tt" is replaced before "t" so a two-letter AM/PM marker becomes a single "a", not
            // "aa": "h:mm tt" gives "h:mm a".
            sb = sb.Replace("tt", "a");
            sb = sb.Replace("t", "a");

            return sb.ToString();
        }

        private static string FromWinDatePattern(string pattern)
        {
            if (String.IsNullOrEmpty(pattern))
                return null;

            // Replacements run from longest to shortest so "dddd" becomes "EEEE" instead of "EEE"
            // plus a stray "d"; "dddd, MMMM d, yyyy" becomes "EEEE, MMMM d, yyyy".
            StringBuilder sb = new StringBuilder(pattern);
            sb = sb.Replace("DDDD", "EEEE");
            sb = sb.Replace("Dddd", "EEEE");
            sb = sb.Replace("dddd", "EEEE");
            sb = sb.Replace("DDD", "EEE");
            sb = sb.Replace("Ddd", "EEE");
            sb = sb.Replace("ddd", "EEE");

            // Upper-case D forms left after the day-name pass are lowered, so "DD" and "D" become
            // day-of-month "dd" and "d"; lower-case "dd" and "d" stay.
            sb = sb.Replace("DD", "dd");
            sb = sb.Replace("Dd", "dd");
            sb = sb.Replace("D", "d");

            // The era marker "gg" becomes "G".
            sb = sb.Replace("gg", "G");
            return sb.ToString();
        }

        /// <summary>
        /// Counts how many values a token would produce, with the same lookup order as ReplaceToken
        /// but non-legacy matching and no OnProcessingToken handler; an unknown token counts 0, a
        /// single value 1, and a list its full Count including null items.
        /// </summary>
        private int GetTokenValueCount(ILFCTokenSubstitutionContext context, ILfLocale locale, string token, string propName) {

            LFCTokenDefinition tokenDef = null;
            bool isLegacy = false;
            for (var i = 0; i < this.tokens.Count; i++) {
                var found = false;
                if (!string.IsNullOrEmpty(locale.LocaleName)) found = FindToken(tokens[i], token, isLegacy, locale.LocaleName);
                if (!found && !string.IsNullOrEmpty(locale.TokenSpelling)) found = FindToken(tokens[i], token, isLegacy, locale.TokenSpelling);
                if (!found) found = FindToken(tokens[i], token, isLegacy, "");

                if (found) {
                    tokenDef = this.tokens[i];
                    break;
                }
            }

            if (tokenDef == null) return 0;

            // Calculate the property.
            object tokenValue;
            if (tokenDef.SourceLocation == LFCTokenSource.Delegate && tokenDef.CustomCallback != null) {
                tokenValue = tokenDef.CustomCallback(token, propName);
            }
            else {
                var objectType = tokenDef.ObjectType;

                switch (tokenDef.SourceLocation) {
                    case LFCTokenSource.FixedString:
                        tokenValue = tokenDef.SourceValue;
                        break;

                    case LFCTokenSource.SystemProperty:
                        // Here every system property, the clock ones included, needs a context, so
                        // with a null context they count 0.
                        if (context == null) return 0;
                        tokenValue = context.GetSystemProperty((LFCSystemProperty)tokenDef.SourceValue);
                        break;

                    case LFCTokenSource.FixedTemplateField:
                        if (context == null) return 0;
                        tokenValue = context.GetFieldValue(objectType, (string)tokenDef.SourceValue);
                        break;

                    case LFCTokenSource.VariableTemplateField:
                        if (context == null) return 0;
                        tokenValue = context.GetFieldValue(objectType, propName);
                        break;
                    default:
                        return 0;
                }
            }

            if (!(tokenValue is IList valueList)) {
                // Non-list values, strings included, count as one.
                return 1;
            }

            return valueList.Count;
        }

        /// <summary>
        /// Expansion runs with no entry context and its own offline locale.
        /// </summary>
        private string PreProcessInput(string input) {
            using (Utils.LFOfflineLocale locale = new Utils.LFOfflineLocale())
                return PreProcessInput(input, null, locale);
        }

        /// <summary>
        /// Expands each LFCReStr(index,text,delimiter) formula into text repeated once per value,
        /// with tokens whose index equals index numbered 0, 1, 2 and the copies joined by
        /// delimiter. "LFCReStr(n,*%(f;#[n]#)*,-)" with f resolving to three values becomes
        /// "%(f;#[0]#)-%(f;#[1]#)-%(f;#[2]#)".
        /// </summary>
        private string PreProcessInput(string input, ILFCTokenSubstitutionContext context, ILfLocale locale) {
            // Null or empty input comes back as it is.
            if (string.IsNullOrEmpty(input)) {
                return input;
            }

            string functionString = "LFCReStr";
            StringBuilder temp = new StringBuilder(input.Length);
            // Formulas are handled from the last occurrence backwards, so a formula nested in an
            // outer one's arguments is expanded first and the outer one sees its result.
            int start = input.LastIndexOf(functionString);
            int remainingStart = input.Length;
            while (start != -1) {
                // The argument parser sees the text right after the function name, which must
                // begin with '('.
                string input1 = input.Substring(start + functionString.Length);

                temp.Clear();
                // Only a well-formed call with exactly three arguments is expanded; arguments are
                // not trimmed, so "LFCReStr(n, x, -)" uses " x" as text and " -" as delimiter.
                if (GetFormulaArguments(input1, out List<string> arguments, out int formulaLength) && arguments.Count == 3) {
                    string indexIdentifier = arguments[0];
                    string textString = arguments[1];
                    string delimiter = arguments[2];

                    // formulaLength now spans the name and the argument list, so start +
                    // formulaLength is the first character after ')'.
                    formulaLength += functionString.Length;
                    // temp begins with the text after the formula; the expansion is inserted in
                    // front of it.
                    temp.Insert(0, input.Substring(start + formulaLength, input.Length - start - formulaLength));

                    StringBuilder formula = new StringBuilder(textString.Length);

                    // A fresh GUID string marks where the index number goes, so it can be replaced
                    // later without touching other text.
                    string guid = Guid.NewGuid().ToString();
                    string modifiedStr = String.Empty;
                    // The copy count is the smallest value count among matching tokens; with no
                    // matching token it is 0 and the formula is replaced by nothing.
                    int numOfString = GetTokensWithIndexDefined(textString, indexIdentifier, locale, context, guid, out modifiedStr);

                    if (numOfString > 0) {
                        for (int i = 0; i < numOfString; i++) {
                            // Copy i has every placeholder replaced by i.
                            formula.Append(ReplaceGuid(modifiedStr, guid, i));

                            if (i < numOfString - 1)
                            {
                                // The delimiter goes only between copies, not after the last.
                                formula.Append(delimiter);
                            }
                        }
                    }

                    temp.Insert(0, formula);
                }
                else {
                    // An unparsable formula is kept as written, name included.
                    temp.Insert(0, input.Substring(start, input.Length - start));
                }

                // remainingStart marks where the handled tail begins; after the loop everything
                // before it is prepended.
                remainingStart = start;
                // The input is rebuilt with the expansion in place, so outer formulas found later
                // see expanded text.
                input = input.Substring(0, start) + temp.ToString();

                if (start > 0) {
                    // Searches backwards from start - 1 over start characters, so only the text
                    // before the formula just handled is searched.
                    start = input.LastIndexOf(functionString, start - 1, start);
                }
                else {
                    start = -1;
                }
            }

            // temp holds the input from the last handled formula on; with no formula it is empty
            // and remainingStart is the full length, so the whole input is returned.
            temp.Insert(0, input.Substring(0, remainingStart));

            return temp.ToString();
        }

        /// <summary>
        /// Splits "(a,b,c)" into its arguments and reports in formulaLength the position just past
        /// the closing ')'. An argument wrapped in '*' may contain ',' and ')', and "**" inside it
        /// stands for one '*'; "*a,b*" gives "a,b".
        /// </summary>
        private bool GetFormulaArguments(string input, out List<string> arguments, out int formulaLength) {
            bool success = false;

            var sb = new StringBuilder();
            arguments = new List<string>();
            formulaLength = 0;

            FormulaParseState state = FormulaParseState.Normal;
            for (int i = 0; i < input.Length; ++i) {
                switch (state) {
                    case FormulaParseState.Normal:
                    // The first character must be '(': "LFCReStr (" with a space fails, and the
                    // formula is left as is.
                    if (input[i] == '(') {
                        state = FormulaParseState.ArgumentBegin;
                    }
                    else {
                        return success;
                    }
                    break;

                    case FormulaParseState.ArgumentBegin:
                    if (input[i] == '*') {
                        state = FormulaParseState.ArgumentWithAsterisk;
                    }
                    else if (input[i] == ',') {   //The new argument begins if meet the ','
                        // ',' ends the current argument, which may be empty, so "(,x,)" gives "",
                        // "x" and "".
                        arguments.Add(sb.ToString());
                        sb.Clear();
                        state = FormulaParseState.ArgumentBegin;
                    }
                    else if (input[i] == ')') {
                        // ')' ends the list; the current argument is added as the last one.
                        success = true;
                        arguments.Add(sb.ToString());
                        sb.Clear();
                        // i + 1 counts through ')', e.g. 3 for "(a)".
                        formulaLength = i + 1;
                    }
                    else {
                        sb.Append(input[i]);
                        state = FormulaParseState.Argument;
                    }
                    break;

                    case FormulaParseState.Argument:
                    if (input[i] == ',') {
                        arguments.Add(sb.ToString());
                        sb.Clear();
                        state = FormulaParseState.ArgumentBegin;
                    }
                    else if (input[i] == ')') {
                        // An unquoted argument ends at the first ')', so text holding a token such
                        // as "%(f)" must be wrapped in '*'.
                        success = true;
                        arguments.Add(sb.ToString());
                        sb.Clear();
                        formulaLength = i + 1;
                    }
                    else {
                        sb.Append(input[i]);
                    }
                    break;

                    case FormulaParseState.ArgumentWithAsterisk:
                    // A '*' may close the quoted argument or, if doubled, be a literal '*'; the
                    // Asterisk state decides.
                    if (input[i] == '*') {
                        state = FormulaParseState.Asterisk;
                    }
                    else {
                        sb.Append(input[i]);
                    }
                    break;

                    case FormulaParseState.Asterisk:
                    if (input[i] == '*') {
                        sb.Append(input[i]);
                        state = FormulaParseState.ArgumentWithAsterisk;
                    }
                    else if (input[i] == ',') {
                        arguments.Add(sb.ToString());
                        sb.Clear();
                        state = FormulaParseState.ArgumentBegin;
                    }
                    else if (input[i] == ')') {
                        success = true;
                        arguments.Add(sb.ToString());
                        sb.Clear();
                        formulaLength = i + 1;
                    }
                    else {
                        // After a closing '*' only ',' or ')' may follow; anything else fails the
                        // whole formula.
                        return success;
                    }
                    break;

                }

                // Parsing stops at the first completing ')', so the text after the formula is left
                // for the caller.
                if (success) {
                    break;
                }
            }

            // Input that ends before a completing ')' returns false.
            return success;
        }

        /// <summary>
        /// Copies input while rewriting each token whose index equals indexIdentifier, such as
        /// "%(f;#[n]#)", so the index becomes guid, and returns the smallest value count among
        /// those tokens, or 0 when none match. Other text and tokens are copied unchanged for the
        /// later substitution pass.
        /// </summary>
        private int GetTokensWithIndexDefined(string input, string indexIdentifier, ILfLocale locale, ILFCTokenSubstitutionContext context, string guid, out string outputString) {
            // -1 means no matching token has been seen; the first match sets it.
            int min = -1;
            StringBuilder tokenName = new StringBuilder();
            StringBuilder propName = new StringBuilder();
            StringBuilder indexStr = new StringBuilder();
            bool isLegacy = false;
            bool isPropQuoted = false;
            bool success = false;
            char antiQuote = '\0';

            int tokenStart = 0;
            // Position of the first index character, used to splice the placeholder over the
            // identifier.
            int tokenIndexStart = 0;
            StringBuilder result = new StringBuilder(input.Length);

            ParseState state = ParseState.Normal;
            for (int i = 0; i < input.Length; ++i) {
                switch (state) {
                    case ParseState.Normal:
                    if (input[i] == '%')
                        state = ParseState.Percent;
                    else
                        result.Append(input[i]);
                    break;

                    case ParseState.Percent:
                    if (input[i] == '%') {
                        // "%%" is kept doubled so the later substitution pass still treats it as
                        // an escaped percent sign.
                        result.Append("%%");
                        state = ParseState.Normal;
                    }
                    else if (input[i] == '(') {
                        tokenStart = i - 1;
                        tokenName.Length = 0;
                        propName.Length = 0;
                        indexStr.Length = 0;
                        isLegacy = false;
                        state = ParseState.TokenName;
                    }
                    else {
                        result.Append('%');
                        result.Append(input[i]);
                        state = ParseState.Normal;
                    }
                    break;

                    case ParseState.TokenName:
                    if (input[i] == ':')
                        state = ParseState.PropertyNameBegin;
                    else if (input[i] == ';' && isLegacy == false) {
                        if (tokenName.Length == 0) {
                            result.Append(input, tokenStart, i - tokenStart + 1);
                            state = ParseState.Normal;
                        }
                        else {
                            state = ParseState.FormatBegin;
                        }
                    }
                    else if (input[i] == '$' && isLegacy == true || input[i] == ')' && isLegacy == false) {
                        // Tokens without an index are never candidates and are copied verbatim.
                        result.Append(input, tokenStart, i - tokenStart + 1);
                        state = ParseState.Normal;
                        tokenName.Length = 0;
                    }
                    else if (input[i] == '%') {
                        result.Append(input, tokenStart, i - tokenStart);
                        state = ParseState.Percent;
                        tokenName.Length = 0;
                    }
                    else
                        tokenName.Append(input[i]);
                    break;

                    case ParseState.PropertyNameBegin:
                    if (propName.Length != 0)
                        throw new NotSupportedException();

                    if (input[i] == '[') {
                        isPropQuoted = true;
                        state = ParseState.PropertyName;
                    }
                    else if (input[i] == ';' && isLegacy == false)
                        state = ParseState.FormatBegin;
                    else if (input[i] == '$' && isLegacy == true || input[i] == ')' && isLegacy == false) {
                        result.Append(input, tokenStart, i - tokenStart + 1);
                        state = ParseState.Normal;
                        tokenName.Length = 0;
                    }
                    else {
                        isPropQuoted = false;
                        propName.Append(input[i]);
                        state = ParseState.PropertyName;
                    }
                    break;

                    case ParseState.PropertyName:
                    if (input[i] == ']' && isPropQuoted == true)
                        state = ParseState.PropertyNameQuote;
                    else if (input[i] == ';' && isLegacy == false && isPropQuoted == false)
                        state = ParseState.FormatBegin;
                    else if (isPropQuoted == false && (input[i] == '$' && isLegacy == true || input[i] == ')' && isLegacy == false)) {
                        result.Append(input, tokenStart, i - tokenStart + 1);
                        state = ParseState.Normal;
                        tokenName.Length = 0;
                    }
                    else
                        propName.Append(input[i]);
                    break;

                    case ParseState.PropertyNameQuote:
                    if (isPropQuoted == false)
                        throw new NotSupportedException();

                    if (input[i] == ']') {
                        propName.Append(']');
                        state = ParseState.PropertyName;
                    }
                    else if (input[i] == ';' && isLegacy == false)
                        state = ParseState.FormatBegin;
                    else if (input[i] == '$' && isLegacy == true || input[i] == ')' && isLegacy == false) {
                        result.Append(input, tokenStart, i - tokenStart + 1);
                        state = ParseState.Normal;
                        tokenName.Length = 0;
                    }
                    else {
                        result.Append(input, tokenStart, i - tokenStart + 1);
                        state = ParseState.Normal;
                    }
                    break;

                    case ParseState.FormatBegin:
                    // Format characters are not collected, since only the index matters here; they
                    // stay in the token text copied later.
                    if (input[i] == ')') {
                        result.Append(input, tokenStart, i - tokenStart + 1);
                        state = ParseState.Normal;
                        tokenName.Length = 0;
                    }
                    else if (input[i] == '#') {
                        state = ParseState.Sharp;
                    }
                    else {
                        state = ParseState.Format;
                    }
                    break;

                    case ParseState.Format:
                    if (isLegacy == true || (isPropQuoted == true && antiQuote == '\0'))
                        throw new NotSupportedException();
                    if (isPropQuoted == true && input[i] == antiQuote)
                        state = ParseState.FormatQuote;
                    else if (input[i] == ')') {
                        result.Append(input, tokenStart, i - tokenStart + 1);
                        state = ParseState.Normal;
                        tokenName.Length = 0;
                    }
                    else if (input[i] == '#')
                        state = ParseState.Sharp;
                    break;

                    case ParseState.FormatQuote:
                    if (isLegacy == true || isPropQuoted == false || antiQuote == '\0')
                        throw new NotSupportedException();

                    if (input[i] == antiQuote) {
                        state = ParseState.Format;
                    }
                    else if (input[i] == ')') {
                        result.Append(input, tokenStart, i - tokenStart + 1);
                        state = ParseState.Normal;
                        tokenName.Length = 0;
                        indexStr.Length = 0;
                    }
                    else {
                        result.Append(input, tokenStart, i - tokenStart + 1);
                        state = ParseState.Normal;
                    }
                    break;

                    case ParseState.Sharp:
                    if (isLegacy == true)
                        throw new NotSupportedException();

                    if (input[i] == '<')
                        state = ParseState.RegularBegin;
                    else if (input[i] == ')') {
                        result.Append(input, tokenStart, i - tokenStart + 1);
                        state = ParseState.Normal;
                        tokenName.Length = 0;
                        indexStr.Length = 0;
                    }
                    else if (input[i] == '#') {
                        state = ParseState.Sharp;
                    }
                    else if (input[i] == '[') {
                        state = ParseState.IndexBegin;
                    }
                    else {
                        state = ParseState.Format;
                    }
                    break;

                    case ParseState.CloseAngle:
                    if (isLegacy == true)
                        throw new NotSupportedException();

                    if (input[i] == '#')
                        state = ParseState.RegularClose;
                    else {
                        if (input[i] == '>') {
                            state = ParseState.CloseAngle;
                        }
                        else {
                            state = ParseState.Regular;
                        }
                    }
                    break;

                    case ParseState.RegularClose:
                    if (isLegacy == true)
                        throw new NotSupportedException();

                    // ">##" leads to an index; ">#)" with no index is copied verbatim.
                    if (input[i] == '#') {
                        state = ParseState.SharpStartIndex;
                    }
                    else {
                        result.Append(input, tokenStart, i - tokenStart + 1);
                        state = ParseState.Normal;
                    }
                    break;

                    case ParseState.CloseBracket:
                    if (isLegacy == true)
                        throw new NotSupportedException();

                    // Only tokens ending in "]#)" can receive the placeholder.
                    if (input[i] == ')') {
                        // The index must equal the identifier exactly, case included, so "N" does
                        // not match "n".
                        if (string.Compare(indexStr.ToString(), indexIdentifier) == 0) {
                            // Each matching token can only lower min; with counts 3 and 2 the
                            // formula yields 2 copies.
                            int count = this.GetTokenValueCount(context, locale, tokenName.ToString(), propName.ToString());
                            if (min == -1) {
                                min = count;
                            }
                            else if (count < min) {
                                min = count;
                            }

                            success = true;
                            // For "%(f;#[n]#)" the '[' is at 5 and tokenIndexStart is 6: "%(f;#["
                            // is copied, then the guid, then "]#)", giving "%(f;#[" + guid +
                            // "]#)".
                            result.Append(input, tokenStart, tokenIndexStart - tokenStart);
                            result.Append(guid);
                            // The length i - tokenIndexStart - indexIdentifier.Length + 1 copies
                            // from just after the identifier through ')', i.e. 9 - 6 - 1 + 1 = 3
                            // characters in the example.
                            result.Append(input, tokenIndexStart + indexIdentifier.Length, i - tokenIndexStart - indexIdentifier.Length + 1);
                        }
                        else
                            result.Append(input, tokenStart, i - tokenStart + 1);
                        state = ParseState.Normal;
                        tokenName.Length = 0;
                        indexStr.Length = 0;
                    }
                    else {
                        result.Append(input, tokenStart, i - tokenStart + 1);
                        state = ParseState.Normal;
                    }
                    break;

                    case ParseState.RegularBegin:
                    if (input[i] == '>')
                        state = ParseState.CloseAngle;
                    else {
                        state = ParseState.Regular;
                    }
                    break;

                    case ParseState.Regular:
                    if (isLegacy == true || (isPropQuoted == true && antiQuote == '\0'))
                        throw new NotSupportedException();

                    if (isPropQuoted == true && input[i] == antiQuote)
                        state = ParseState.RegualrQuote;
                    else if (input[i] == '>')
                        state = ParseState.CloseAngle;
                    else {
                        state = ParseState.Regular;
                    }
                    break;

                    case ParseState.RegualrQuote:
                    if (isLegacy == true || isPropQuoted == false || antiQuote == '\0')
                        throw new NotSupportedException();

                    if (input[i] == antiQuote) {
                        state = ParseState.Regular;
                    }
                    else if (input[i] == '>')
                        state = ParseState.CloseAngle;
                    else {
                        result.Append(input, tokenStart, i - tokenStart + 1);
                        state = ParseState.Normal;
                    }
                    break;

                    case ParseState.SharpStartIndex:
                    if (isLegacy == true)
                        throw new NotSupportedException();

                    if (input[i] == '[') {
                        state = ParseState.IndexBegin;
                    }
                    else {
                        result.Append(input, tokenStart, i - tokenStart + 1);
                        state = ParseState.Normal;
                    }
                    break;

                    case ParseState.IndexBegin:
                    if (isLegacy == true)
                        throw new NotSupportedException();

                    if (indexStr.Length != 0) {
                        indexStr.Clear();
                    }

                    if (input[i] == ']') {
                        state = ParseState.CloseSquareBracket;
                    }
                    else {
                        indexStr.Append(input[i]);
                        // Recorded at the first index character, so an index continued past a "]x"
                        // sequence still starts here.
                        tokenIndexStart = i;
                        state = ParseState.Index;
                    }
                    break;

                    case ParseState.Index:
                    if (isLegacy == true || (isPropQuoted == true && antiQuote == '\0')) {
                        throw new NotSupportedException();
                    }

                    if (isPropQuoted == true && input[i] == antiQuote) {
                        throw new NotSupportedException();
                    }
                    else if (input[i] == ']') {
                        state = ParseState.CloseSquareBracket;
                    }
                    else {
                        indexStr.Append(input[i]);
                        state = ParseState.Index;
                    }
                    break;

                    case ParseState.CloseSquareBracket:
                    if (isLegacy == true)
                        throw new NotSupportedException();

                    if (input[i] == '#') {
                        state = ParseState.CloseBracket;
                    }
                    else {
                        if (input[i] == ']') {
                            indexStr.Append("]");
                            state = ParseState.CloseSquareBracket;
                        }
                        else {
                            indexStr.Append("]" + input[i]);
                            state = ParseState.Index;
                        }
                    }
                    break;

                    default:
                    break;

                }
            }

            // With no matching token the text is returned unchanged and the count is 0, which
            // makes the caller drop the formula.
            if (success == false) {
                outputString = input;
                return 0;
            }
            else {
                if (state == ParseState.Percent) {
                    result.Append('%');
                }
                else if (state != ParseState.Normal) {
                    // An unfinished trailing token is copied as written, except that one opening
                    // at index 0 raises NotSupportedException.
                    if (tokenStart == 0) {
                        throw new NotSupportedException();
                    }
                    result.Append(input, tokenStart, input.Length - tokenStart);
                }

                outputString = result.ToString();

                // The smallest count, which is 0 if any matching token does not resolve.
                return min;
            }
        }

        /// <summary>
        /// Replaces every placeholder occurrence with the decimal index, so index 2 turns the
        /// example token into "%(f;#[2]#)".
        /// </summary>
        private string ReplaceGuid(string input, string guid, int index) {
            return input.Replace(guid, index.ToString());
        }
    }
}
