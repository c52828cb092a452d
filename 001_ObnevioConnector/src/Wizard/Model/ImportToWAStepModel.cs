/*
 * Imports files through the web-access repository model and reuses the import pages and settings
 * of ImportDocStepModel. It swaps in its own step type, repository page, parent-window hookup and
 * connection attributes through overrides. The web-access model is kept as a typed field alongside
 * the base's Repository, so its specific members stay reachable.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Token;
using Obnevio.Connector.Wizard.View;
using Obnevio.Connector.Wizard.ViewModel;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// Imports files as new documents through the web-access server's connector service; the
    /// pages and settings are those of ImportDocStepModel with the web-access repository.
    /// </summary>
    internal class ImportToWAStepModel : ImportDocStepModel, ILoadCredential
    {
        private readonly WARepositoryModel _waModel;

        public ImportToWAStepModel(ITokenProvider tokenProvider, string fileName, bool importsSourceFiles, IApplicationOptionProvider appOptions)
            : this(new WARepositoryModel(WARepositoryFlags.AllowWebAccessAPIOnly, null, null), tokenProvider, fileName, importsSourceFiles, appOptions)
        {
        }

        /// <summary>
        /// The same instance is handed to the base as the repository and kept here with its own
        /// type.
        /// </summary>
        private ImportToWAStepModel(WARepositoryModel waModel, ITokenProvider tokenProvider, string fileName, bool importsSourceFiles, IApplicationOptionProvider appOptions)
            : base(waModel, tokenProvider, fileName, importsSourceFiles, appOptions)
        {
            _waModel = waModel;
            // This is set after the base constructor runs, so the web-access model has no owner
            // while the base builds its models.
            _waModel.Owner = this;
            _waModel.UseNewSearchSyntax = true;
        }

        protected override LFCBuiltInStep StepType
        {
            get { return LFCBuiltInStep.ImportToWA; }
        }

        protected override WizardStep GetRepositoryStep()
        {
            return new WizardStep(new LFCWizardWARepoPageViewModel(_waModel), typeof(LFCWizardWARepoPageView));
        }

        protected override void SetParentWindowProvider()
        {
            _waModel.ParentWndProvider = this;
        }

        protected override void AddConnectionAttributes(LFCStepDef step)
        {
            // Only the connector service address, the repository and the Windows sign-in flag are
            // written, not the server, port or LFDS settings of the base.
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.WebAccessUrl, Value = _waModel.GetWAConnectorIntegrationService() });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFRepository, Value = _waModel.Repository });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.WindowsAuth, Value = System.Convert.ToString(_waModel.UseWindowsAuthentication) });
        }

        /// <summary>
        /// Asks for the user and password of the repository.
        /// </summary>
        public bool LoadCredential()
        {
            // Uses the first page's window, so the pages must have been built.
            return _waModel.AskForCredential(_steps[0].ViewModel.Context.Owner);
        }
    }
}
