// Stand-in: namespaces of the maker's libraries that the program only imports (nothing of them is used).
// Each holds an internal marker type: a namespace without types does not reach the assemblies that reference this one.
namespace Obnevio.RepositoryAccess.READefinitions { internal static class NamespaceMarker { } }
namespace Obnevio.WindowsClients.ObnevioImaging { internal static class NamespaceMarker { } }
namespace Obnevio.Wizard.Command { internal static class NamespaceMarker { } }
namespace ClientAutomation { internal static class NamespaceMarker { } }
namespace Hardcodet.Wpf.TaskbarNotification { internal static class NamespaceMarker { } }
