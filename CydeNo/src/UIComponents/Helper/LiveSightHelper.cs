using CydeNo.OneWorld;
using CydeNo.Services;

namespace CydeNo.UIComponents.Helper
{
    /// <summary>
    /// Defines helper functionality to enable and disable the livesight.
    /// </summary>
    public static class LiveSightHelper
    {
        /// <summary>
        /// Sets the livesight feature enabled property.
        /// </summary>
        /// <param name="targetLayer">The Livesight is set only on this layer. All other map layers will be explicitly disabled.</param>
        /// <remarks>This method will disable the Livesight feature for all layers except the target layer. The update to the individual layers is performed in place,
        /// hence the update on the UI may not be immediate.</remarks>
        /// <param name="enabled">Whether the Livesight is enabled on the target layer.</param>
        public static void SetLivesightEnabled(bool enabled, ILayer targetLayer)
        {
            ILayer layer = targetLayer;
            // MapService.Current must be non-null here or this throws.
            MapControl mapControl = MapService.Current.MapControl;
            if (layer == null || mapControl == null || mapControl.Layers == null)
                return;

            // Every layer is written, so an earlier Livesight layer gets turned off even when
            // enabled is false.
            foreach (var layerElem in mapControl.Layers)
            {
                // Finds the target to activate Livesight and deal with all the other layers
                layerElem.IsLiveSightEnabled = (layerElem != layer) ? false : enabled;
            }
        }
    }
}
