/*
 * Writes a JPEG map of the controls in the flow's working window. The output path comes from the
 * flow context, or else from the step's file path attribute. The window is captured from the
 * screen and sampled on a 2-pixel grid. At each sample point, the WindowAnalyst finds the control
 * there, and its cell is painted in a translucent color. Each control keeps one color. A new
 * control gets the first color not used by its already-painted neighbours above, to the left and
 * above-left, so adjacent controls stand apart.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Service;
using Obnevio.Connector.Utils;
using System;
using System.Collections.Generic;
using System.Drawing; // .Net runtime
using System.Drawing.Imaging; // .Net runtime
using System.Windows;

namespace Obnevio.Connector.Service
{
    internal class OutputControlsFromPoint: IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.OutputControlsFromPoint");
        private LFCStepDef _workerDef;

        public OutputControlsFromPoint(LFCStepDef workerDef)
        {
            _workerDef = workerDef;
        }

        /// <summary>
        /// Empty when the step has no attributes or no file path attribute.
        /// </summary>
        public string OutputPath
        {
            get
            {
                if (_workerDef.Attributes == null)
                    return "";

                LFCAttributeDef filepath = _workerDef.Attributes.Find(r => r.Name == BuiltInConstant.FilePath);
                if (filepath == null)
                    return "";

                return filepath.Value;
            }
        }

        public string WorkName => string.Empty;

        public bool Execute(FlowContext context)
        {
            log.Info("start");

            // Nothing is written unless there is an output path, and the context's file takes
            // priority over the attribute.
            if (!string.IsNullOrEmpty(OutputPath) || !string.IsNullOrEmpty(context.OutputFile))
            {
                int hwnd = context.WorkingWindow;
                // With no working window, the step ends successfully without output.
                if (hwnd == 0) return true;

                string output = (!string.IsNullOrEmpty(context.OutputFile)) ? context.OutputFile : OutputPath;
                log.InfoFormat("working window {0}", hwnd);
                log.InfoFormat("output control tree to {0}", output);

                WindowAnalyst analyst = new WindowAnalyst();
                analyst.Prepare(new IntPtr(hwnd), null, LFCWindowAnalyseMode.UIA);

                var element = AutomationUIUtil.FromHandle(new IntPtr(hwnd));

                int left = Convert.ToInt32(element.Current.BoundingRectangle.Left);
                int top = Convert.ToInt32(element.Current.BoundingRectangle.Top);
                int width = Convert.ToInt32(element.Current.BoundingRectangle.Width);
                int height = Convert.ToInt32(element.Current.BoundingRectangle.Height);

                // Sample spacing in pixels; each sample paints a gap by gap cell.
                int gap = 2;

                var colors = new List<Color>();
                // Each color uses alpha 0x60, so the captured window stays visible under the
                // overlay.
                colors.Add(Color.FromArgb(0x60FF0000)); // red
                colors.Add(Color.FromArgb(0x6000FF00)); // green
                colors.Add(Color.FromArgb(0x600000FF)); // blue

                colors.Add(Color.FromArgb(0x60FFFF00)); // yellow
                colors.Add(Color.FromArgb(0x60FF00FF)); // magenta
                colors.Add(Color.FromArgb(0x6000FFFF)); // cyan

                colors.Add(Color.FromArgb(0x60FFFFFF)); // white



                // Maps a control id to its color, so a control spanning many cells is painted in
                // one color.
                Dictionary<string, Color> ctlIdToColor = new Dictionary<string, Color>();

                // Maps a sample position key to the color painted there, so a new control can
                // avoid its neighbours' colors.
                Dictionary<string, Color> ctlPosToColor = new Dictionary<string, Color>(); // Use in the real situation which has margin among pixel blocks, in order to identify coverring situation

                using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
                {
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        // The bitmap origin matches the window's top-left corner, so bitmap cell
                        // (i, j) covers screen point (left+i, top+j).
                        graphics.CopyFromScreen(left, top, 0, 0, new System.Drawing.Size(width, height), CopyPixelOperation.SourceCopy);

                        for (int i = 0; i < width; i += gap)
                        {
                            for (int j = 0; j < height; j += gap)
                            {
                                // The middle of each cell is sampled. Example: gap 2, i=0, j=0
                                // gives screen point (left+1, top+1), and the result is painted at
                                // bitmap (0,0) as a 2 by 2 block.
                                int x = left + i + (gap / 2);
                                int y = top + j + (gap / 2); // The screenshot starts from the corner of the window

                                System.Windows.Rect rc;
                                string path;
                                if (analyst.GetRectFromPoint(x, y, out rc, out path))
                                {
                                    var ctl = analyst.GeneratePath(path);
                                    
                                    if (ctl == null) continue;

                                    // The control id joins the selector and the condition. Cells
                                    // whose control has neither are left unpainted.
                                    string ctlId = ctl.CssSelector + ctl.Condition;
                                    if (string.IsNullOrEmpty(ctlId)) continue;
                                    
                                    Color clr = colors[colors.Count - 1];
                                    if (ctlIdToColor.ContainsKey(ctlId))
                                    {
                                        // assume no one has same control id
                                        clr = ctlIdToColor[ctlId];
                                    }
                                    else
                                    {
                                        // Keys join y and x padded to six digits, e.g. y=120, x=45
                                        // gives "000120000045". These three keys are the sample
                                        // points above, to the left and above-left, which were
                                        // visited earlier in the loop order.
                                        var pos1 = (y - gap).ToString("D6") + x.ToString("D6");
                                        var pos2 = y.ToString("D6") + (x - gap).ToString("D6");
                                        var pos3 = (y - gap).ToString("D6") + (x - gap).ToString("D6");
                                        List<Color> surround = new List<Color>();
                                        if (ctlPosToColor.ContainsKey(pos1)) surround.Add(ctlPosToColor[pos1]);
                                        if (ctlPosToColor.ContainsKey(pos2)) surround.Add(ctlPosToColor[pos2]);
                                        if (ctlPosToColor.ContainsKey(pos3)) surround.Add( ctlPosToColor[pos3]);

                                        // surround holds at most three colors and the list has
                                        // seven, so a free color is always found here.
                                        foreach (var cx in colors)
                                        {
                                            if (!surround.Contains(cx))
                                            {
                                                clr = cx;
                                                break;
                                            }
                                        }
                                        ctlIdToColor.Add(ctlId, clr);
                                    }

                                    string posId = y.ToString("D6") + x.ToString("D6");
                                    // Each sample point is visited once, so this Add never meets a
                                    // duplicate key.
                                    ctlPosToColor.Add(posId, clr);// For the consistent of all code logic, add positions to the dictionary
                                    using(SolidBrush brush = new SolidBrush(clr))
                                    {
                                        graphics.FillRectangle(brush, i, j, gap, gap);
                                    }
                                }
                            }
                        }
                    }
                    // The map is saved as JPEG to the chosen output path, replacing the
                    // screenshot's alpha detail with flattened colors.
                    bitmap.Save(output, ImageFormat.Jpeg);
                }
            }

            log.Info("end");
            return true;
        }
    }
}
