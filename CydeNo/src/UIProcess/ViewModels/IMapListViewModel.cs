/*
 * Base view-model contract for a map with an expandable list header. It is disposable and
 * implements INotifyPropertyChanged so bindings can observe it.
 */
using CydeNo.UIComponents;
using CydeNo.UIComponents.ExpCompHeaders;
using System;
using System.ComponentModel;

namespace CydeNo.UIProcess.ViewModels
{
    public interface IMapListViewModel : IDisposable, INotifyPropertyChanged
    {
        bool IsMapDimmed { get; }

        bool IsExpandable { get; set; }
        bool IsExpandableComponentOpen { get; set; }
        /// <summary>
        /// HeaderHeight is read-only while the header texts and state are settable, so its value
        /// comes only from the implementation.
        /// </summary>
        double HeaderHeight { get; }
        String HeaderText { get; set; }
        String HeaderSubText { get; set; }
        ExpCompHeaderControl.HeaderState HeaderState { get; set; }
        ExpandableComponent ExpandableComponent { get; set; }
    }
}
