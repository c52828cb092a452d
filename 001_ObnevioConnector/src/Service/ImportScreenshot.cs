using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service.OCR;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// An import step retyped by the screenshot wizard: imports the screenshot the TakeScreenshot
    /// step stored, with the import step it was (TakeAction: ImportDoc, ImportToWA or
    /// ImportCurrentDoc). The screenshot becomes one TIFF file, a frame per page, that the import
    /// work gets as its only source file.
    /// </summary>
    internal class ImportScreenshot : IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ImportScreenshot");

        private readonly IWork _importWork;

        public ImportScreenshot(LFCStepDef workerDef)
        {
            // The step is cloned so that restoring Type does not change the flow definition.
            LFCStepDef importDef = ObjectCopier.Clone(workerDef);
            foreach (var att in importDef.Attributes)
            {
                if (att.Name == BuiltInConstant.ScreenshotTakeAction)
                {
                    importDef.Type = att.Value;
                    break;
                }
            }
            switch (BuiltInConstant.Convert(importDef.Type))
            {
                case LFCBuiltInStep.ImportDoc:
                    _importWork = new ImportToClient(importDef);
                    break;
                case LFCBuiltInStep.ImportToWA:
                    _importWork = new ImportToWA(importDef);
                    break;
                case LFCBuiltInStep.ImportCurrentDoc:
                    _importWork = new ImportToCurrentDoc(importDef);
                    break;
                default:
                    throw new LFCServiceException(LFCServiceErrors.UNEXPECTED_SYSTEM_ERROR);
            }
        }

        public string WorkName
        {
            get { return _importWork.WorkName; }
        }

        public bool Execute(FlowContext context)
        {
            var info = context.GetObjectProperty(TakeScreenshot.ScreenshotProperty) as ScreenshotInfo;
            if (info == null)
                throw new CALDADORServiceException(CALDADORServiceErrorCode.FailToTakeScreenshot);

            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "Screenshot " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".tif");
            List<string> sourceFiles = context.ImportSourceFiles;
            try
            {
                SavePages(info, file);
                context.ImportSourceFiles = new List<string>() { file };
                return _importWork.Execute(context);
            }
            finally
            {
                context.ImportSourceFiles = sourceFiles;
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (Exception ex)
                {
                    log.Warn("Fail to delete " + folder, ex);
                }
            }
        }

        /// <summary>
        /// One page, or pages of the calculated height when the step separates the screenshot
        /// into pages (the last page keeps what is left).
        /// </summary>
        internal static void SavePages(ScreenshotInfo info, string file)
        {
            Bitmap image = info.WindowScreenshot.CapturedWindowImage;
            int pageHeight = info.SeparateIntoPages ? info.GetCalculatedOptimizedHeight() : image.Height;
            var pages = new List<Bitmap>();
            try
            {
                for (int top = 0; top < image.Height; top += pageHeight)
                    pages.Add(image.Clone(new Rectangle(0, top, image.Width, Math.Min(pageHeight, image.Height - top)), image.PixelFormat));
                log.InfoFormat("{0} page(s) of {1} rows into {2}", pages.Count, pageHeight, file);

                // Leptonica writes the pages (GDI+ on Mono cannot add frames to a TIFF).
                string pageFile = file + ".png";
                for (int i = 0; i < pages.Count; i++)
                {
                    pages[i].Save(pageFile, ImageFormat.Png);
                    IntPtr pix = LeptonicaApi.pixRead(pageFile);
                    int rc = pix == IntPtr.Zero ? 1 : LeptonicaApi.pixWriteTiff(file, pix, LeptImageFormat.TiffZip, i == 0 ? "w" : "a");
                    LeptonicaApi.pixDestroy(ref pix);
                    if (rc != 0)
                        throw new CALDADORServiceException(CALDADORServiceErrorCode.FailToTakeScreenshot);
                }
                File.Delete(pageFile);
            }
            finally
            {
                foreach (Bitmap page in pages)
                    page.Dispose();
            }
        }
    }
}
