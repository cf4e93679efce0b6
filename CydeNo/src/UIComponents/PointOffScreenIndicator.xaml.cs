namespace CydeNo.UIComponents
{
	using Helper;
	using Microsoft.Phone.Controls;
	using CydeNo.OneWorld;
	using CydeNo.Services;
	using System;
	using System.ComponentModel;
	using System.Device.Location;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Animation;

	/// <summary>
	/// This control displays an arrow in the direction of a target geo-location
	/// that lies outside the current map viewport. The arrow is hidden while
	/// the target is inside the current viewport.
	/// </summary>
	public partial class PointOffScreenIndicator : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Identifies the Dependency Property "TargetCoordinate"
		/// </summary>
        public static readonly DependencyProperty TargetCoordinateProperty =
            DependencyProperty.Register("TargetCoordinate", typeof(GeoCoordinate), typeof(PointOffScreenIndicator), new PropertyMetadata(null));

		/// <summary>
		/// X position of the indicator inside the control.
		/// </summary>
		private double xpos;

		/// <summary>
		/// Y position of the indicator inside the control.
		/// </summary>
		private double ypos;

		/// <summary>
		/// Initializes a new instance of the <see cref="PointOffScreenIndicator"/> class.
		/// </summary>
		public PointOffScreenIndicator()
		{
			this.InitializeComponent();
			// The TranslateTransform bindings for XPosition and YPosition resolve against this
			// control.
			this.LayoutRoot.DataContext = this;
			// Map events are attached on Loaded rather than here, so that they are paired with the
			// detach on Unloaded.
			this.Loaded += this.OnLoaded;
		}

		/// <summary>
		/// Notifies listeners for observable property changed updates.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Gets the X position property in form of double value that has been set up to place
		/// the indicator on the map control. 
		/// Notifies the property changed for its X position property.
		/// </summary>
		public double XPosition
		{
			get
			{
				return this.xpos;
			}
			
			private set
			{
				this.xpos = value;
				this.OnPropertyChanged("XPosition");
			}
		}

		/// <summary>
		/// Gets the Y position property in form of double value that has been set up to place
		/// the indicator on the map control.
		/// Notifies the property changed for its Y position property.
		/// </summary>
		public double YPosition
		{
			get
			{
				return this.ypos;
			}

			private set
			{
				this.ypos = value;
				this.OnPropertyChanged("YPosition");
			}
		}

		/// <summary>
		/// Gets or sets the target geo-location as a GeoCoordinate instance.
		/// </summary>
		public GeoCoordinate TargetCoordinate
		{
			get
			{
				return (GeoCoordinate)this.GetValue(TargetCoordinateProperty);
			}

			set
			{
				this.SetValue(TargetCoordinateProperty, value);
			}
		}

		/// <summary>
		/// Raise the property changed event implementation.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Loaded is detached here and reattached on Unloaded, so the map handlers are attached
			// once per load.
			this.Loaded -= this.OnLoaded;
			this.Unloaded += this.OnUnloaded;

            // Both events feed the same update, so the arrow is recomputed after a pan and after a
            // resolve.
            MapService.Current.MapControl.ResolveCompleted += this.OnMapCenterChangedCompleted;
			MapService.Current.MapControl.CenterChanged += this.OnMapCenterChangedCompleted;
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			this.Unloaded -= this.OnUnloaded;
			this.Loaded += this.OnLoaded;

            // Both handlers must be removed, or the map control keeps this control referenced and
            // updates it after it has left the tree.
            MapService.Current.MapControl.ResolveCompleted -= this.OnMapCenterChangedCompleted;
			MapService.Current.MapControl.CenterChanged -= this.OnMapCenterChangedCompleted;
		}

		private void OnMapCenterChangedCompleted(object sender, EventArgs e)
		{
			this.UpdateMapChange();
		}

		private void OnMapHeadingChanged(object sender, EventArgs e)
		{
			this.UpdateMapChange();
		}

		private void UpdateMapChange()
		{
			// Without a target nothing is recomputed, and the arrow keeps its last opacity and
			// position.
			if (this.TargetCoordinate == null)
			{
				return;
			}

			GeoCoordinate centerLocation = new GeoCoordinate(MapService.Current.MapControl.Center.Latitude, MapService.Current.MapControl.Center.Longitude);
			// Bearing from the map centre to the target, in degrees.
			double angle = MapMathHelper.RadianToDegree(MapMathHelper.GetAngleBetweenGeoCoordinates(centerLocation, TargetCoordinate));
            Rect viewport = MapService.Current.MapControl.GetViewPixelBounds();
            Point p = MapService.Current.MapControl.ConvertGeoCoordinateToViewportPoint(TargetCoordinate);
			
			// A visible target hides the arrow; its position is left as it was.
			if (viewport.Contains(p))
			{
				this.Indicator.Opacity = 0;
				return;
			}

            if (MapService.Current.MapControl != null)
            {
                // Subtracting the map heading turns the geographic bearing into a screen angle.
                // For example, a bearing of 90 with a heading of 30 draws the arrow at 60.
                angle -= MapService.Current.MapControl.Heading;
            }

			// The rotation is applied even when no edge point is found; opacity decides whether it
			// shows.
			this.IndicatorRotateTransform.Angle = angle;
			this.Indicator.Opacity = this.UpdateIndicatorPosition(angle) ? 1 : 0;
        }

        private bool UpdateIndicatorPosition(double angle)
        {
            double width = this.ActualWidth;
            double height = this.ActualHeight;
            double centerX = this.ActualWidth / 2;
            double centerY = this.ActualHeight / 2;
            double xxEquationResult = -1;
            double yyEquationResult = -1;
            double yxEquationResult = -1;
            double xyEquationResult = -1;

            // The shift by -90 makes 0 degrees point up on screen (y grows downwards): 0 gives the
            // direction (0,-1) and 90 gives (1,0).
            angle = angle - 90;
            angle = MapMathHelper.DegreeToRadian(angle);

            // Unit direction of a ray cast from the centre of the control.
            double xComponent = Math.Cos(angle);
            double yComponent = Math.Sin(angle);

            //Check first if angle is parallel to heading
            if (!xComponent.Equals(0))
            {
                //We avoid division by 0     
                yxEquationResult = (0 - centerX) / xComponent;
                // yx and xy are the ray lengths to the left and right edges; for a non-vertical
                // ray only one of them is positive.
                xyEquationResult = (width - centerX) / xComponent;
            }

            if (!yComponent.Equals(0))
            {
                //We avoid division by 0       
                xxEquationResult = (0 - centerY) / yComponent;
                // xx and yy are the ray lengths to the top and bottom edges.
                yyEquationResult = (height - centerY) / yComponent;
            }

            // The smallest positive length is the first edge the ray hits; the -1 placeholders and
            // negative lengths are dropped, and MaxValue means no hit. For a 480x800 control at
            // angle 0: the top gives 400 and the bottom -400, while cos leaves a tiny non-zero x
            // giving about 4e18, so the distance is 400 and the point is (240,0).
            double distance = Enumerable.Min(
                Enumerable.Concat(
                    Enumerable.Where(
                        new[] { yxEquationResult, xyEquationResult, xxEquationResult, yyEquationResult },
                        t1 => t1 > 0),
                    new[] { double.MaxValue }));

            if (distance < double.MaxValue)
            {
                double newX = centerX + (distance * xComponent);
                double newY = centerY + (distance * yComponent);

                // If the indicator is out of the map control area, move it back inside.
                newX = Math.Min(newX, this.ActualWidth);
                newY = Math.Min(newY, this.ActualHeight);

                // Past its own size the indicator is pulled back by its width or height so it sits
                // inside the right and bottom edges; near the left and top edges it is not
                // shifted. For example, x 480 with a 40-wide indicator gives 440.
                this.XPosition = newX > this.Indicator.ActualWidth ? (newX - this.Indicator.ActualWidth) : newX;
                this.YPosition = newY > this.Indicator.ActualHeight ? (newY - this.Indicator.ActualHeight) : newY;
            }

            // Before layout the size is zero, every length is 0 and filtered out, so this returns
            // false and the arrow stays hidden.
            return distance < double.MaxValue;
        }
	}
}
