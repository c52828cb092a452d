using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;

namespace Obnevio.Connector.Service.OCR
{
    /// <summary>
    /// Class to hold information of OCR Engin output
    /// </summary>
    internal class OCROutput
    {
        #region Constructors
        /// <summary>
        /// Initialize necessary parameters
        /// </summary>
        /// <param name="imageWidth">OCR engin input image width (in pixel)</param>
        /// <param name="imageHeight">OCR engin input image height (in pixel)</param>
        /// <param name="fontSize">font size of the text (in ascent to descent)</param>
        /// <param name="noiseWords">noise words will be ignored during processing</param>
        public OCROutput(int imageWidth, int imageHeight, double fontSize, string noiseWords, string lang)
        {
            _imgWidth = imageWidth;
            _imgHeight = imageHeight;
            _wordDistance = fontSize;
            // A non-positive or MaxValue word distance turns off the vertical-center check in
            // CalcuateDistance. It also keeps the doubled value from overflowing to infinity.
            _doubleWordDistance = (_wordDistance > 0 && _wordDistance != System.Double.MaxValue) ? _wordDistance * 2 : System.Double.MaxValue;
            _noiseWords = new List<string>();
            // noiseWords must not be null. It is split on single spaces only, and empty pieces are
            // dropped.
            _noiseWords.AddRange(noiseWords.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            // The "ara" match ignores case. It alone switches line and word order to right to
            // left.
            _isArabic = (string.Compare(lang, ArabicLang, true) == 0);
        }
        #endregion

        #region Properties
        /// <summary>
        /// extracted text in XML format
        /// </summary>
        public XmlDocument Content { get; set; }

        /// <summary>
        /// text that extracted
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// HTML from OCR engine
        /// </summary>
        public string HtmlText { get; set; }

        /// <summary>
        /// mean confidence of extracted text
        /// </summary>
        public float MeanConfidence { get; set; }

        /// <summary>
        /// A list of all words with locations in image
        /// </summary>
        public List<OcrWord> AllWords { get; set; }
        #endregion

        #region Implementations
        /// <summary>
        /// Get informations from Html and fill in properties
        /// </summary>
        public void FillValues()
        {
            // create XML output
            var xDoc = new XmlDocument();
            // The root covers the whole input image in pixels, matching the scaled word
            // rectangles.
            var xRoot = xDoc.CreateElement("Root");
            xRoot.SetAttribute("Id", "root");
            xRoot.SetAttribute("Left", "0");
            xRoot.SetAttribute("Top", "0");
            xRoot.SetAttribute("Right", Convert.ToString(_imgWidth));
            xRoot.SetAttribute("Bottom", Convert.ToString(_imgHeight));
            xDoc.AppendChild(xRoot);
            Content = xDoc;

            // recreate the XML document from HTML, because the HTML may contain "invalid" XML
            // strip things out so the body only has what we need
            var xml = "(?<xmlbody><body>.*</body>?)";

            // Only the body is kept so LoadXml gets a single root element. Singleline lets ".*"
            // span line breaks.
            var comp = new Regex(xml, RegexOptions.Multiline | RegexOptions.Singleline);
            var xmlbody = comp.Match(HtmlText).Groups["xmlbody"].Value;
            var htmlDoc = new XmlDocument();
            htmlDoc.LoadXml(xmlbody);

            // get page dimension in xml
            var page = (XmlElement)htmlDoc.SelectSingleNode("//div[@class='ocr_page']");
            var boundary = BBoxToRect(page.GetAttribute("title"));
            // hOCR coordinates are scaled to image pixels. For example, an image 2480 wide with a
            // page bbox 1240 wide gives scaleX 2.0.
            var scaleX = (_imgWidth / boundary.Width);
            var scaleY = (_imgHeight / boundary.Height);
            List<OcrWord> ocrWords = new List<OcrWord>();
            foreach (XmlElement word in htmlDoc.SelectNodes("//*[@class='ocrx_word']"))
            {
                Rect rc = BBoxToRect(word.GetAttribute("title"));
                // The page origin offset is applied before scaling, so it is scaled as well.
                rc.Offset(boundary.Left, boundary.Top);
                rc.Scale(scaleX, scaleY);
                var wordText = Utils.StringUtils.Trim(word.InnerText);
                // Noise words match the trimmed text exactly, with case counted.
                if (!_noiseWords.Contains(wordText) && !string.IsNullOrEmpty(wordText))
                    ocrWords.Add(new OcrWord(wordText, rc));
            }
            AllWords = ocrWords;
            List<OcrWord> textResults = GroupOcrWords(ocrWords);
            Text = GetText(textResults);
        }
        /// <summary>
        /// Group all words based on their positions to form text lines
        /// </summary>
        /// <param name="ocrWords">a list of identified words</param>
        /// <returns>all grouped lines</returns>
        public List<OcrWord> GroupOcrWords(List<OcrWord> ocrWords)
        {
            // Words become lines through nearest-neighbor clustering, using CalcuateDistance to
            // pair words and CalculateCenter to merge them.
            NeariestNeighborChain<OcrWord> nrc = new NeariestNeighborChain<OcrWord>();
            List<NeariestNeighborCluster<OcrWord>> ocrCluster = nrc.NNC(ocrWords, CalculateCenter, CalcuateDistance);
            // Lines are ordered top to bottom first. A line whose top lies within the word distance
            // of the line before joins its row, and each row is ordered by left edge, or by right
            // edge for Arabic. Sorting whole rows keeps the order consistent when tops drift.
            ocrCluster.Sort((cluster1, cluster2) => cluster1.ClusterPoint.Rectangle.Top.CompareTo(cluster2.ClusterPoint.Rectangle.Top));
            for (int rowStart = 0, rowEnd = 1; rowStart < ocrCluster.Count; rowStart = rowEnd++)
            {
                while (rowEnd < ocrCluster.Count && ocrCluster[rowEnd].ClusterPoint.Rectangle.Top - ocrCluster[rowEnd - 1].ClusterPoint.Rectangle.Top <= _wordDistance)
                    rowEnd++;
                if (_isArabic)
                    ocrCluster.Sort(rowStart, rowEnd - rowStart, Comparer<NeariestNeighborCluster<OcrWord>>.Create(CompareClusterByRight));
                else
                    ocrCluster.Sort(rowStart, rowEnd - rowStart, Comparer<NeariestNeighborCluster<OcrWord>>.Create(CompareClusterByLeft));
            }
            StringBuilder sb = new StringBuilder(256);
            List<OcrWord> ret = new List<OcrWord>();
            for (int i = 0, last = ocrCluster.Count - 1; i < ocrCluster.Count; i++)
            {
                var ocrGroup = ocrCluster[i];
                if (_isArabic)
                    ocrGroup.Entries.Sort(CompareOcrWordByRight);
                else
                    ocrGroup.Entries.Sort(CompareOcrWordByLeft);
                sb.Clear();
                foreach (var ocrWord in ocrGroup.Entries)
                {
                    sb.Append(ocrWord.Value);
                    sb.Append(' ');
                }
                // Every line text ends with a trailing space. The line rectangle is the cluster's
                // merged rectangle.
                OcrWord ocrLine = new OcrWord(sb.ToString(), ocrGroup.ClusterPoint.Rectangle);
                ret.Add(ocrLine);
            }
            return ret;
        }
        /// <summary>
        /// Get all the text 
        /// </summary>
        /// <param name="ocrWords">all words</param>
        /// <returns>the text merged from all words</returns>
        private string GetText(List<OcrWord> ocrWords)
        {
            // A line break is added only when the next line's top differs by more than the word
            // distance. Otherwise the next line joins on the same output line after a space.
            StringBuilder sb = new StringBuilder(1024);
            for (int i = 0; i < ocrWords.Count; ++i)
            {
                OcrWord item = ocrWords[i];
                if (i == ocrWords.Count - 1)
                {
                    // The last line gets no separator after it.
                    sb.Append(item.Value);
                    continue;
                }
                if (Math.Abs(item.Rectangle.Top - ocrWords[i + 1].Rectangle.Top) > _wordDistance)
                {
                    sb.AppendLine(item.Value);
                }
                else
                {
                    sb.Append(item.Value);
                    sb.Append(' ');
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Convert BOUND text to a reactangle
        /// </summary>
        /// <param name="bbox">BOUND text</param>
        /// <returns>position in the image</returns>
        private Rect BBoxToRect(string bbox)
        {
            // A title without a bbox leaves the groups empty, and int.Parse then throws.
            Match mc = rgBBox.Match(bbox);
            double x1 = int.Parse(mc.Groups["x1"].Value);
            double y1 = int.Parse(mc.Groups["y1"].Value);
            double x2 = int.Parse(mc.Groups["x2"].Value);
            double y2 = int.Parse(mc.Groups["y2"].Value);
            return new Rect(new Point(x1, y1), new Point(x2, y2));
        }
        /// <summary>
        /// Compare text lines by the left-most coordination of text
        /// </summary>
        /// <param name="cluster1">cluster 1</param>
        /// <param name="cluster2">cluster 2</param>
        /// <returns>1: cluster left is on the right 
        /// -1: cluster left is on the left
        /// 0: same</returns>
        private int CompareClusterByLeft(NeariestNeighborCluster<OcrWord> cluster1, NeariestNeighborCluster<OcrWord> cluster2)
        {
            return CompareOcrWord(cluster1.ClusterPoint, cluster2.ClusterPoint);
        }

        /// <summary>
        /// Compare text lines by the right-most coordination of text (right to left)
        /// </summary>
        /// <param name="cluster1">cluster 1</param>
        /// <param name="cluster2">cluster 2</param>
        /// <returns>1: cluster left is on the left 
        /// -1: cluster left is on the right
        /// 0: same</returns>
        private int CompareClusterByRight(NeariestNeighborCluster<OcrWord> cluster1, NeariestNeighborCluster<OcrWord> cluster2)
        {
            return CompareOcrClusterWordByRight(cluster1.ClusterPoint, cluster2.ClusterPoint);
        }


        /// <summary>
        /// Compare two words by their right location (right to left)
        /// </summary>
        /// <param name="word1">word 1</param>
        /// <param name="word2">word 2</param>
        /// <returns>1: cluster left is on the left 
        /// -1: cluster left is on the right
        /// 0: same</returns>
        private int CompareOcrClusterWordByRight(OcrWord word1, OcrWord word2)
        {
            // Rows are formed in GroupOcrWords, so only the right edges are compared.
            return word2.Rectangle.Right.CompareTo(word1.Rectangle.Right);
        }

        /// <summary>
        /// Compare two words by their left coordination (left to right)
        /// </summary>
        /// <param name="word1">word 1</param>
        /// <param name="word2">word 2</param>
        /// <returns>1: word 1 left is on the right 
        /// -1: word 1 left is on the left
        /// 0: same</returns>
        private int CompareOcrWord(OcrWord word1, OcrWord word2)
        {
            // Rows are formed in GroupOcrWords, so only the left edges are compared.
            return word1.Rectangle.Left.CompareTo(word2.Rectangle.Left);
        }

        /// <summary>
        /// Compare two words by their right coordination (right to left)
        /// </summary>
        /// <param name="word1">word 1</param>
        /// <param name="word2">word 2</param>
        /// <returns>1: word 1 left is on the left 
        /// -1: word 1 left is on the right
        /// 0: same</returns>
        private int CompareOcrWordByRight(OcrWord word1, OcrWord word2)
        {
            // The (int) cast truncates, so right edges less than one pixel apart compare as equal.
            return (int)(word2.Rectangle.Right - word1.Rectangle.Right);
        }

        /// <summary>
        /// Compare two words by their left coordination(left to right)
        /// </summary>
        /// <param name="word1">word 1</param>
        /// <param name="word2">word 2</param>
        /// <returns>1: work 1 left is on the right 
        /// -1: work 1 left is on the left
        /// 0: same</returns>
        private int CompareOcrWordByLeft(OcrWord word1, OcrWord word2)
        {
            // The (int) cast truncates, so left edges less than one pixel apart compare as equal.
            return (int)(word1.Rectangle.Left - word2.Rectangle.Left);
        }
        /// <summary>
        /// Calcuate distance between two words
        /// </summary>
        /// <param name="word1">word 1</param>
        /// <param name="word2">word 2</param>
        /// <returns>distance</returns>
        private double CalcuateDistance(OcrWord word1, OcrWord word2)
        {
            if (Math.Abs(word1.Rectangle.Height - word2.Rectangle.Height) > _wordDistance)
                return System.Double.MaxValue;
            // Top plus bottom is twice the center, so it is compared against twice the distance.
            // For example, 100/130 against 110/140 gives 230 against 250, a 20 gap: with distance
            // 8 (16 doubled) the pair is rejected.
            if (Math.Abs(word1.Rectangle.Top + word1.Rectangle.Bottom - word2.Rectangle.Bottom - word2.Rectangle.Top) > _doubleWordDistance)
                return System.Double.MaxValue;
            // The gap is the smaller of the two edge-to-edge spans, so it does not matter which
            // word lies on the left.
            var disLeftRight = Math.Abs(word1.Rectangle.Left - word2.Rectangle.Right);
            var disRightLeft = Math.Abs(word1.Rectangle.Right - word2.Rectangle.Left);
            return Math.Min(disLeftRight, disRightLeft);
        }

        /// <summary>
        /// Calculate the cluster point
        /// </summary>
        /// <param name="word1">the 1st word</param>
        /// <param name="word2">the second word</param>
        /// <returns>cluster point of the two words</returns>
        private static OcrWord CalculateCenter(OcrWord word1, OcrWord word2)
        {
            // Rect is a struct, so Union changes only this copy and leaves word1 untouched.
            Rect ret = word1.Rectangle;
            ret.Union(word2.Rectangle);
            return new OcrWord(ret);
        }
        #endregion
        #region Constants
        const string ArabicLang = "ara";
        #endregion
        #region Variables
        /// <summary>
        /// image width for cross-DPI conversion
        /// </summary>
        int _imgWidth;
        /// <summary>
        /// image height for cross-DPI conversion
        /// </summary>
        int _imgHeight;
        /// <summary>
        /// the approximate look ahead distance 
        /// </summary>
        double _wordDistance;
        /// <summary>
        /// double the word distance - for double checking
        /// </summary>
        double _doubleWordDistance;
        /// <summary>
        /// predefined noise words - word that should be ignored
        /// </summary>
        List<string> _noiseWords;
        /// <summary>
        /// Inidcate if the target language is "Arabic"
        /// </summary>
        bool _isArabic;
        #endregion
        #region Static Variables
        // Regular expression to convert "bbox" attribute to an rectangle
        private static readonly Regex rgBBox = new Regex("bbox\\s+(?<x1>\\d+?)\\s+(?<y1>\\d+?)\\s+(?<x2>\\d+?)\\s+(?<y2>\\d+)?");
        private static readonly Obnevio.Connector.Utils.LogWrapper log = Obnevio.Connector.Utils.LogWrapper.GetLogger("Svc.OCROutput");
        #endregion
    }

}
