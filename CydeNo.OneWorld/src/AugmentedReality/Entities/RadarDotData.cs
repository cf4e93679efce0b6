/*
 * Holds the bindable state of one dot on the AR radar: size, opacity, fill brush, screen offset
 * and the marker it stands for. Each setter stores a new value and raises PropertyChanged only
 * when the value actually differs, so bound views refresh just on real changes. A new instance
 * starts at diameter 3.5, opacity 1.0 and the white brush. Dimming only swaps Fill between two
 * static brushes that every instance shares.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace CydeNo.OneWorld.AugmentedReality.Entities
{
    internal class RadarDotData : INotifyPropertyChanged
    {
        /// <summary>
        /// Normal size of the radar dot.
        /// </summary>
        private const double NormalSize = 3.5;

        /// <summary>
        /// Normal fill color of the radar dot.
        /// </summary>
        private static readonly SolidColorBrush NormalFillColor = new SolidColorBrush(Colors.White);

        /// <summary>
        /// Dimmed fill color of the radar dot.
        /// </summary>
        private static readonly SolidColorBrush DimmedFillColor = new SolidColorBrush(Color.FromArgb(255, 119, 119, 119));

        /// <summary>
        /// Backing fields start at 0 or null, so the constructor's first assignments count as
        /// changes.
        /// </summary>
        private double diameter;
        private double opacity;
        private SolidColorBrush fill;
        private double translateX;
        private double translateY;

        public RadarDotData()
        {
            this.Diameter = RadarDotData.NormalSize;
            this.Opacity = 1.0;
            this.Fill = RadarDotData.NormalFillColor;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// double.Equals treats NaN as equal to NaN, so assigning NaN twice in a row raises only
        /// once.
        /// </summary>
        public double Diameter
        {
            get
            {
                return this.diameter;
            }
            set
            {
                if (!diameter.Equals(value))
                {
                    this.diameter = value;
                    this.OnPropertyChanged("Diameter");
                }
            }
        }

        public double Opacity
        {
            get
            {
                return this.opacity;
            }
            set
            {
                if (!this.opacity.Equals(value))
                {
                    this.opacity = value;
                    this.OnPropertyChanged("Opacity");
                }
            }
        }

        public double TranslateX
        {
            get
            {
                return translateX;
            }
            set
            {
                if (!this.translateX.Equals(value))
                {
                    this.translateX = value;
                    this.OnPropertyChanged("TranslateX");
                }
            }
        }

        public double TranslateY
        {
            get
            {
                return translateY;
            }
            set
            {
                if (!this.translateY.Equals(value))
                {
                    this.translateY = value;
                    this.OnPropertyChanged("TranslateY");
                }
            }
        }

        /// <summary>
        /// Write-only. true selects the shared grey brush and false the shared white one. Because
        /// Fill compares references, setting the same state again raises nothing.
        /// </summary>
        public bool Dimmed
        {
            set
            {
                this.Fill = value ? RadarDotData.DimmedFillColor : RadarDotData.NormalFillColor;
            }
        }

        /// <summary>
        /// The marker this dot represents. It has no change notification, unlike the other
        /// properties.
        /// </summary>
        public IMarker Item
        {
            get; set;
        }

        /// <summary>
        /// Compares brush references, not colours. While the field is null, any assignment raises
        /// Fill, even assigning null again.
        /// </summary>
        public SolidColorBrush Fill
        {
            get
            {
                return this.fill;
            }
            set
            {
                if (this.fill == null || this.fill != value)
                {
                    this.fill = value;
                    this.OnPropertyChanged("Fill");
                }
            }
        }

        /// <summary>
        /// Does nothing when there are no subscribers or the name is null or empty.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
