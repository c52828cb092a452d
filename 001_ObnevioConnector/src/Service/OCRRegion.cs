using System;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Service.OCR;
using System.Windows;
using System.IO;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// OCR on WindowLogic
    /// 
    /// OCR <method idref="OCRWindow"/> does two things.
    /// 1. Locate some parts of snapshot which is calculated out from real screen
    /// 2. apply OCR on this part of snapshot
    /// OCR <method idref="OCRRegion">region</method> does only part 2.
    /// With :original window capture:, we use previous OCR result to decide
    /// the position of <method idref="CALDADOROcrLogic">ocr-region</method>.
    /// Without original window capture, we locate :original window capture: first, 
    /// and then ocr on it is with <method idref="CALDADOROcrLogic">original window region</method>.
    /// </summary>
    internal class OCRRegion : IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.OCRRegionReadControl");

        private const string OCR_WINDOW_CAPTURE = "CALDADOR_Ocr_Window_Capture";

        private WorkStatus _status;
        private int _ocrHwnd;

        public Rect? RegionRect { get; set; }
        public String OcrTokenName { get; set; }

        public IStringFunction Function { get; set; }

        public String OutputValue { get; private set; }

        /// <summary>
        /// RegionRect stays null when the element has no RegionRect attribute. The string function
        /// comes from the element's children.
        /// </summary>
        public OCRRegion(CALDADORElementDef ocrTokenDef)
        {
            OcrTokenName = ocrTokenDef.Name;

            foreach (CALDADORAttributeDef a in ocrTokenDef.Attributes)
            {
                switch (a.Name)
                {
                    case BuiltInConstant.RegionRect:
                        // Rect.Parse uses the invariant culture ("x,y,width,height") and throws on
                        // malformed text.
                        this.RegionRect = Rect.Parse(a.Value);
                        break;
                }
            }

            this.Function = StringManipulation.LoadFromChildren(ocrTokenDef);

            _status = WorkStatus.Deffered;
            _ocrHwnd = 0;
        }

        public string WorkName
        {
            get { return Properties.Resources.STR_OCR_REGION; }
        }

        /// <summary>
        /// Three states apply. The first call only registers this work as deferred under its token
        /// name and returns. A later call while Ready runs OCR once. After that, calls return true
        /// without doing anything.
        /// </summary>
        public bool Execute(FlowContext context)
        {
            if (_status == WorkStatus.Deffered)
            {
                DeferredExecutionIdentifier id = new DeferredExecutionIdentifier(DeferredExecutionIdentifier.Category_ReadToken, this.OcrTokenName);
                // Registering with an identifier that compares equal replaces the earlier entry,
                // and equality here can match by pattern.
                context.AddOrUpdateDeferredWork(id, this);
                _status = WorkStatus.Ready;
                // The window is fixed at registration, so the OCR later reads that window even if
                // the working window has changed since.
                _ocrHwnd = context.WorkingWindow;
                return true;
            }
            else if (_status == WorkStatus.Executed)
            {
                return true;
            }
            else
            {
                // Marked as executed before OCR starts, so a failure below is not retried by a
                // later call.
                _status = WorkStatus.Executed;

                log.Info("start ocr region");

                // query or create
                CALDADORTokenValue token;
                if (!context.TryGetToken(this.OcrTokenName, out token))
                {
                    token = new CALDADORTokenValue();
                    token.Name = OcrTokenName;
                }

                // The capture is cached in the context per window handle, for example
                // "CALDADOR_Ocr_Window_Capture_1234", so all regions of one window are read from
                // the same snapshot.
                string captureName = string.Format("{0}_{1}", OCR_WINDOW_CAPTURE, this._ocrHwnd);
                WindowSnapshot orgWinCapture = (WindowSnapshot)context.GetObjectProperty(captureName);
                if (orgWinCapture == null)
                {
                    WindowCapture capture = new WindowCapture();
                    IntPtr wndHandle;
                    orgWinCapture= capture.Capture(new IntPtr(this._ocrHwnd), out wndHandle);
                    context.SetObjectProperty(captureName, orgWinCapture);
                }

                // OCR on region
                SnapshotOCRSource ocrSource = SnapshotOCRSource.Create(orgWinCapture, RegionRect);
                OCREngine ocr = OCREngine.Load();

                OCROutputOptions options = new OCROutputOptions()
                {
                    Part = OCROutputPart.Text,
                    WorkDirectory = ocrSource.GetWorkingDirectory()
                };

                LFCOCRParameters ocrLogic = context.GetFlowDefinition().OcrParameters;
                // Flow-level OCR parameters take precedence; the shared defaults apply only when
                // the flow defines none.
                if (ocrLogic == null)
                    ocrLogic = LFCOCRParameters.OcrParameters;

                OCROutput ocrOut = ocr.Run(ocrSource, options, ocrLogic);

                #region POST PROCESS
                // add values
                string strValue = ocrOut.Text;

                if (this.Function != null)
                    this.OutputValue = this.Function.Call(strValue);
                else
                    this.OutputValue = strValue;

                // The result is appended to any values the token already holds.
                token.Value.Add(this.OutputValue);

                // update token
                context.AddOrUpdateToken(token.Name, token);
                log.Info("end");
                #endregion

                return true;
            }
        }
    }
}
