using Obnevio.Connector.Service;
using Obnevio.Connector.Token;
using Obnevio.Connector.WindowFinder;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// One control of the target window and the value (text and tokens) a write step puts in it.
    /// </summary>
    internal class WriteMappingModel : WriteCommitCtrlModel
    {
        private readonly IControlBuilderHost _host;

        public WriteMappingModel(LFCWindowFinderContext windowFinderContext, IWindowAnalyst analyst, ITokenProvider tokenProvider, IControlBuilderHost host)
            : base(windowFinderContext, analyst)
        {
            _host = host;
        }

        /// <summary>
        /// A mapping needs a control and a name no other mapping of the window has.
        /// </summary>
        public override bool IsValid
        {
            get { return base.IsValid && !string.IsNullOrWhiteSpace(CtrlName) && !_host.DoesControlExist(this); }
        }

        public void InvokeValidate()
        {
            OnPropertyChanged(nameof(CtrlName));
            OnPropertyChanged(nameof(IsValid));
        }

        /// <summary>
        /// A function of the value to write that sets the element CSSSelector finds and tells the
        /// page it changed.
        /// </summary>
        public override string GetJavascriptForWrite()
        {
            return string.Format("function(v){{var e=document.querySelector('{0}');if(e){{e.value=v;e.dispatchEvent(new Event('input',{{bubbles:true}}));e.dispatchEvent(new Event('change',{{bubbles:true}}));}}}}", TokenBuilderModel.EscapeForScript(CSSSelector));
        }
    }
}
