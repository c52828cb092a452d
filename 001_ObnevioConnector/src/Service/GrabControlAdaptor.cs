using System;
using System.Collections.Generic;
using System.Threading;
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Runs a ReadControl or OcrRegion step: one inner work per element of the step, in element order. A step with
    /// PreviewTokenValues then hands the values to the user, who confirms or corrects them, or cancels the flow.
    /// </summary>
    internal class GrabControlAdaptor : IWork, IRequireUserGrabControlResultHandler
    {
        private readonly List<IWork> _works = new List<IWork>();
        private readonly List<string> _tokenNames = new List<string>();
        private readonly bool _ocr;
        private readonly bool _preview;
        private readonly ManualResetEvent _answered = new ManualResetEvent(false);
        private IDictionary<string, LFCTokenValue> _userValues;

        public GrabControlAdaptor(LFCStepDef workerDef, bool ocr)
        {
            _ocr = ocr;
            foreach (LFCAttributeDef attr in workerDef.Attributes)
            {
                if (attr.Name == BuiltInConstant.PreviewTokenValues)
                    _preview = string.Compare(attr.Value, "True", true) == 0;
            }
            foreach (LFCElementDef element in workerDef.Elements)
            {
                _works.Add(ocr ? (IWork)new OCRRegion(element) : new ReadControl(element));
                _tokenNames.Add(element.Name);
            }
        }

        public string WorkName
        {
            get { return _works.Count == 0 ? null : _works[0].WorkName; }
        }

        /// <summary>
        /// Stops at the first element whose work fails, and between elements when the flow is terminated.
        /// </summary>
        public bool Execute(FlowContext context)
        {
            foreach (IWork work in _works)
            {
                if (context.IsForceTerminated)
                    throw new LFCServiceException(LFCServiceErrors.USER_INTERRUPTED);
                if (!work.Execute(context))
                    return false;
            }
            if (_preview && context.RequireUserInputHandler != null)
                HandOver(context);
            return true;
        }

        /// <summary>
        /// OCR regions are read now rather than when their tokens are first used, so that the user sees them.
        /// </summary>
        private void HandOver(FlowContext context)
        {
            Dictionary<string, LFCTokenValue> values = new Dictionary<string, LFCTokenValue>();
            foreach (string name in _tokenNames)
            {
                if (_ocr)
                    context.ExecuteWork(new DeferredExecutionIdentifier(DeferredExecutionIdentifier.Category_ReadToken, name));
                LFCTokenValue value;
                if (context.TryGetToken(name, out value))
                    values[name] = value;
            }
            _answered.Reset();
            _userValues = null;
            Guid request = context.RequireUserInputHandler.OnRequireUserInput(new RequireUserGrabControlEventsArgs(context,
                _ocr ? GrabControlTokenType.Ocr : GrabControlTokenType.ReadControl, values, this));
            try
            {
                while (!_answered.WaitOne(200))
                {
                    if (context.IsForceTerminated)
                        throw new LFCServiceException(LFCServiceErrors.USER_INTERRUPTED);
                }
            }
            finally
            {
                context.RequireUserInputHandler.RemoveRequireUserInput(request);
            }
            if (_userValues == null)
                throw new LFCServiceException(LFCServiceErrors.USER_INTERRUPTED);
            foreach (KeyValuePair<string, LFCTokenValue> value in _userValues)
                context.AddOrUpdateToken(value.Key, value.Value);
        }

        public void Cancel()
        {
            _answered.Set();
        }

        public void Continue(IDictionary<string, LFCTokenValue> tokenValues)
        {
            _userValues = tokenValues;
            _answered.Set();
        }
    }
}
