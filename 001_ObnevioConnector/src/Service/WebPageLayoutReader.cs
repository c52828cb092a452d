/*
 * Splits a layout string into regions: each bracketed group becomes one WebPageLayoutRegion built
 * from the text inside the brackets, and null or empty input yields an empty list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Obnevio.Connector.Service
{
    public sealed class WebPageLayoutReader
    {
        public WebPageLayoutReader()
        {
        }

        /// <summary>
        /// Captures text between brackets that has no brackets inside it, e.g. "[a][b]" yields "a"
        /// and "b".
        /// </summary>
        private readonly Regex rgRegion = new Regex(@"\[([^\[\]]*)\]");

        public List<WebPageLayoutRegion> Parse(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return new List<WebPageLayoutRegion>();
            }
            var matches = rgRegion.Matches(input);
            var result = new List<WebPageLayoutRegion>();
            foreach (Match match in matches)
            {
                var info = match.Groups[1].Value;
                result.Add(new WebPageLayoutRegion(info));
            }
            return result;
        }
    }
}
