// Stand-in for the maker's workflow library: a business process's starting instructions, read from its XML.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Obnevio.Workflow.BusinessProcess.Parameters;

namespace Obnevio.Workflow.BusinessProcess
{
    /// <summary>
    /// Reads the instructions the repository keeps for a business process:
    /// <c>&lt;StartingInstructions DiagramViewUrl="..."&gt;&lt;Parameter Name="..." Type="..." MultiValued="true|false"
    /// DefaultValue="..."/&gt;...&lt;/StartingInstructions&gt;</c>.
    /// </summary>
    public class StartingInstructionsDocument
    {
        public string BusinessProcessDiagramViewUrl { get; private set; }

        public IEnumerable<InstructionParameter> InstructionParameters { get; private set; } = new List<InstructionParameter>();

        /// <exception cref="System.Xml.XmlException">The text is not XML.</exception>
        public void LoadXml(string xml)
        {
            XElement root = XDocument.Parse(xml).Root;
            BusinessProcessDiagramViewUrl = (string)root.Attribute("DiagramViewUrl") ?? string.Empty;
            InstructionParameters = root.Elements("Parameter").Select(p => new InstructionParameter(
                (string)p.Attribute("Name"), (string)p.Attribute("Type") ?? "String",
                (bool?)p.Attribute("MultiValued") ?? false, (string)p.Attribute("DefaultValue"))).ToList();
        }
    }
}
