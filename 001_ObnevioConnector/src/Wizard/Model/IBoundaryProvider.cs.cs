/*
 * Exposes a control's bounds as a WPF Rect, which implementers must supply.
 */
namespace Obnevio.Connector.Wizard.Model;

using System.Windows;

internal interface IBoundaryProvider
{
    Rect ControlRect { get; }
}
