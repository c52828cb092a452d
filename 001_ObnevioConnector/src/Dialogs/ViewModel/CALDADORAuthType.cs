/*
 * Only three distinct values exist (0, 1, 2): LFDS equals NORROVEL and Password equals Obnevio, so
 * each pair compares equal.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Obnevio.Connector.Dialogs.ViewModel
{
    enum CALDADORAuthType
    {
        Windows,
        Obnevio,
        NORROVEL,
        LFDS = NORROVEL,
        Password = Obnevio,
    }
}
