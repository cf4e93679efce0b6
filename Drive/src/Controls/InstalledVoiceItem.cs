/*
 * A radio button that carries title, subtitle and gender text as bindable dependency properties.
 * It also carries plain id, TTS and update flags. When its template is applied, it enters the
 * "HasUpdate" visual state if the update flag is set.
 */
using System.Windows;
using System.Windows.Controls;

namespace Drive.Controls
{
    public class InstalledVoiceItem : RadioButton
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(InstalledVoiceItem), null);

        public static readonly DependencyProperty SubTitleProperty = DependencyProperty.Register(
            "SubTitle", typeof(string), typeof(InstalledVoiceItem), null);

        public static readonly DependencyProperty GenderStringProperty = DependencyProperty.Register(
            "GenderString", typeof (string), typeof (InstalledVoiceItem), null);

        private static readonly DependencyProperty ShowUpdateProperty = DependencyProperty.Register(
            "ShowUpdate", typeof(Visibility), typeof(InstalledVoiceItem), null);

        public InstalledVoiceItem()
        {
            // Makes the control look up its own default style instead of the inherited RadioButton
            // style.
            DefaultStyleKey = typeof(InstalledVoiceItem);
            // All instances share this group name, so checking one item unchecks any other checked
            // item in the group.
            GroupName = "NotInstalledVoiceItems";
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // HasUpdate is read only here, so it must be set before the template is applied; later
            // changes do not switch the visual state.
            if (HasUpdate)
                VisualStateManager.GoToState(this, "HasUpdate", false);
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string SubTitle
        {
            get { return (string)GetValue(SubTitleProperty); }
            set { SetValue(SubTitleProperty, value); }
        }

        public string GenderString
        {
            get { return (string)GetValue(GenderStringProperty); }
            set { SetValue(GenderStringProperty, value); }
        }

        public bool IsTTS { get; set; }

        public int Id { get; set; }

        public bool HasUpdate { get; set; }
    }
}
