using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace HERE.Analytics.Phone.Controls
{
    /// <summary>
    /// This is a subclass of the standard Silverlight Slider control used to enter a score.
    /// 
    /// It snaps to the nearest integer value once the user has finished sliding, which creates what most people would think is the 
    /// correct behavior when there are only integer values on the slider.
    /// 
    /// A Rectangle in the template that rests above the rest of the slider allows intercepting a single touch.  
    /// It calculates the appropriate value for the touch and updates the slider's value.
    /// 
    /// On size changes it applies the PhoneHorizontalMargin or PhoneVerticalMargin resource, if defined, as its margin and
    /// resets its clipping area.
    /// </summary>
    public class ScoreSlider : Slider
    {
        public static readonly DependencyProperty ScoreVisibleProperty =
            DependencyProperty.Register("ScoreVisible", typeof(bool), typeof(ScoreSlider), null);

        public static readonly DependencyProperty IsSetByUserProperty =
            DependencyProperty.Register("IsSetByUser", typeof(bool), typeof(ScoreSlider), null);

        /// <summary>
        /// Shared by all instances, and null only until the first ScoreSlider is constructed.
        /// </summary>
        public static bool? ScoreIsSet;
        public delegate void FirstSetByUserEventHandler(object sender, EventArgs e);
       
        public bool ScoreVisible
        {
            get
            {
                return (bool)GetValue(ScoreVisibleProperty);
            }
            set
            {
                SetValue(ScoreVisibleProperty, value);
            }
        }

        public bool IsSetByUser
        {
            get
            {
                return (bool)GetValue(IsSetByUserProperty);
            }
            set
            {
                // ScoreIsSet is static, so this write is shared by every ScoreSlider, and the last
                // instance constructed or touched wins.
                ScoreIsSet = value;
                SetValue(IsSetByUserProperty, value);
            }
        }

        private ScoreSlider.FirstSetByUserEventHandler FirstSetByUser;

        public event FirstSetByUserEventHandler OnFirstSetByUser
        {
            add { FirstSetByUser += value; }
            remove { FirstSetByUser -= value; }
        }

        //Grid used in the slider
        private Grid HorizontalGrid;

        //Slider's Thumb control
        private Thumb HorizontalThumb;

        //Slider's Track Overlay used to catch touch interactions
        private Rectangle HorizontalTrackOverlay;

        //Slider's DecreaseRepeatButton used to decrease the slider's Value and set the slider's thumb position.
        private RepeatButton HorizontalLargeDecrease;

        //Slider's IncreaseRepeatButton used to increase the slider's Value and set the slider's thumb position.
        private RepeatButton HorizontalLargeIncrease;

        public ScoreSlider()
        {
            // This goes through the setter, so creating any slider also resets the shared
            // ScoreIsSet to false.
            IsSetByUser = false;

            //Listen to our own SizeChanged event in order to reset our clipping segment and margin.
            this.SizeChanged += new SizeChangedEventHandler(PhoneSlider_SizeChanged);
        }

        /// <summary>
        /// When an orientation changes reset the clipping segment.  We also need to
        /// update the margin, because the offset has changed between the landscape and portrait orientation.
        /// </summary>
        private void PhoneSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Don't adjust anything if a dimension is empty
            if (e.NewSize.Width > 0 && e.NewSize.Height > 0)
            {
                // We start with a clipping rect the same size as the control, then we need to expand it by about a thumb's size in
                // each direction
                Rect clipRect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);

                if (this.Orientation == System.Windows.Controls.Orientation.Horizontal)
                {
                    // The clip is widened by 24 on each side so the thumb stays visible at either
                    // end; a 400-wide slider clips from −24 to 424. The vertical branch does the
                    // same along Y.
                    clipRect.X -= 24;
                    clipRect.Width += 48;

                    // The cast below assumes the resource holds a Thickness.
                    object newMargin = this.Resources["PhoneHorizontalMargin"];

                    if (newMargin != null)
                    {
                        this.Margin = (Thickness)newMargin;
                    }
                }
                else
                {
                    clipRect.Y -= 24;
                    clipRect.Height += 48;

                    object newMargin = this.Resources["PhoneVerticalMargin"];

                    if (newMargin != null)
                    {
                        this.Margin = (Thickness)newMargin;
                    }
                }

                // Apply the Clip.  This is necessary to ensure custom visual states are not visible outside of its clipping logic.
                this.Clip = new RectangleGeometry() { Rect = clipRect };

                // The page may reflow when it loads.  When this happens, the slider needs to be re-anchored.
                SnapToNearestInt(this.Value);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //Get the elements we need
            this.HorizontalThumb = (Thumb)this.GetTemplateChild("HorizontalThumb");
            this.HorizontalLargeDecrease = (RepeatButton)this.GetTemplateChild("HorizontalTrackLargeChangeDecreaseRepeatButton");
            this.HorizontalLargeIncrease = (RepeatButton)this.GetTemplateChild("HorizontalTrackLargeChangeIncreaseRepeatButton");
            this.HorizontalGrid = (Grid)this.GetTemplateChild("HorizontalTemplate");
            // Any of these parts may be absent from the template. MoveSlider and SnapToNearestInt
            // skip their work while the parts they use are null.
            this.HorizontalTrackOverlay = (Rectangle)this.GetTemplateChild("HorizontalTrackOverlay");


            if (this.HorizontalTrackOverlay != null)
            {
                this.HorizontalTrackOverlay.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnSliderThumbDown);
            }
        }

        /// <summary>
        /// We need to set the slider's value to the mouse's location along the slider, so we can use that for the slider's thumb location.
        /// </summary>
        private void OnSliderThumbDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Determine x position. We have to account for the Thumb's Width, because we are setting the position of its center.
            double xPos = e.GetPosition(this).X - PhoneVerticalMargin - (this.HorizontalThumb.ActualWidth / 2);

            // The flag is set before Value is assigned below, so handlers run once per instance
            // and still see the previous Value.
            if (this.IsSetByUser == false)
            {
                this.IsSetByUser = true;
                if (this.FirstSetByUser != null)
                {
                    FirstSetByUser(this, new EventArgs());
                }
            }

            // Calculate the value. Note that we also have to account for the Thumb's Width when calculating the value.
            // Therefore we use ActualWidth instead of this.Maximum to calculate the value.
            this.Value = Math.Round(Minimum + xPos / (this.ActualWidth - this.HorizontalThumb.ActualWidth) * (Maximum - Minimum));
        }

        /// <summary>
        /// This left offset is subtracted from touch positions in both handlers and matches the 24
        /// the clip is widened by.
        /// </summary>
        private const double PhoneVerticalMargin = 24.0d;

        /// <summary>
        /// When mouse up is detected, we know that the slider is no longer being used, so we can snap to the nearest
        /// valid value.  It shouldn't be possible for the value to be out of range if onMouseMove is correct
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            // The base class handles the release first. The assignment below raises
            // OnValueChanged, then SnapToNearestInt repositions using the same whole number.
            // Math.Round also rounds halves to even, so 2.5 becomes 2.
            base.OnMouseLeftButtonUp(e);

            //"round" the value to the nearest integer
            this.Value = Math.Round(this.Value);

            //reposition the slider to show it on the "right" spot
            SnapToNearestInt(this.Value);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point point = e.GetPosition(this.HorizontalTrackOverlay);

            // Maps the touch onto Minimum..Maximum from the overlay's left edge. With ActualWidth
            // 400, a 48-wide thumb, Minimum 0 and Maximum 10, X 224 gives (224 − 24 − 24) / 352 ×
            // 10 = 5. Results outside Minimum..Maximum are dropped, so dragging past
            // an end leaves the last in-range value.
            double value = Minimum + (point.X - PhoneVerticalMargin - this.HorizontalThumb.ActualWidth / 2) / (this.ActualWidth - this.HorizontalThumb.ActualWidth) * (Maximum - Minimum);

            // Stay within our boundaries
            if ((value != this.Value) && (value <= this.Maximum) && (value >= this.Minimum))
            {
                this.Value = value;
            }
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            // Each Value change resizes the decrease button, and that is what moves the thumb.
            MoveSlider(newValue);
        }

        protected void MoveSlider(double newValue)
        {
            // This is the fraction of the range covered. With Minimum 1, Maximum 5 and value 3 it
            // is 1 − 2/4 = 0.5, so the decrease button takes half of the free track and the thumb
            // sits just after it.
            double newValueRatio = 1 - (this.Maximum - newValue) / (this.Maximum - this.Minimum);

            if (this.HorizontalGrid != null && this.HorizontalLargeDecrease != null && this.HorizontalThumb != null)
            {
                // The width is clamped at zero, since a value below Minimum or a control narrower
                // than its thumb would give a negative width.
                this.HorizontalLargeDecrease.Width = Math.Max(0, newValueRatio * (this.ActualWidth - this.HorizontalThumb.ActualWidth));
            }
        }

        //Method used to snap the Slider's thumb to the closest rounded location, this is used to avoid Thumbs showing up between the integer positions.
        protected void SnapToNearestInt(double newValue)
        {
            // Convert.ToInt32 rounds halves to even, and the ratio equals (int − Minimum) /
            // (Maximum − Minimum). With Minimum 0 and Maximum 10, a value of 6.5 becomes 6 and the
            // ratio 0.6. Maximum must differ from Minimum or the ratio is not a finite number.
            double newValueRatio = 1 - (this.Maximum - Convert.ToInt32(newValue)) / (this.Maximum - this.Minimum);

            //Make sure all of the Slider components are accounted for.
            if (this.HorizontalGrid != null)
            {
                //Assert that the Grid Slider uses has exactly 5 Columns.
                if (this.HorizontalGrid.ColumnDefinitions != null &&
                    this.HorizontalGrid.ColumnDefinitions.Count == 5)
                {
                    //The RepeatButtons are placed on the outside edges of the Grid Columns and the Thumb is placed in the center.
                    //When a Slider is positioned between integer values the Thumb is not placed correctly. To help position the Thumbs
                    //resize the Grid Columns to coincide with the thumb's size and position.

                    //The Minutes Slider Thumb size is too small so we need to put the Thumb in a larger column. By setting the Column
                    //Width truncation is avoided and the Thumb can be placed correctly visually (even if a region of the slider can't be touched).
                    this.HorizontalGrid.ColumnDefinitions[1].Width = new GridLength(1.0f, GridUnitType.Auto);

                    //The miles Slider Thumb is too large causing partial region of the thumb to be unin-bounds (too far to the right).
                    //By setting the Column Width left truncation is avoided and the Thumb can be placed correctly visually (even if a
                    //region of the slider can't be touched).
                    this.HorizontalGrid.ColumnDefinitions[3].Width = new GridLength(1.0, GridUnitType.Star);

                    //Set the New Columns to the Slider Buttons.
                    if (this.HorizontalLargeDecrease != null)
                    {
                        this.HorizontalLargeDecrease.SetValue(Grid.ColumnProperty, 1);
                    }

                    if (this.HorizontalLargeIncrease != null)
                    {
                        this.HorizontalLargeIncrease.SetValue(Grid.ColumnProperty, 3);
                    }
                }

                if (this.HorizontalLargeDecrease != null && this.HorizontalThumb != null)
                {
                    this.HorizontalLargeDecrease.Width = Math.Max(0, newValueRatio * (this.ActualWidth - this.HorizontalThumb.ActualWidth));
                }
            }
        }
    }
}
