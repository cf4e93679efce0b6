using System;
using System.Windows.Input;
using Drive.Controls.Interfaces;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services.Interfaces;

namespace Drive.Presenters.Controls
{
    /// <summary>
    /// Keeps an image button in the map's day or night mode while started and passes its taps on.
    /// </summary>
    public class SimpleImageButtonPresenter : ISimpleImageButtonPresenter
    {
        private readonly ISimpleImageButton button;
        private IMapSettingsService mapSettings;

        public SimpleImageButtonPresenter(ISimpleImageButton control)
        {
            button = control;
        }

        public event EventHandler<GestureEventArgs> Tap
        {
            add { button.Tap += value; }
            remove { button.Tap -= value; }
        }

        public bool IsEnabled
        {
            get { return button.IsEnabled; }
            set { button.IsEnabled = value; }
        }

        public virtual void Start()
        {
            mapSettings = ApplicationContext.Services.MapSettings;
            mapSettings.MapSettingsChanged -= OnMapSettingsChanged;
            mapSettings.MapSettingsChanged += OnMapSettingsChanged;
            OnIsDayModeChanged(mapSettings.DayMode);
        }

        public virtual void Stop()
        {
            if (mapSettings != null)
                mapSettings.MapSettingsChanged -= OnMapSettingsChanged;
        }

        public void Terminate()
        {
            Stop();
        }

        /// <summary>
        /// Shows the button in day or night mode.
        /// </summary>
        protected virtual void OnIsDayModeChanged(bool isDayMode)
        {
            button.IsDayMode = isDayMode;
        }

        private void OnMapSettingsChanged(object sender, EventArgs e)
        {
            OnIsDayModeChanged(mapSettings.DayMode);
        }
    }
}
