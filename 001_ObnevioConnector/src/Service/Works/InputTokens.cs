using System;
using System.IO;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service.Works
{
    /// <summary>
    /// Reads tokens from a file as OutputTokens writes it into the flow's tokens.
    /// </summary>
    public sealed class InputTokens : IWork
    {
        private static readonly LogWrapper _log = LogWrapper.GetLogger("Svc.InputTokens");

        private LFCStepDef _workerDef;

        public InputTokens(LFCStepDef workerDef)
        {
            _workerDef = workerDef;
        }

        /// <summary>
        /// Empty when the step has no attributes or no FilePath attribute.
        /// </summary>
        public string InputPath
        {
            get { return _workerDef.Attributes?.Find(r => r.Name == BuiltInConstant.FilePath)?.Value ?? ""; }
        }

        public string WorkName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Reads nothing when the step names no file; a named file that is missing fails with
        /// 20007. A token read replaces the flow's token of the same name.
        /// </summary>
        public bool Execute(FlowContext context)
        {
            _log.Info("start");
            string path = InputPath;
            if (!String.IsNullOrEmpty(path))
            {
                if (!File.Exists(path))
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.PathNotExisted, path);
                _log.InfoFormat("input tokens from {0}", path);
                LFCInputOutput iop = (LFCInputOutput)LFCSerializer.Deserialize(path, typeof(LFCInputOutput));
                foreach (LFCTokenValue token in iop.TokenValues)
                {
                    if (!String.IsNullOrEmpty(token.Name))
                        context.AddOrUpdateToken(token.Name, token);
                }
            }
            _log.Info("end");
            return true;
        }
    }
}
