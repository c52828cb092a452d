// Stand-in for the maker's wizard controls library: the event data of a newly picked element.
using System;

namespace Obnevio.Wizard.Controls
{
    public class ElementChangedEventArgs : EventArgs
    {
        public ElementChangedEventArgs(string newElementId)
        {
            NewElementId = newElementId;
        }

        public string NewElementId { get; }
    }
}
