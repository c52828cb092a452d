// Stand-in for the maker's workflow library: one input parameter of a business process.
namespace Obnevio.Workflow.BusinessProcess.Parameters
{
    public class InstructionParameter
    {
        internal InstructionParameter(string name, string type, bool multiValued, string defaultValue)
        {
            Name = name;
            Type = type;
            MultiValued = multiValued;
            DefaultValue = defaultValue;
        }

        public string Name { get; }

        /// <summary>
        /// The parameter's data type by name, e.g. "String" or "Number".
        /// </summary>
        public string Type { get; }

        public bool MultiValued { get; }

        public string DefaultValue { get; }
    }
}
