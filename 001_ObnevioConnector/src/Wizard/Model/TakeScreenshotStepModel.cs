/*
 * Wraps another step model so that its import steps run after a screenshot is taken. Saved
 * definitions place a capture-mode step first, followed by the wrapped import steps retyped as
 * ImportScreenshot, with their real type kept in a ScreenshotTakeAction attribute.
 * CheckLFCStepCompatibilityInternal reads the capture mode and chosen tuning attributes from the
 * first step, restores the real types and hands the rest to the wrapped model.
 * ToLFCStepDefInternal does the reverse on the wrapped model's output. The wizard shows the
 * screenshot page, followed by the wrapped model's pages.
 */
using Obnevio.Connector.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace Obnevio.Connector.Wizard.Model
{
    internal class TakeScreenshotStepModel : StepModelBase, IParentWindowProvider
    {
        /// <summary>
        /// Names of first-step attributes that are kept unchanged and written back on save. They
        /// are matched ignoring case, so "captureinterval" also counts.
        /// </summary>
        private static readonly List<string> CustomizeAttributeNames = 
            new List<string>()
            { 
                BuiltInConstant.ImageHeightOfEachPage, 
                BuiltInConstant.SeparateIntoLFPages, 
                BuiltInConstant.CaptureInterval ,
                BuiltInConstant.UseAdvancedStitchAlgorithm
            };

        private List<WizardStep> _steps;
        private ScreenshotOptionsModel _screenshotOptionsModel;
        private StepModelBase _importStepModel;
        /// <summary>
        /// Stays null until a compatibility check runs, so saving a new step writes only the
        /// capture mode.
        /// </summary>
        private List<CALDADORAttributeDef> _customizedAttributes;

        public TakeScreenshotStepModel(IApplicationOptionProvider appProvider, StepModelBase importStepModel)
        {
            _screenshotOptionsModel = new ScreenshotOptionsModel(appProvider);
            _importStepModel = importStepModel;
        }

        protected override List<WizardStep> GetWizardStepsInternal()
        {
            if (_steps == null)
            {
                _steps = new List<WizardStep>();
                _steps.Add(new WizardStep(new ViewModel.CALDADORWizardScreenshotPageViewModel(_screenshotOptionsModel), typeof(View.CALDADORWizardScreenshotPageView)));
                // The wrapped model's pages follow the screenshot page, and their order comes from
                // GetWizardSteps.
                _steps.AddRange(_importStepModel.GetWizardSteps());
            }
            return _steps;
        }

        protected override bool CheckLFCStepCompatibilityInternal(CALDADORStepDef[] steps)
        {
            // The first step is read as the capture-mode step. An empty array throws
            // IndexOutOfRangeException, and an unknown mode name makes Enum.Parse throw
            // ArgumentException.
            var modeDef = steps[0];
            foreach (var att in modeDef.Attributes)
            {
                if (att.Name == BuiltInConstant.ScreenshotCaptureMode)
                {
                    _screenshotOptionsModel.CaptureMode = (ScreenshotCaptureMode)Enum.Parse(typeof(ScreenshotCaptureMode), att.Value);
                }
            }

            // A fresh list is made on each check, so attributes from an earlier load are not
            // carried over.
            _customizedAttributes = new List<CALDADORAttributeDef>();
            foreach(var attr in steps[0].Attributes)
            {
                if(CustomizeAttributeNames.Exists(r=>string.Equals(attr.Name, r, StringComparison.InvariantCultureIgnoreCase)))
                {
                    _customizedAttributes.Add(attr);
                }
            }

            // The remaining steps, one fewer than the input, go to the wrapped model. A
            // single-step input leaves an empty array.
            CALDADORStepDef[] importSteps = new CALDADORStepDef[steps.Length - 1];
            for (int i = 0; i < importSteps.Length; i++)
            {
                // Each step passes through ObjectCopier.Clone before its Type is changed. The
                // first ScreenshotTakeAction attribute found sets the type, for example an
                // ImportScreenshot step holding the action "ImportDoc" becomes an ImportDoc step.
                importSteps[i] = ObjectCopier.Clone(steps[i + 1]);

                foreach (var att in importSteps[i].Attributes)
                {
                    if(att.Name == BuiltInConstant.ScreenshotTakeAction)
                    {
                        importSteps[i].Type = att.Value;
                        break;
                    }
                }
            }

            // The result depends only on the wrapped model. The first step's own type is not
            // checked here.
            bool compatible = _importStepModel.CheckLFCStepCompatibility(importSteps);
            return compatible;
        }

        protected override CALDADORStepDef[] ToLFCStepDefInternal()
        {
            CALDADORStepDef[] impSteps = _importStepModel.ToLFCStepDef();
            foreach (var imp in impSteps)
            {
                // Only the three import types are wrapped; any other step type the wrapped model
                // returns is kept as it is.
                if (imp.Type == BuiltInConstant.Convert(CALDADORBuiltInStep.ImportDoc)||
                    imp.Type == BuiltInConstant.Convert(CALDADORBuiltInStep.ImportToWA)||
                    imp.Type == BuiltInConstant.Convert(CALDADORBuiltInStep.ImportCurrentDoc))
                {
                    // Keeps the real type in an attribute before overwriting it, which is the form
                    // CheckLFCStepCompatibilityInternal undoes.
                    imp.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.ScreenshotTakeAction, Value = imp.Type });
                    imp.Type = BuiltInConstant.Convert(CALDADORBuiltInStep.ImportScreenshot);
                }
            }
            CALDADORStepDef captureMode = new CALDADORStepDef();
            // Convert.ToString writes the enum name, which Enum.Parse reads back when the
            // definition is loaded again.
            captureMode.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.ScreenshotCaptureMode, Value = Convert.ToString(_screenshotOptionsModel.CaptureMode) });
            // Attributes kept from the last loaded definition are written back unchanged after the
            // capture mode.
            if(_customizedAttributes != null)
            {
                foreach(var attr in _customizedAttributes)
                {
                    captureMode.Attributes.Add(attr);
                }
            }
            captureMode.Type = BuiltInConstant.Convert(CALDADORBuiltInStep.TakeScreenshot);

            var steps = new List<CALDADORStepDef>(impSteps);
            // The capture step must be first, because CheckLFCStepCompatibilityInternal reads
            // steps[0] as the mode and treats everything after it as import steps.
            steps.Insert(0, captureMode);
            return steps.ToArray();
        }

        public Window GetParentWindow()
        {
            // Throws NullReferenceException if the steps have not been built. The screenshot
            // page's owner serves as the wizard window.
            return _steps[0].ViewModel.Context.Owner;
        }

        public IntPtr GetParentWindowHandle()
        {
            WindowInteropHelper helper = new WindowInteropHelper(_steps[0].ViewModel.Context.Owner);
            // Returns IntPtr.Zero until the owner window has a native handle.
            return helper.Handle;
        }
    }
}
