using System.Collections.Concurrent;
using System.Windows;

namespace Obnevio.Connector.Service
{
}
