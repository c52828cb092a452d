/*
 * Runs Tesseract OCR on one image and packages the result, with an optional image-enhancement pass
 * first. Run checks the requested language against the traineddata files in a tessdata folder
 * beside the entry assembly, then OCRs the image and hands the hOCR output to OCROutput to build
 * text, XML and confidence values. RunBatchTest calls Run on every PNG or TIF in a folder tree and
 * compares each result with a same-named benchmark text file using Levenshtein-based similarity.
 * Callers get the single shared instance through Load, whose constructor sets the tessdata path
 * that the other methods read.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;


using Tesseract;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Properties;

namespace Obnevio.Connector.Service.OCR
{
    /// <summary>
    /// Class to do ocr
    /// </summary>
    internal class OCREngine
    {
        static private OCREngine Instance;

        /// <summary>
        /// Creates the shared instance on the first call and returns that same object on every call
        /// after it.
        /// </summary>
        public static OCREngine Load()
        {
            if (Instance == null)
                Instance = new OCREngine();
            return Instance;
        }
        static private string TessDataFolder;

        private OCREngine()
        {
            // The language data is looked up in a "tessdata" subfolder of the directory that holds
            // the entry assembly, not of the current working directory.
            string svcFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

            TessDataFolder = Path.Combine(svcFolder, "tessdata");

        }

        public OCROutput Run(OCRSource source, OCROutputOptions options, LFCOCRParameters ocrParamters)
        {

            // Fails early when no matching traineddata file exists, for example when the tessdata
            // folder is missing and the language list is empty. The message comes from the
            // resource key "STR_OCR_" plus the language code.
            if (!this.GetAvailableOCRLanguages().Contains(ocrParamters.Language))
                throw new CALDADORServiceException(CALDADORServiceErrorCode.OcrLanguageDataNotFound, ResourceUtil.GetString("STR_OCR_" + ocrParamters.Language));

            string imageFile = source.GetImageFile();
            string imageName = Path.GetFileNameWithoutExtension(imageFile);

            if (ocrParamters.ImageEnhancement)
            {
                // The enhanced copy goes into WorkDirectory as "<name>_enhanced.png". The
                // processor writes intermediate images only when the Intermedia part is requested.
                string enhancedImageFile = Path.Combine(options.WorkDirectory, imageName + "_enhanced.png");
                ImageProcessor imgProcessor = new ImageProcessor(imageFile, enhancedImageFile);
                imgProcessor.OutputIntermData = (options.Part & OCROutputPart.Intermedia) == OCROutputPart.Intermedia ;
                imgProcessor.PerformUnsharpMask = ocrParamters.UnsharpImage;
                imgProcessor.UnsharpMaskFactor = ocrParamters.UnsharpMaskFactor;
                imgProcessor.UnsharpMaskHalfWidth = ocrParamters.UnsharpMaskHalfWidth;
                imgProcessor.PerformScale = ocrParamters.ScaleImage;
                imgProcessor.ScaleFactor = ocrParamters.ImageScaleFactor;
                imgProcessor.PerformNegate = (Negate)ocrParamters.InvertImage;
                imgProcessor.DarkBackgroundThreshold = ocrParamters.DarkBackgroundThreshold;
                imgProcessor.PerformLineRemoval = (LineRemovalOption)ocrParamters.LineRemovalOptions;
                imgProcessor.VerticalLineSize = ocrParamters.LineVerticalSize;
                imgProcessor.HorizonalLineSize = ocrParamters.LineHorizontalSize;
                ImageProcessResult processResult = imgProcessor.Run();
                // A failed enhancement is logged but not raised, so OCR still runs on the original
                // image file.
                if (processResult != ImageProcessResult.OK )
                {
                    log.Error($"Fail to enhance image. Error Code: {processResult}");
                }
                else
                    imageFile = enhancedImageFile;
            }

            log.Info("Start OCR image");
            OCROutput ret = new OCROutput(source.ImageWidth, source.ImageHeight, ocrParamters.WordDistance, ocrParamters.NoiseWords, ocrParamters.Language );
            TesseractEngine engine = null;
            try
            {
                engine = new TesseractEngine(TessDataFolder, ocrParamters.Language, (EngineMode)ocrParamters.EngineMode);

            }
            catch (Exception ex)
            {
                // Any failure while creating the engine, such as bad language data or an
                // unsupported engine mode, is wrapped as an OCR configuration error. The using
                // block below then owns the engine and disposes it.
                throw new CALDADORServiceException(CALDADORServiceErrorCode.ErrorOcrConfigure, ex);
            }
            using (engine)
            {
                using (var img = Tesseract.Pix.LoadFromFile(imageFile))
                {
                    using (var page = engine.Process(img, (PageSegMode)ocrParamters.PageSegmentMode))
                    {
                        if ((options.Part & OCROutputPart.Text) == OCROutputPart.Text)
                        {
                            // FillValues parses this hOCR string, so it must be set first. Text
                            // and Content are only filled after FillValues runs, which is why the
                            // HTML export comes before it and the plain-text and XML exports come
                            // after it.
                            ret.HtmlText = page.GetHOCRText(1, false);
                            if (options.ExportHtmlText)
                            {
                                string htmlFile = Path.Combine(options.WorkDirectory, imageName + ".html");
                                File.WriteAllText(htmlFile, ret.HtmlText );
                            }
                            ret.FillValues();
                            if (options.ExportPlainText)
                            {
                                string txtFile = Path.Combine(options.WorkDirectory, imageName + ".txt");
                                File.WriteAllText(txtFile, ret.Text);
                            }
                            if (options.ExportXMLText)
                            {
                                string xmlFile = Path.Combine(options.WorkDirectory, imageName + ".xml");
                                ret.Content.Save(xmlFile);
                            }
                        }
                        // MeanConfidence keeps its default of 0 unless the Confidence part is
                        // requested, although the value is always logged.
                        if ((options.Part & OCROutputPart.Confidence) == OCROutputPart.Confidence)
                            ret.MeanConfidence = page.GetMeanConfidence();
                        log.InfoFormat("Mean confidence: {0}", page.GetMeanConfidence());
                    }
                }
            }
            log.Info("end OCR image");
            return ret;
        }


        public void RunBatchTest(string sourceFolder)
        {
            // Results go into a new timestamp-named folder that sits beside sourceFolder, not
            // inside it, so exported .txt files never mix with the benchmark .txt files.
            string outputFolder = Path.Combine(Path.GetDirectoryName(sourceFolder), DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"));
            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);
            OCROutputOptions options = new OCROutputOptions()
            {
                ExportHtmlText = true,
                ExportPlainText = true,
                ExportXMLText = true,
                Part = OCROutputPart.Text | OCROutputPart.Intermedia | OCROutputPart.Confidence,
                WorkDirectory = outputFolder
            };
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("File Name, Accuracy, Confidence");

            foreach (var file in Directory.EnumerateFiles(sourceFolder, "*.*", SearchOption.AllDirectories))
            {
                // The check is a plain, case-sensitive suffix test, so names such as ".PNG" or
                // ".tiff" are skipped.
                if (file.EndsWith("png") || file.EndsWith("tif"))
                {
                    ImageFileOCRSource source = new ImageFileOCRSource(file);

                    OCROutput ocrOutput = Run(source, options, LFCOCRParameters.OcrParameters );
                    string imageName = Path.GetFileNameWithoutExtension(file);
                    // The benchmark is the .txt file with the same base name in the image's own
                    // folder. When none exists, the accuracy column shows "N/A".
                    string benchmarkFile = Path.Combine(Path.GetDirectoryName(file), imageName + ".txt");
                    string accuracyRate = "N/A";
                    if (File.Exists(benchmarkFile))
                    {
                        string benchmark = "";
                        using (StreamReader sr = new StreamReader(benchmarkFile))
                        {
                            benchmark = sr.ReadToEnd();
                        }
                        double simularity = CalculateSimilarity(ocrOutput.Text, benchmark);
                        accuracyRate = Convert.ToString(simularity, CultureInfo.InvariantCulture);
                    }
                    // The file name is quoted so that commas in it do not break the CSV. Numbers
                    // use the invariant culture so the decimal separator is always a dot.
                    sb.AppendLine($"\"{Path.GetFileName(file)}\",{accuracyRate},{ocrOutput.MeanConfidence.ToString(CultureInfo.InvariantCulture)}");
                }
            }
            string xmlFile = Path.Combine(outputFolder, "_parameters.xml");
            // The parameters used for the run are saved next to the summary. The summary is
            // appended rather than overwritten, so the header row is written again on each run.
            CALDADORSerializer.Serialize(LFCOCRParameters.OcrParameters, xmlFile);
            string txtFile = Path.Combine(outputFolder, "_summary.csv");
            File.AppendAllText(txtFile, sb.ToString());
        }

        public ObservableCollection<string> GetAvailableOCRLanguages()
        {
            var ret = new ObservableCollection<string>();
            if (Directory.Exists(TessDataFolder))
            {
                var langFiles = Directory.EnumerateFiles(TessDataFolder, "*.traineddata");
                foreach (var langFile in langFiles)
                {
                    string filename = Path.GetFileName(langFile);
                    // The language code is the text before the first dot, and it needs at least
                    // three characters. For example, "eng.traineddata" gives "eng" and
                    // "chi_sim.traineddata" gives "chi_sim", while "ab.traineddata" is ignored.
                    int idx = filename.IndexOf('.');
                    if (idx >= 3)
                        ret.Add(filename.Substring(0, idx));
                }
            }
            return ret;
        }
        int ComputeLevenshteinDistance(string source, string target)
        {
            if ((source == null) || (target == null)) return 0;
            if ((source.Length == 0) || (target.Length == 0)) return 0;
            if (source == target) return source.Length;

            int sourceWordCount = source.Length;
            int targetWordCount = target.Length;

            // Step 1
            if (sourceWordCount == 0)
                return targetWordCount;

            if (targetWordCount == 0)
                return sourceWordCount;

            // distance[i, j] holds the edit distance between the first i characters of source and
            // the first j characters of target. The extra row and column stand for the empty
            // prefix.
            int[,] distance = new int[sourceWordCount + 1, targetWordCount + 1];

            // Step 2
            for (int i = 0; i <= sourceWordCount; distance[i, 0] = i++) ;
            // Row 0 and column 0 are filled with 0..n, the cost of building a prefix from nothing
            // by insertions or deletions.
            for (int j = 0; j <= targetWordCount; distance[0, j] = j++) ;

            // Each cell takes the cheapest of a deletion, an insertion or a substitution, and a
            // matching character costs nothing. For example, "cat" against "cut" ends with
            // distance 1.
            for (int i = 1; i <= sourceWordCount; i++)
                for (int j = 1; j <= targetWordCount; j++)
                {
                    // Step 3
                    int cost = (target[j - 1] == source[i - 1]) ? 0 : 1;

                    // Step 4
                    distance[i, j] = Math.Min(Math.Min(distance[i - 1, j] + 1, distance[i, j - 1] + 1), distance[i - 1, j - 1] + cost);
                }

            // The bottom-right cell is the distance between the two whole strings.
            return distance[sourceWordCount, targetWordCount];
        }

        /// <summary>
        /// Similarity runs from 0.0 to 1.0, because the edit distance never exceeds the length of
        /// the longer string. Null or empty input gives 0.0, and identical strings give 1.0 without
        /// running the distance computation.
        /// </summary>
        double CalculateSimilarity(string source, string target)
        {
            if ((source == null) || (target == null)) return 0.0;
            if ((source.Length == 0) || (target.Length == 0)) return 0.0;
            if (source == target) return 1.0;

            int stepsToSame = ComputeLevenshteinDistance(source, target);
            // For example, "cat" against "cut" has distance 1 and a maximum length of 3, so the
            // result is 1 - 1/3, about 0.667.
            return (1.0 - ((double)stepsToSame / (double)Math.Max(source.Length, target.Length)));
        }

        private static readonly Obnevio.Connector.Utils.LogWrapper log = Obnevio.Connector.Utils.LogWrapper.GetLogger("Svc.OCR");
    }
}
