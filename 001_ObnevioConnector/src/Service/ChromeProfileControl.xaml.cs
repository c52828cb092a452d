using System.Windows.Controls;
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Service
{
}
