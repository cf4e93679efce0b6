/*
 * Debug page for the drawer menu animation, covering an easing type, its numeric parameters, an
 * easing mode, and minimum and maximum durations, all kept in DebugConfig. On construction the
 * pickers and text boxes are filled from the current DebugConfig values. Choosing an easing type
 * replaces easingFunction with a fresh instance and rebuilds the parameter text boxes for that
 * type. Nothing is saved while editing; pressing Back reads the text boxes into the function and
 * writes the function and durations to DebugConfig before leaving.
 */
using Drive.Controls.Toolkit;
using Drive.FrameworkExtensions;
using Drive.Utils;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Drive.Pages.Debug
{
    public partial class DrawerMenuAnimationOptionsPage : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        /// <summary>
        /// Working instance built by SetEasingFunction; its parameters are copied from the text
        /// boxes only on Back, so until then it holds the type's default values. Null means no
        /// easing.
        /// </summary>
        private IEasingFunction easingFunction;
        /// <summary>
        /// Mode chosen in the mode picker, applied to easingFunction only when the page is left.
        /// </summary>
        private EasingMode easingMode;

        // Constructor
        public DrawerMenuAnimationOptionsPage()
        {
            InitializeComponent();

            SetupEasingFunctionPicker();
            SetupEasingModePicker();

            // SetTextBoxValue casts the FindName result without a check, so both duration names
            // must resolve to TextBoxes when the page is built.
            SetTextBoxValue("MinDuration", DebugConfig.DrawerMenuMinDuration);
            SetTextBoxValue("MaxDuration", DebugConfig.DrawerMenuMaxDuration);
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // Only the parameters of the currently selected type are read; for example BounceEase
            // with Bounces text "2.7" stores 2, because the cast to int truncates. CircleEase,
            // CubicEase, QuadraticEase, QuarticEase, QuinticEase and SineEase have no boxes here
            // and receive only the mode.
            if (easingFunction != null)
            {
                if (easingFunction is BackEase)
                {
                    (easingFunction as BackEase).Amplitude = GetTextBoxValue("BackEase.Amplitude");
                }
                else if (easingFunction is BounceEase)
                {
                    (easingFunction as BounceEase).Bounces = (int)GetTextBoxValue("BounceEase.Bounces");
                    (easingFunction as BounceEase).Bounciness = GetTextBoxValue("BounceEase.Bounciness");
                }
                else if (easingFunction is ElasticEase)
                {
                    (easingFunction as ElasticEase).Oscillations = (int)GetTextBoxValue("ElasticEase.Oscillations");
                    (easingFunction as ElasticEase).Springiness = GetTextBoxValue("ElasticEase.Springiness");
                }
                else if (easingFunction is ExponentialEase)
                {
                    (easingFunction as ExponentialEase).Exponent = GetTextBoxValue("ExponentialEase.Exponent");
                }
                else if (easingFunction is PowerEase)
                {
                    (easingFunction as PowerEase).Power = GetTextBoxValue("PowerEase.Power");
                }

                (easingFunction as EasingFunctionBase).EasingMode = easingMode;
            }
            // Stored even when easingFunction is null, so choosing "None" clears the configured
            // function; the durations are saved in either case.
            DebugConfig.DrawerMenuEasingFunction = easingFunction;
            DebugConfig.DrawerMenuMinDuration = GetTextBoxValue("MinDuration");
            DebugConfig.DrawerMenuMaxDuration = GetTextBoxValue("MaxDuration");

            // Cancelling suppresses the default back navigation; the page leaves through
            // NavigationHelper.PopToFirstPage instead.
            e.Cancel = true;
            NavigationHelper.PopToFirstPage();
        }

        private void SetupEasingFunctionPicker()
        {
            EasingFunctionPicker.SetValue(ListPicker.ItemCountThresholdProperty, 20);

            var easingFunction = DebugConfig.DrawerMenuEasingFunction;
            string content = null;
            // A null function gives "None"; the chain below begins with a plain if, but null
            // matches none of its type tests, so content stays "None".
            if (easingFunction == null)
            {
                content = "None";
            }
            if (easingFunction is BackEase)
            {
                content = "BackEase";
            }
            else if (easingFunction is BounceEase)
            {
                content = "BounceEase";
            }
            else if (easingFunction is CircleEase)
            {
                content = "CircleEase";
            }
            else if (easingFunction is CubicEase)
            {
                content = "CubicEase";
            }
            else if (easingFunction is ElasticEase)
            {
                content = "ElasticEase";
            }
            else if (easingFunction is ExponentialEase)
            {
                content = "ExponentialEase";
            }
            else if (easingFunction is PowerEase)
            {
                content = "PowerEase";
            }
            else if (easingFunction is QuadraticEase)
            {
                content = "QuadraticEase";
            }
            else if (easingFunction is QuarticEase)
            {
                content = "QuarticEase";
            }
            else if (easingFunction is QuinticEase)
            {
                content = "QuinticEase";
            }
            else if (easingFunction is SineEase)
            {
                content = "SineEase";
            }

            // Creates a default instance and its parameter boxes; the block below then overwrites
            // those boxes with the configured values, so it must come after this call.
            SetEasingFunction(content);

            if (easingFunction != null)
            {
                if (easingFunction is BackEase)
                {
                    SetTextBoxValue("BackEase.Amplitude", (easingFunction as BackEase).Amplitude);
                }
                else if (easingFunction is BounceEase)
                {
                    SetTextBoxValue("BounceEase.Bounces", (easingFunction as BounceEase).Bounces);
                    SetTextBoxValue("BounceEase.Bounciness", (easingFunction as BounceEase).Bounciness);
                }
                else if (easingFunction is ElasticEase)
                {
                    SetTextBoxValue("ElasticEase.Oscillations", (easingFunction as ElasticEase).Oscillations);
                    SetTextBoxValue("ElasticEase.Springiness", (easingFunction as ElasticEase).Springiness);
                }
                else if (easingFunction is ExponentialEase)
                {
                    SetTextBoxValue("ExponentialEase.Exponent", (easingFunction as ExponentialEase).Exponent);
                }
                else if (easingFunction is PowerEase)
                {
                    SetTextBoxValue("PowerEase.Power", (easingFunction as PowerEase).Power);
                }
            }

            // The selection is set before the handler is attached, so this initial selection does
            // not call SetEasingFunction again, which would rebuild the boxes with defaults and
            // drop the loaded values. First throws if no picker item has matching content.
            EasingFunctionPicker.SelectedItem = EasingFunctionPicker.Items.First(x => (x as ListPickerItem).Content as string == content);
            EasingFunctionPicker.SelectionChanged += OnEasingFunctionPickerSelectionChanged;
        }

        private void SetupEasingModePicker()
        {
            var easingFunction = DebugConfig.DrawerMenuEasingFunction;

            // EaseIn is used when no function is configured, the same value SetEasingMode uses for
            // unknown text.
            var content = "EaseIn";
            if (easingFunction != null)
            {
                // The mode is read through EasingFunctionBase, the base class that exposes
                // EasingMode.
                var mode = (easingFunction as EasingFunctionBase).EasingMode;
                if (mode == EasingMode.EaseIn)
                {
                    content = "EaseIn";
                }
                else if (mode == EasingMode.EaseOut)
                {
                    content = "EaseOut";
                }
                else if (mode == EasingMode.EaseInOut)
                {
                    content = "EaseInOut";
                }
            }

            SetEasingMode(content);

            // As with the function picker, the handler is attached only after the initial
            // selection, so loading does not raise it.
            EasingModePicker.SelectedItem = EasingModePicker.Items.First(x => (x as ListPickerItem).Content as string == content);
            EasingModePicker.SelectionChanged += OnEasingModePickerSelectionChanged;
        }

        /// <summary>
        /// Returns 0 when the named box is missing or blank, and also for unparseable text after
        /// showing a message that names the box. For example, "1.5" gives 1.5, while "abc" in
        /// PowerEase.Power shows "parse error: PowerEase.Power" and gives 0.
        /// </summary>
        private double GetTextBoxValue(string name)
        {
            var numberBox = FindName(name) as TextBox;
            if (numberBox != null)
            {
                var text = numberBox.Text;
                double value;
                if (string.IsNullOrWhiteSpace(text))
                {
                    value = 0;
                }
                else if (!double.TryParse(text, out value))
                {
                    MessageBox.Show("parse error: " + name);
                    value = 0;
                }
                return value;
            }
            return 0;
        }

        /// <summary>
        /// Writes the number with default double-to-string formatting; integer properties such as
        /// Bounces arrive widened to double, so 3 is shown as "3".
        /// </summary>
        private void SetTextBoxValue(string p1, double p2)
        {
            (FindName(p1) as TextBox).Text = "" + p2;
        }

        private void OnEasingFunctionPickerSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is used; a change with no added item leaves the current
            // function and boxes unchanged.
            if (e.AddedItems.Count > 0)
            {
                var content = (e.AddedItems[0] as ListPickerItem).Content as string;
                SetEasingFunction(content);
            }
        }

        private void OnEasingModePickerSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var content = (e.AddedItems[0] as ListPickerItem).Content as string;
                SetEasingMode(content);
            }
        }

        private void SetEasingFunction(string content)
        {
            // Each call discards the previous parameter boxes and creates a new instance with
            // default values, so anything typed for the earlier selection is lost.
            EasingFunctionOptions.Children.Clear();

            switch (content)
            {
                case "BackEase":
                    easingFunction = new BackEase();
                    EasingFunctionOptions.Children.Add(new TextBlock { Text = "BackEase.Amplitude(double)" });
                    // Box names are the keys that GetTextBoxValue and SetTextBoxValue look up, for
                    // example "BackEase.Amplitude", and must match them exactly.
                    EasingFunctionOptions.Children.Add(new TextBox { Name = "BackEase.Amplitude", Text = "" + (easingFunction as BackEase).Amplitude });
                    break;
                case "BounceEase":
                    easingFunction = new BounceEase();
                    EasingFunctionOptions.Children.Add(new TextBlock { Text = "BounceEase.Bounces(int)" });
                    EasingFunctionOptions.Children.Add(new TextBox { Name = "BounceEase.Bounces", Text = "" + (easingFunction as BounceEase).Bounces });
                    EasingFunctionOptions.Children.Add(new TextBlock { Text = "BounceEase.Bounciness(double)" });
                    EasingFunctionOptions.Children.Add(new TextBox { Name = "BounceEase.Bounciness", Text = "" + (easingFunction as BounceEase).Bounciness });
                    break;
                case "CircleEase":
                    easingFunction = new CircleEase();
                    break;
                case "CubicEase":
                    easingFunction = new CubicEase();
                    break;
                case "ElasticEase":
                    easingFunction = new ElasticEase();
                    EasingFunctionOptions.Children.Add(new TextBlock { Text = "ElasticEase.Oscillations(int)" });
                    EasingFunctionOptions.Children.Add(new TextBox { Name = "ElasticEase.Oscillations", Text = "" + (easingFunction as ElasticEase).Oscillations });
                    EasingFunctionOptions.Children.Add(new TextBlock { Text = "ElasticEase.Springiness(double)" });
                    EasingFunctionOptions.Children.Add(new TextBox { Name = "ElasticEase.Springiness", Text = "" + (easingFunction as ElasticEase).Springiness });
                    break;
                case "ExponentialEase":
                    easingFunction = new ExponentialEase();
                    EasingFunctionOptions.Children.Add(new TextBlock { Text = "ExponentialEase.Exponent(double)" });
                    EasingFunctionOptions.Children.Add(new TextBox { Name = "ExponentialEase.Exponent", Text = "" + (easingFunction as ExponentialEase).Exponent });
                    break;
                case "PowerEase":
                    easingFunction = new PowerEase();
                    EasingFunctionOptions.Children.Add(new TextBlock { Text = "PowerEase.Power(double)" });
                    EasingFunctionOptions.Children.Add(new TextBox { Name = "PowerEase.Power", Text = "" + (easingFunction as PowerEase).Power });
                    break;
                case "QuadraticEase":
                    easingFunction = new QuadraticEase();
                    break;
                case "QuarticEase":
                    easingFunction = new QuarticEase();
                    break;
                case "QuinticEase":
                    easingFunction = new QuinticEase();
                    break;
                case "SineEase":
                    easingFunction = new SineEase();
                    break;
                // "None" and any unrecognised text leave the page with no easing function.
                default:
                    easingFunction = null;
                    break;
            }

            // The options panel is collapsed for types that add no boxes; for example CubicEase
            // leaves it empty.
            EasingFunctionOptions.Visibility = (EasingFunctionOptions.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Unrecognised text falls back to EaseIn.
        /// </summary>
        private void SetEasingMode(string content)
        {
            switch (content)
            {
                case "EaseIn":
                    easingMode = EasingMode.EaseIn;
                    break;
                case "EaseOut":
                    easingMode = EasingMode.EaseOut;
                    break;
                case "EaseInOut":
                    easingMode = EasingMode.EaseInOut;
                    break;
                default:
                    easingMode = EasingMode.EaseIn;
                    break;
            }
        }

        /// <summary>
        /// Resets only the controls; DebugConfig changes when Back is pressed. If a picker's
        /// selection actually changes here, its attached handler also runs and applies the same
        /// value.
        /// </summary>
        private void OnRestoreDefaultsClicked(object sender, RoutedEventArgs e)
        {
            SetEasingFunction("None");
            EasingFunctionPicker.SelectedItem = EasingFunctionPicker.Items.First(x => (x as ListPickerItem).Content as string == "None");
            SetEasingMode("EaseIn");
            EasingModePicker.SelectedItem = EasingModePicker.Items.First(x => (x as ListPickerItem).Content as string == "EaseIn");

            // Default minimum and maximum durations; like the other values, they reach DebugConfig
            // only on Back.
            SetTextBoxValue("MinDuration", 200);
            SetTextBoxValue("MaxDuration", 600);
        }
    }
}
