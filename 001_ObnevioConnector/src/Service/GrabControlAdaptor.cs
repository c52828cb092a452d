using System.Collections.Generic;
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Runs a ReadControl or OcrRegion step: one inner work per element of the step, in element order.
    /// </summary>
    internal class GrabControlAdaptor : IWork
    {
        private readonly List<IWork> _works = new List<IWork>();

        public GrabControlAdaptor(LFCStepDef workerDef, bool ocr)
        {
            foreach (LFCElementDef element in workerDef.Elements)
                _works.Add(ocr ? (IWork)new OCRRegion(element) : new ReadControl(element));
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
            return true;
        }
    }
}
