/*
 * A flow step that writes every token of the running flow to an XML file through LFCSerializer. It
 * first runs any deferred works so their tokens are included. The target is the context's
 * OutputFile when set, otherwise the step's FilePath attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service.Works
{
    /// <summary>
    /// Output tokens to user specified file.
    /// </summary>
    public sealed class OutputTokens : IWork
    {
        private static readonly LogWrapper _log = LogWrapper.GetLogger("Svc.OutputTokens");

        private LFCStepDef _workerDef;

        public OutputTokens(LFCStepDef workerDef)
        {
            _workerDef = workerDef;
        }

        /// <summary>
        /// A step with no attribute list, or no attribute named BuiltInConstant.FilePath, yields an
        /// empty string rather than null.
        /// </summary>
        public string OutputPath
        {
            get 
            {
                if (_workerDef.Attributes == null)
                    return "";
                LFCAttributeDef attrib = _workerDef.Attributes.Find(delegate(LFCAttributeDef r) { return r.Name == BuiltInConstant.FilePath; });
                if (attrib == null)
                    return "";
                else
                    return attrib.Value;
            }
        }

        #region IWork Members

        public string WorkName
        {
            get { return string.Empty; }
        }

        public bool Execute(FlowContext context)
        {
            _log.Info("start");

            // With neither path set, nothing is written and the step still returns true. Example:
            // OutputFile "out\t.xml" with attribute "a.xml" writes out\t.xml, creating the out
            // folder if needed.
            if (!String.IsNullOrEmpty(OutputPath) || !String.IsNullOrEmpty(context.OutputFile))
            {
                string tempPath = !String.IsNullOrEmpty(context.OutputFile) ? context.OutputFile : OutputPath;
                _log.InfoFormat("output tokens to {0}", tempPath);
                string cfgDir = Path.GetDirectoryName(tempPath);
                if (!String.IsNullOrEmpty(cfgDir) && !Directory.Exists(cfgDir))
                    Directory.CreateDirectory(cfgDir);

                // wait for all backgound works
                ICollection<DeferredExecutionIdentifier> ids = context.GetAllDeferredWorks();
                // Run here so tokens that deferred works produce are present before the values are
                // collected.
                foreach (DeferredExecutionIdentifier id in ids)
                    context.ExecuteWork(id);

                LFCInputOutput iop = new LFCInputOutput();
                ICollection<string> allTokenNames = context.GetAllTokenNames();
                foreach (string currToken in allTokenNames)
                {
                    LFCTokenValue tInfo;
                    // Names for which TryGetToken fails are left out rather than written empty.
                    if (context.TryGetToken(currToken, out tInfo))
                        iop.TokenValues.Add(tInfo);
                }
                LFCSerializer.Serialize(iop, tempPath);
            }
            
            _log.Info("end");
            return true;
        }


        #endregion
    }
}
