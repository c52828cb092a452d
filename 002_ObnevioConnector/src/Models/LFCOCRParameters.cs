/*
 * Holds the OCR settings that a flow definition reads from its Ocr element. Each property passes
 * straight through to a private field whose initializer supplies the default, so any child element
 * missing from the XML leaves that default in place, and a flow with no Ocr element keeps a null
 * OcrParameters. The typed XmlElement DataTypes make the XML text use XSD forms, such as
 * true/false and a period decimal point, whatever the culture.
 */
using System;
using System.Xml.Serialization;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// OCR step parameters.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Ocr", IsNullable = true)]
    public class LFCOCRParameters
    {
        /// <summary>
        /// One process-wide instance built with all the defaults. Because it is static,
        /// XmlSerializer never writes or reads it, and because it is a public mutable field, a
        /// change made through it is seen by every reader.
        /// </summary>
        static public LFCOCRParameters OcrParameters;

        /// <summary>
        /// Runs once before the class is first used, so OcrParameters is never null when read.
        /// </summary>
        static LFCOCRParameters() {
            OcrParameters = new LFCOCRParameters();
        }

       
        [XmlElement(DataType = "string", ElementName = "Language")]
        public string Language {
            get { return _language; }
            set { _language = value; }
        }

        [XmlElement(DataType = "int", ElementName = "EngineMode")]
        public int EngineMode {
            get { return _engineMode; }
            set { _engineMode = value; }
        }

        [XmlElement(DataType = "int", ElementName = "PageSegmentMode")]
        public int PageSegmentMode {
            get { return _pageSegmentation; }
            set { _pageSegmentation = value; }
        }

        [XmlElement(DataType = "boolean", ElementName = "ImageEnhance")]
        public bool ImageEnhancement {
            get { return _imageEnhancement; }
            set { _imageEnhancement = value; }
        }

        [XmlElement(DataType = "int", ElementName = "InvertImage")]
        public int InvertImage {
            get { return _invertImage; }
            set { _invertImage = value; }
        }

        /// <summary>
        /// No range check is made here or in any other setter: values are stored as given, so 0.5
        /// and -3 both pass, and callers that need a range must check it.
        /// </summary>
        [XmlElement(DataType = "float", ElementName = "DarkBackgroundThreshold")]
        public float DarkBackgroundThreshold {
            get { return _darkbgThreshold; }
            set { _darkbgThreshold = value; }
        }

        [XmlElement(DataType = "boolean", ElementName = "ScaleImage")]
        public bool ScaleImage {
            get { return _scaleImage; }
            set { _scaleImage = value; }
        }

        [XmlElement(DataType = "float", ElementName = "ImageScaleFactor")]
        public float ImageScaleFactor {
            get { return _imageScaleFactor; }
            set { _imageScaleFactor = value; }
        }

        [XmlElement(DataType = "boolean", ElementName = "UnsharpImage")]
        public bool UnsharpImage {
            get { return _unsharpImage; }
            set { _unsharpImage = value; }
        }

        [XmlElement(DataType = "int", ElementName = "UnsharpMaskHalfWidth")]
        public int UnsharpMaskHalfWidth {
            get { return _unsharpMaskHalfWidth; }
            set { _unsharpMaskHalfWidth = value; }
        }

        [XmlElement(DataType = "float", ElementName = "UnsharpMaskFactor")]
        public float UnsharpMaskFactor {
            get { return _unsharpMaskFactor; }
            set { _unsharpMaskFactor = value; }
        }

        [XmlElement(DataType = "int", ElementName = "LineRemovalOptions")]
        public int LineRemovalOptions {
            get { return _lineRemoval; }
            set { _lineRemoval = value; }
        }

        [XmlElement(DataType = "int", ElementName = "LineHorizontalSize")]
        public int LineHorizontalSize {
            get { return _lineHorizontalSize; }
            set { _lineHorizontalSize = value; }
        }

        [XmlElement(DataType = "int", ElementName = "LineVerticalSize")]
        public int LineVerticalSize {
            get { return _lineVerticalSize; }
            set { _lineVerticalSize = value; }
        }

        [XmlElement(DataType = "int", ElementName = "WordDistance")]
        public int WordDistance {
            get { return _wordDistance; }
            set { _wordDistance = value; }
        }

        [XmlElement(DataType = "string", ElementName = "NoiseWords")]
        public string NoiseWords {
            get { return _noiseWords; }
            set { _noiseWords = value; }
        }

        /// <summary>
        /// These are the defaults when neither the XML nor code sets a value. For example, a flow
        /// whose Ocr element holds only Language still gets EngineMode 3, ImageScaleFactor 3.5 and
        /// an empty NoiseWords string rather than null.
        /// </summary>
        private string _language = "eng";
        private int _engineMode = 3;
        private int _pageSegmentation = 3;
        private bool _imageEnhancement = true;
        private int _invertImage = 2;
        private float _darkbgThreshold = 0.5f;
        private bool _scaleImage = true;
        private float _imageScaleFactor = 3.5f;
        private bool _unsharpImage = true;
        private int _unsharpMaskHalfWidth = 5;
        private float _unsharpMaskFactor = 2.5f;
        private int _lineRemoval = 3;
        private int _lineHorizontalSize = 30;
        private int _lineVerticalSize = 30;
        private int _wordDistance = 12;
        private string _noiseWords = "";

    }
}
