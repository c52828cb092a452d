/*
 * Builds a small pipeline of string functions from a definition element and applies it to text.
 * LoadFromChildren maps each child element's name to a split, substring or trim function and adds
 * it to a sequence; unknown names are logged and dropped. Calling the sequence feeds each
 * function's output into the next, in child order. The substring and split constructors check
 * their attributes, so a bad definition fails while loading rather than when called.
 */
using System;
using System.Linq;
using System.Xml;

using Obnevio.Connector.Models;

using Obnevio.Connector.Utils;
using System.Collections.Generic;

namespace Obnevio.Connector.Service
{
    internal class StringManipulation
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.StringManipulation");

        #region static methods

        /// <summary>
        /// A null element yields an empty sequence, whose Call returns its input unchanged.
        /// </summary>
        public static IStringFunction LoadFromChildren(CALDADORElementDef element)
        {
            StringFunctionSequence func = new StringFunctionSequence();
            if (element != null)
            {
                foreach (var child in element.Children)
                    func.Add(StringManipulation.Load(child));
            }
            return func;
        }



        private static IStringFunction Load(CALDADORElementDef element)
        {
            if (element == null) return null;
            if (string.IsNullOrEmpty(element.Name)) return null;
            // Names match case-insensitively, so "Split" and "SPLIT" both load SplitFunction.
            switch (element.Name.ToLowerInvariant())
            {
                case "split":
                    return new SplitFunction(element);
                case "substring":
                    return new SubstringFunction(element);
                case "trim":
                    return new TrimFunction(element);
            }
            log.InfoFormat("there is an element {0} which is not regonized as string function", element.Name);
            return null;
        }
        #endregion
        private class StringFunctionSequence : IStringFunction
        {
            List<IStringFunction> _functions=new List<IStringFunction>();
            public StringFunctionSequence()
            { }
            public void Add(IStringFunction function)
            {
                // Null entries from unrecognized elements are skipped here.
                if (function != null ) _functions.Add(function);
            }
            #region IStringFunction Members

            public string Call(string input)
            {
                string output = input;
                foreach (var func in _functions)
                    output = func.Call(output);
                return output;
            }

            #endregion
        }

        private class SubstringFunction : IStringFunction
        {
            /// <summary>
            /// Start is required, counts from 1, and must not be zero; a negative Start counts back
            /// from the end. Length is optional, and without it the rest of the string is returned.
            /// </summary>
            public SubstringFunction(CALDADORElementDef element)
            {
                bool hasStart = false;
                foreach (var attr in element.Attributes)
                {
                    if (attr.Name == "Start")
                    {
                        Start = XmlConvert.ToInt32(attr.Value);
                        hasStart = true;
                    }
                    else if (attr.Name == "Length")
                        Length = XmlConvert.ToInt32(attr.Value);
                }
                if (!hasStart) throw new System.MissingFieldException();
                if (Start == 0)
                    throw new ArgumentOutOfRangeException("Start");
            }
            public int Start { get; private set; }

            public int? Length { get; private set; }


            #region IStringFunction Members

            public string Call(string input)
            {
                if (string.IsNullOrEmpty(input)) return input;

                // no bound check
                int start = Start > 0 ? Start - 1 : Start + input.Length;
                // For "abcdef", Start 2 with Length 3 gives index 1 and "bcd", while Start -2
                // gives index 4 and "ef". Null or empty input is returned as is.
                return Length.HasValue ?
                    input.Substring(start, Length.Value) :
                    input.Substring(start);
            }

            #endregion
        }

        private class TrimFunction : IStringFunction
        {
            public TrimFunction(CALDADORElementDef element)
            { }
            #region IStringFunction Members

            public string Call(string input)
            {
                if (string.IsNullOrEmpty(input)) return input;
                return input.Trim();
            }

            #endregion
        }

        private class SplitFunction : IStringFunction
        {
            /// <summary>
            /// Both Delimiters and IndexToReturn must be present, or construction throws
            /// ArgumentException. Each character of Delimiters is a separate delimiter.
            /// </summary>
            public SplitFunction(CALDADORElementDef element)
            {
                bool hasRet = false;
                bool hasDel = false;
                foreach (var attr in element.Attributes)
                {
                    if (attr.Name == "Delimiters")
                    {
                        Delimiters = attr.Value;
                        hasDel = true;
                    }
                    else if (attr.Name == "IndexToReturn")
                    {
                        RetIndex = XmlConvert.ToInt32(attr.Value);
                        hasRet = true;
                    }
                }

                if (!hasRet || !hasDel) throw new System.ArgumentException();
            }

            public string Delimiters { get; private set; }

            public int RetIndex { get; private set; }

            #region IStringFunction Members

            public string Call(string input)
            {
                if (string.IsNullOrEmpty(input)) return input;
                if (string.IsNullOrEmpty(Delimiters)) throw new ArgumentException();
                // For example, ",a,b,c," split on "," gives "", a, b, c, "". The leading and
                // trailing delimiters narrow the range to items 1 to 3, so IndexToReturn 2 gives
                // "b" and -1 gives "c".
                var items = input.Split(Delimiters.ToCharArray(), StringSplitOptions.None);
                int startIndex = 0;
                int endIndex = items.Length;
                // Only one empty piece is dropped at each end. For ",,a", IndexToReturn 1 still
                // returns an empty string.
                if (Delimiters.Contains(input[0])) startIndex++;
                if (Delimiters.Contains(input[input.Length - 1])) endIndex--;
                // Input made of a single delimiter, such as ",", leaves an empty range and returns
                // an empty string.
                if (startIndex >= endIndex) return "";
                int retIndex = RetIndex > 0 ? startIndex + RetIndex - 1 : RetIndex + endIndex;
                // An index past either end of the range throws. IndexToReturn 0 maps to endIndex
                // and so always throws.
                if (retIndex < startIndex || retIndex >= endIndex)
                    throw new ArgumentOutOfRangeException();
                return items[retIndex];
            }

            #endregion
        }
    }
}
