using System.Windows;

namespace Obnevio.Connector.Wizard
{
    public interface IParentWindowProvider
    {
        Window GetParentWindow();
        /// <summary>
        /// Returns the same parent as a native handle, for interop callers.
        /// </summary>
        System.IntPtr GetParentWindowHandle();
    }

    public enum WizardPageStatus
    {
        NotCompleted,
        Completed,
        Current,
    }

    public interface IWizardPageViewTypeProvider
    {
        System.Type WizardPageViewType { get; }
    }
}
