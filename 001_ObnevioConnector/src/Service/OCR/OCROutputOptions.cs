/*
 * Settings for OCR output: which part to produce, a work directory, and flags for plain-text, HTML
 * and XML export.
 */
namespace Obnevio.Connector.Service.OCR
{
    /// <summary>
    /// OCR Options about output 
    /// </summary>
    internal class OCROutputOptions
    {
        public OCROutputPart Part { get; set; }
        public string WorkDirectory { get; set; }
        public bool ExportPlainText { get; set; }
        public bool ExportHtmlText { get; set; }
        public bool ExportXMLText { get; set; }
    }
}
