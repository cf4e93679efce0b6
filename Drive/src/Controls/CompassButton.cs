using System;
using Drive.Controls.Interfaces;
using Drive.FrameworkExtensions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Drive.Controls
{	
	public class CompassButton : SimpleImageButton, ICompassButton
	{
		public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(CompassButton), null);
		public static readonly DependencyProperty TextVisibilityProperty = DependencyProperty.Register("TextVisibility", typeof(Visibility), typeof(CompassButton), null);

		private bool isNorthUp;

		public double Angle
		{
			set { SetValue(AngleProperty, value); }
			get { return (double)GetValue(AngleProperty); }
		}

		public Visibility TextVisibility
		{
			set { SetValue(TextVisibilityProperty, value); }
			get { return (Visibility)GetValue(TextVisibilityProperty); }
		}

		/// <summary>
		/// Setting this also drives TextVisibility, so the north label shows only while the map is
		/// north-up.
		/// </summary>
		public bool IsNorthUp
		{
			set
			{
				isNorthUp = value;
				var visibility = value ? Visibility.Visible : Visibility.Collapsed;

				if (TextVisibility != visibility)
				{
					TextVisibility = visibility;
				}
			}
			get
			{
				return isNorthUp;
			}
		}

		public CompassButton()
		{
			DefaultStyleKey = typeof(CompassButton);
			IsDayModeChanged += OnIsDayModeChanged;
		}

		private void OnIsDayModeChanged(object sender, bool e)
		{
	        // Foreground is set only when IsDayModeChanged fires, not in the constructor.
	        var resourceName = IsDayMode ? "UI_CompassButton_Day_TextBrush" : "UI_CompassButton_Night_TextBrush";
			var brush = AppResources.Get<SolidColorBrush>(resourceName);
	        if (!(Foreground as SolidColorBrush).AreEquals(brush))
	        {
		        Foreground = brush;
	        }
		}

		/// <summary>
		/// These explicit members forward to the inherited Tap and IsEnabled, so callers using
		/// ISimpleImageButton reach the same members.
		/// </summary>
		event EventHandler<GestureEventArgs> ISimpleImageButton.Tap
		{
			add { Tap += value; }
			remove { Tap -= value; }
		}

		bool ISimpleImageButton.IsEnabled
		{
			set { IsEnabled = value; }
			get { return IsEnabled; }
		}
	}
}
