/*
 * Popup contract: a CanClose routed event and a Cancelled flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace SOLVOVIO.View
{ 
    internal interface IPopupView
    {    
        event RoutedEventHandler CanClose;
        bool Cancelled { get; }
    } 
}
