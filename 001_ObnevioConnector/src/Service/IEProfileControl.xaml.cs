using System.Windows;
using System.Windows.Controls;
using Obnevio.RepositoryAccess;
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Service
{
}
