// Namespaces that files import and that hold nothing those files use.
namespace Obnevio.Connector.Diagnostic { }
namespace Obnevio.Connector.Exceptions { }
namespace Obnevio.Connector.LFServerHelper { }
namespace Obnevio.Connector.Lib.RepositoryUtils { }
namespace Obnevio.Connector.Service.LogicalExpression { }
namespace Obnevio.Connector.Services { }
namespace Obnevio.Connector.UIAutomation { }
namespace Obnevio.Connector.Utils.Serialization { }
namespace Obnevio.Connector.Workflow { }
