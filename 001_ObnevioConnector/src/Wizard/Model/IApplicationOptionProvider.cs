/*
 * A contract for reading and setting application options: background mode, iframe display and
 * process running, plus a read-only window handle and start application model.
 */
namespace Obnevio.Connector.Wizard.Model;

public interface IApplicationOptionProvider
{
    bool IsBackground { get; set; }
    bool IsLFSRelatedAction { get; }
    bool ShowInIframe { get; set; }
    bool ShowInIframeOption { get; }
    bool HasOnlyOneApplication { get; }
    bool RunProcess { get; set; }
    int AppWindowHandle { get; }
    SourceApplicationModel StartApplication { get; }
}
