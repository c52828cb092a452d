/*
 * A flow step that saves the analyzed control tree text to a file. The path comes from
 * FlowContext.OutputFile when set, otherwise from the step's FilePath attribute; when both are
 * empty, nothing is written. A missing folder is created, and the file is overwritten with UTF-16
 * text.
 */
using System.IO;
using System.Text;

using Obnevio.Connector.Models;

using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    public class OutputControlTree : IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.OutputControlTree");

        private CALDADORStepDef _workerDef;

        public OutputControlTree(CALDADORStepDef workerDef)
        {
            _workerDef = workerDef;
        }

        public string OutputPath
        {
            get
            {
                // Returns an empty string when the step has no attribute list or no FilePath
                // attribute.
                if (_workerDef.Attributes == null) return "";
                CALDADORAttributeDef attr = _workerDef.Attributes.Find(delegate(CALDADORAttributeDef r) { return r.Name == BuiltInConstant.FilePath; });
                if (attr == null) return "";
                return attr.Value;
            }
        }

        #region IWork Members

        public string WorkName
        {
            get { return string.Empty; }
        }

        public bool Execute(FlowContext context)
        {
            log.Info("start");
            //output control tree
            if (!string.IsNullOrEmpty (OutputPath ) || !string.IsNullOrEmpty(context.OutputFile))
            {
                string file = string.IsNullOrEmpty(context.OutputFile) ? this.OutputPath : context.OutputFile;
                log.InfoFormat("output control tree to {0}", file);
                string folder = Path.GetDirectoryName(file);
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder)) Directory.CreateDirectory(folder);
                // false means overwrite. Encoding.Unicode writes UTF-16 little-endian with a
                // byte-order mark.
                using (StreamWriter writer = new StreamWriter(file, false, Encoding.Unicode))
                {
                    writer.WriteLine(context.ControlTree);
                }
            }
            log.Info("end");
            return true;
        }

        #endregion
    }
}
