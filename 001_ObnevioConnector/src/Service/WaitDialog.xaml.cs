using System.Windows;
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Service
{
}
