// Stand-in: namespaces of the maker's libraries that the program only imports (nothing of them is used).
namespace Obnevio.RepositoryAccess.READefinitions { }
namespace Obnevio.DocumentServices { }
namespace Obnevio.WindowsClients.ObnevioImaging { }
namespace Obnevio.Wizard.Command { }
namespace ClientAutomation { }
namespace Hardcodet.Wpf.TaskbarNotification { }
