using Obnevio.Connector.Models;
using Obnevio.Connector.Native;
using System;
using System.Collections.Generic;
using System.Windows.Automation;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Description of a recognised control: matching condition, selector, control type and property
    /// pairs. The constructor starts Properties as an empty list, while StructureHierarcy stays
    /// null until it is assigned.
    /// </summary>
    public class ControlEntity
    {
        public ControlEntity()
        {
            Properties = new List<Tuple<LFCControlProperty, string>>();
        }

        public string Condition { get; set; }

        public string CssSelector { get; set; }

        public string ControlType { get; set; }

        /// <summary>
        /// Indicate whether the element is a structure element
        /// </summary>
        public bool IsStructure { get; set; }

        /// <summary>
        /// The recognized region rectangle, defined by offset(t-top offset, r-right offset, b-bottom offset, l-left offset)
        /// e.g. {t=2px : r=8px : b=30px : l=0px}, means the expected region
        /// </summary>
        public string RegionRect { get; set; }

        public List<string> StructureHierarcy { get; set; }

        public PushDataPattern PatternToPushData { get; set; }

        public List<Tuple<LFCControlProperty, string>> Properties { get; set; }
    }
}
