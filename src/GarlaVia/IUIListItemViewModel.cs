/*
 * Exposes a list of UI items plus a ModelChanged event for listeners.
 */
using System;
using System.Collections.Generic;

namespace GarlaVia
{
    public interface IUIListItemViewModel
    {
        IList<IUIListItem> Items { get; }
        event EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}
