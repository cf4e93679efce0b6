/*
 * Adds north-up state and day-mode forwarding to the base image-button presenter for a compass
 * button. Start runs the base start, copies the NorthUpTracking guidance setting into the button
 * and subscribes so that later setting changes update it. Stop runs the base stop and then
 * detaches.
 */
using System;
using Drive.Controls.Interfaces;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services.Interfaces;

namespace Drive.Presenters.Controls
{
    public class CompassButtonPresenter : SimpleImageButtonPresenter, ICompassButtonPresenter
    {
        private readonly ICompassButton compassButton;
        private readonly IGuidanceSettingsService guidanceSettings;

        public CompassButtonPresenter(ICompassButton control) : base(control)
        {
            compassButton = control;
            guidanceSettings = ApplicationContext.Services.GuidanceSettings;
        }

        public override void Start()
        {
            base.Start();
            compassButton.IsNorthUp = guidanceSettings.NorthUpTracking;
            SubscribeToEvents();
        }

        public override void Stop()
        {
            base.Stop();
            UnSubscribeFromEvents();
        }

        private void SubscribeToEvents()
        {
            // Removing the handler first keeps repeated Start calls from attaching it twice.
            UnSubscribeFromEvents();
            guidanceSettings.GuidanceSettingsChanged += OnGuidanceSettingsChanged;
        }

        private void UnSubscribeFromEvents()
        {
            guidanceSettings.GuidanceSettingsChanged -= OnGuidanceSettingsChanged;
        }

        protected override void OnIsDayModeChanged(bool isDayMode)
        {
            compassButton.IsDayMode = isDayMode;
        }

        private void OnGuidanceSettingsChanged(object sender, EventArgs e)
        {
            compassButton.IsNorthUp = guidanceSettings.NorthUpTracking;
        }
    }
}
