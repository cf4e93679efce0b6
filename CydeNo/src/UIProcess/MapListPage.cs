/*
 * Extends the base page with an expandable list component whose list state is applied after the
 * map state. A back press first closes an open component the user has interacted with rather than
 * leaving the page. The component is disposed when the page leaves the journal.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Navigation;

using Microsoft.Phone.Shell;

using CydeNo.Map;
using CydeNo.Navigation;
using CydeNo.OneWorld;
using CydeNo.UIComponents;
using CydeNo.UIComponents.InfoPanel;
using CydeNo.UIComponents.InfoPanel.List;
using CydeNo.UIComponents.InfoPanel.List.VenueMaps;
using CydeNo.UIComponents.LiveSight;
using CydeNo.UIComponents.MapEngines.NMAA;
using CydeNo.UIComponents.Routes;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.PublicTransit;
using CydeNo.UIComponents.MapLegends;


namespace CydeNo.UIProcess
{
    public abstract class MapListPage : AppBasePage
    {
        #region Macro and Life cycle Methods
        protected MapListPage(){ }
        protected MapListPage(PageType type) : base(type) { }
        #endregion

        #region Protected Properties
        /// <summary>
        /// Back navigation proceeds normally unless a component exists, is open and has been
        /// touched by the user.
        /// </summary>
        protected virtual bool SkipExpandableComponentClosing
        {
            get
            {
                return ExpandableComponent == null || !ExpandableComponent.IsOpen || !ExpandableComponent.IsUserInteracted;
            }
        }

        protected CydeNo.UIComponents.ExpandableComponent ExpandableComponent
        {
            get
            {
                return expandableComponent;
            }
            set
            {
                // On a new non-null component, its application bar loses any menu item pointing to
                // this page, and its orientation is bound to the page's unless a binding already
                // exists.
                if (expandableComponent != value)
                {

                    expandableComponent = value;
                    if (expandableComponent != null)
                    {
                        HandleApplicationBar(expandableComponent.ApplicationBar);

                        if (expandableComponent.GetBindingExpression(ExpandableComponent.OrientationProperty) == null)
                        {
                            expandableComponent.SetBinding(ExpandableComponent.OrientationProperty, new Binding("Orientation") { Source = this });
                        }
                    }
                }
            }
        }
        #endregion

        #region Public and Derivation Methods
        protected override void OnRemovedFromJournal(JournalEntryRemovedEventArgs e)
        {
            base.OnRemovedFromJournal(e);

            ReleaseExpandableComponent();
        }

        /// <summary>
        /// An open component the user touched is closed and navigation cancelled. The base call
        /// still runs but returns early because Cancel is true, so shared state is kept and Main is
        /// not made root.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            if (e == null || e.Cancel)
            {
                base.OnBackKeyPress(e);
                return;
            }

            if (SkipExpandableComponentClosing)
            {
                base.OnBackKeyPress(e);
                return;
            }

            e.Cancel = true;

            // Safe navigation is performed by ExpandableComponent when closing
            ExpandableComponent.SetOpen(false, userInteraction: true);

            base.OnBackKeyPress(e);
        }

        protected virtual void ReleaseExpandableComponent()
        {
            if (ExpandableComponent == null) return;

            // The field is not cleared, so ExpandableComponent still returns the disposed
            // component.
            ExpandableComponent.Dispose();
            
        }

        protected virtual void ApplyListState()
        {
            if (NavigationMessage is MapListNavigationMessage && ExpandableComponent != null)
                ((MapListNavigationMessage)NavigationMessage).ApplyListState(ExpandableComponent);
        }

        /// <summary>
        /// Map state goes first, then the list state is applied to the component; no list state is
        /// applied while the component is null.
        /// </summary>
        protected override void ApplyStateData(bool applyBubbleData = true)
        {
            ApplyMapState(applyBubbleData);
            ApplyListState();
        }
        #endregion

        #region Private Members
        private ExpandableComponent expandableComponent;
        #endregion
    }
}
