// Stand-in for the phone platform: System.Windows.Controls (controls, panels, items, text input).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }
    public enum SelectionMode { Single, Multiple, Extended }
    public enum ClickMode { Release, Press, Hover }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
    public class TextChangedEventArgs : RoutedEventArgs { }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }

    /// <summary>Children of a panel: adding one makes this panel its parent.</summary>
    public sealed class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement owner;
        internal UIElementCollection(UIElement owner) { this.owner = owner; }
        protected override void InsertItem(int index, UIElement item) { base.InsertItem(index, item); owner.AddChild(item); }
        protected override void SetItem(int index, UIElement item) { owner.RemoveChild(this[index]); base.SetItem(index, item); owner.AddChild(item); }
        protected override void RemoveItem(int index) { var old = this[index]; base.RemoveItem(index); owner.RemoveChild(old); }
        protected override void ClearItems() { var old = this.ToList(); base.ClearItems(); old.ForEach(owner.RemoveChild); }
        public void Move(int oldIndex, int newIndex) { var item = this[oldIndex]; base.RemoveItem(oldIndex); base.InsertItem(newIndex, item); }
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);
        protected Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        internal override IEnumerable<UIElement> VisualChildren => Children;
    }

    public sealed class RowDefinition : DependencyObject
    {
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(GridLength), typeof(RowDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
        public double MinHeight { get; set; }
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        public double ActualHeight => Height.IsAbsolute ? Height.Value : 0;
    }

    public sealed class ColumnDefinition : DependencyObject
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridLength), typeof(ColumnDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public double MinWidth { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public double ActualWidth => Width.IsAbsolute ? Width.Value : 0;
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public Collection<RowDefinition> RowDefinitions { get; } = new Collection<RowDefinition>();
        public Collection<ColumnDefinition> ColumnDefinitions { get; } = new Collection<ColumnDefinition>();
        public static int GetRow(FrameworkElement element) => (int)element.GetValue(RowProperty);
        public static void SetRow(FrameworkElement element, int value) => element.SetValue(RowProperty, value);
        public static int GetColumn(FrameworkElement element) => (int)element.GetValue(ColumnProperty);
        public static void SetColumn(FrameworkElement element, int value) => element.SetValue(ColumnProperty, value);
        public static void SetRowSpan(FrameworkElement element, int value) => element.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(FrameworkElement element, int value) => element.SetValue(ColumnSpanProperty, value);
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);
        public static double GetLeft(UIElement element) => (double)element.GetValue(LeftProperty);
        public static void SetLeft(UIElement element, double length) => element.SetValue(LeftProperty, length);
        public static double GetTop(UIElement element) => (double)element.GetValue(TopProperty);
        public static void SetTop(UIElement element, double length) => element.SetValue(TopProperty, length);
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), null);
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    }

    public class VirtualizingStackPanel : StackPanel { }

    [ContentProperty("Child")]
    public sealed class Border : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), null);
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Border), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), null);
        UIElement child;
        public UIElement Child { get => child; set { RemoveChild(child); child = value; AddChild(value); } }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        internal override IEnumerable<UIElement> VisualChildren => child == null ? Enumerable.Empty<UIElement>() : new[] { child };
    }

    [ContentProperty("Child")]
    public sealed class Viewbox : FrameworkElement
    {
        UIElement child;
        public UIElement Child { get => child; set { RemoveChild(child); child = value; AddChild(value); } }
        public Stretch Stretch { get; set; } = Stretch.Uniform;
        internal override IEnumerable<UIElement> VisualChildren => child == null ? Enumerable.Empty<UIElement>() : new[] { child };
    }

    [ContentProperty("Inlines")]
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(""));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(20.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextBlock), null);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(TextBlock), null);
        public static readonly DependencyProperty FontStretchProperty = DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(TextBlock), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlock), new PropertyMetadata(TextAlignment.Left));
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(TextBlock), null);
        public static readonly DependencyProperty LineHeightProperty = DependencyProperty.Register("LineHeight", typeof(double), typeof(TextBlock), null);
        public static readonly DependencyProperty LineStackingStrategyProperty = DependencyProperty.Register("LineStackingStrategy", typeof(LineStackingStrategy), typeof(TextBlock), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(TextBlock), null);

        public TextBlock() { Inlines = new InlineCollection(this); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public InlineCollection Inlines { get; }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontFamily FontFamily { get => (FontFamily)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }
        public FontStyle FontStyle { get => (FontStyle)GetValue(FontStyleProperty); set => SetValue(FontStyleProperty, value); }
        public FontStretch FontStretch { get => (FontStretch)GetValue(FontStretchProperty); set => SetValue(FontStretchProperty, value); }
        public TextWrapping TextWrapping { get => (TextWrapping)GetValue(TextWrappingProperty); set => SetValue(TextWrappingProperty, value); }
        public TextAlignment TextAlignment { get => (TextAlignment)GetValue(TextAlignmentProperty); set => SetValue(TextAlignmentProperty, value); }
        public TextTrimming TextTrimming { get => (TextTrimming)GetValue(TextTrimmingProperty); set => SetValue(TextTrimmingProperty, value); }
        public double LineHeight { get => (double)GetValue(LineHeightProperty); set => SetValue(LineHeightProperty, value); }
        public LineStackingStrategy LineStackingStrategy { get => (LineStackingStrategy)GetValue(LineStackingStrategyProperty); set => SetValue(LineStackingStrategyProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), null);
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(20.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Control), null);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Control), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(Control), null);
        public static readonly DependencyProperty FontStretchProperty = DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(Control), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(Control), null);
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(Control), null);
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true, (d, e) => ((Control)d).IsEnabledChanged?.Invoke(d, e)));
        public static readonly DependencyProperty IsTabStopProperty = DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty TabIndexProperty = DependencyProperty.Register("TabIndex", typeof(int), typeof(Control), new PropertyMetadata(int.MaxValue));

        public ControlTemplate Template { get => (ControlTemplate)GetValue(TemplateProperty); set => SetValue(TemplateProperty, value); }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontFamily FontFamily { get => (FontFamily)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }
        public FontStyle FontStyle { get => (FontStyle)GetValue(FontStyleProperty); set => SetValue(FontStyleProperty, value); }
        public FontStretch FontStretch { get => (FontStretch)GetValue(FontStretchProperty); set => SetValue(FontStretchProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public HorizontalAlignment HorizontalContentAlignment { get => (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); set => SetValue(HorizontalContentAlignmentProperty, value); }
        public VerticalAlignment VerticalContentAlignment { get => (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); set => SetValue(VerticalContentAlignmentProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public bool IsTabStop { get => (bool)GetValue(IsTabStopProperty); set => SetValue(IsTabStopProperty, value); }
        public int TabIndex { get => (int)GetValue(TabIndexProperty); set => SetValue(TabIndexProperty, value); }
        protected object DefaultStyleKey { get; set; }
        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        /// <summary>Root of the applied template (a visual child of this control).</summary>
        internal FrameworkElement TemplateRoot;

        public bool ApplyTemplate()
        {
            if (TemplateRoot == null && Template == null && DefaultStyleKey is Type key && Xaml.XamlLoader.ThemeStyle(key) is Style themeStyle)
                themeStyle.ApplyTo(this);
            if (TemplateRoot != null || Template == null) return false;
            TemplateRoot = Template.LoadContent(this) as FrameworkElement;
            if (TemplateRoot == null) return false;
            AddChild(TemplateRoot);
            OnApplyTemplate();
            return true;
        }

        protected DependencyObject GetTemplateChild(string childName) => TemplateRoot?.FindName(childName) as DependencyObject;

        public bool Focus()
        {
            if (!IsEnabled) return false;
            var old = FocusManager.Focused as UIElement;
            if (old == this) return true;
            FocusManager.Focused = this;
            old?.RaiseLostFocus(new RoutedEventArgs { OriginalSource = old });
            RaiseGotFocus(new RoutedEventArgs { OriginalSource = this });
            return true;
        }

        protected internal virtual void OnTap(GestureEventArgs e) { }
        protected internal virtual void OnDoubleTap(GestureEventArgs e) { }
        protected internal virtual void OnHold(GestureEventArgs e) { }
        protected internal virtual void OnManipulationStarted(ManipulationStartedEventArgs e) { }
        protected internal virtual void OnManipulationDelta(ManipulationDeltaEventArgs e) { }
        protected internal virtual void OnManipulationCompleted(ManipulationCompletedEventArgs e) { }
        protected internal virtual void OnKeyDown(KeyEventArgs e) { }
        protected internal virtual void OnKeyUp(KeyEventArgs e) { }
        protected internal virtual void OnGotFocus(RoutedEventArgs e) { }
        protected internal virtual void OnLostFocus(RoutedEventArgs e) { }
        protected internal virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected internal virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        protected internal virtual void OnMouseMove(MouseEventArgs e) { }
        protected internal virtual void OnMouseEnter(MouseEventArgs e) { }
        protected internal virtual void OnMouseLeave(MouseEventArgs e) { }

        internal override IEnumerable<UIElement> VisualChildren => TemplateRoot == null ? Enumerable.Empty<UIElement>() : new UIElement[] { TemplateRoot };
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata((d, e) => ((ContentControl)d).ContentChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), new PropertyMetadata((d, e) => ((ContentControl)d).ContentChanged(null, ((ContentControl)d).Content)));
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

        /// <summary>The element shown for the content: the content itself, or its template filled with it.</summary>
        internal UIElement ContentElement;

        void ContentChanged(object oldContent, object newContent)
        {
            RemoveChild(ContentElement);
            ContentElement = newContent as UIElement;
            if (ContentElement == null && newContent != null && ContentTemplate != null && ContentTemplate.LoadContent() is FrameworkElement fe)
            {
                fe.DataContext = newContent;
                ContentElement = fe;
            }
            AddChild(ContentElement);
            OnContentChanged(oldContent, newContent);
        }

        protected virtual void OnContentChanged(object oldContent, object newContent) { }
        /// <summary>The template (when applied) and the content, unless a presenter of the template holds it.</summary>
        internal override IEnumerable<UIElement> VisualChildren => base.VisualChildren.Concat(ContentElement == null || ContentElement.ParentObject != this ? Enumerable.Empty<UIElement>() : new[] { ContentElement });
    }

    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata((d, e) => { var u = (UserControl)d; u.RemoveChild((UIElement)e.OldValue); u.AddChild((UIElement)e.NewValue); }));
        public UIElement Content { get => (UIElement)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        internal override IEnumerable<UIElement> VisualChildren => Content == null ? base.VisualChildren : base.VisualChildren.Append(Content);
    }

    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata((d, e) => ((ContentPresenter)d).Update()));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata((d, e) => ((ContentPresenter)d).Update()));
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
        UIElement shown;
        void Update()
        {
            RemoveChild(shown);
            shown = Content as UIElement;
            if (shown == null && Content != null && ContentTemplate?.LoadContent() is FrameworkElement fe) { fe.DataContext = Content; shown = fe; }
            if (shown == null && Content != null) shown = new TextBlock { Text = Content.ToString() };
            AddChild(shown);
        }
        internal override IEnumerable<UIElement> VisualChildren => shown == null ? Enumerable.Empty<UIElement>() : new[] { shown };
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        public static readonly DependencyProperty NavigateUriProperty = DependencyProperty.Register("NavigateUri", typeof(Uri), typeof(HyperlinkButton), null);
        public Uri NavigateUri { get => (Uri)GetValue(NavigateUriProperty); set => SetValue(NavigateUriProperty, value); }
        public string TargetName { get; set; }
        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null) (Application.Current?.RootVisual as Frame)?.Navigate(NavigateUri);
        }
    }

    public class CheckBox : ToggleButton { }

    public class RadioButton : ToggleButton
    {
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName", typeof(string), typeof(RadioButton), null);
        public string GroupName { get => (string)GetValue(GroupNameProperty); set => SetValue(GroupNameProperty, value); }

        protected override void OnToggle() { if (IsChecked != true) IsChecked = true; }

        internal override void OnCheckedChanged()
        {
            if (IsChecked != true) return;
            // Uncheck the others of the group: same GroupName in the tree, or the same parent when no name.
            var root = AncestorsAndSelf().Last();
            var others = GroupName != null ? root.Descendants().OfType<RadioButton>().Where(r => r.GroupName == GroupName)
                : (ParentObject as UIElement)?.VisualChildren.OfType<RadioButton>().Where(r => r.GroupName == null) ?? Enumerable.Empty<RadioButton>();
            foreach (var r in others.ToList()) if (r != this) r.IsChecked = false;
        }
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata("", (d, e) => ((TextBox)d).TextChanged?.Invoke(d, new TextChangedEventArgs { OriginalSource = d })));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(TextBox), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBox), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBox), new PropertyMetadata(TextAlignment.Left));
        public static readonly DependencyProperty AcceptsReturnProperty = DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty InputScopeProperty = DependencyProperty.Register("InputScope", typeof(InputScope), typeof(TextBox), null);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public TextWrapping TextWrapping { get => (TextWrapping)GetValue(TextWrappingProperty); set => SetValue(TextWrappingProperty, value); }
        public TextAlignment TextAlignment { get => (TextAlignment)GetValue(TextAlignmentProperty); set => SetValue(TextAlignmentProperty, value); }
        public bool AcceptsReturn { get => (bool)GetValue(AcceptsReturnProperty); set => SetValue(AcceptsReturnProperty, value); }
        public InputScope InputScope { get => (InputScope)GetValue(InputScopeProperty); set => SetValue(InputScopeProperty, value); }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        public event TextChangedEventHandler TextChanged;
        public event RoutedEventHandler SelectionChanged;
        public void Select(int start, int length) { SelectionStart = start; SelectionLength = length; SelectionChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }
        public void SelectAll() => Select(0, (Text ?? "").Length);
    }

    public sealed class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata("", (d, e) => ((PasswordBox)d).PasswordChanged?.Invoke(d, new RoutedEventArgs { OriginalSource = d })));
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(PasswordBox), null);
        public string Password { get => (string)GetValue(PasswordProperty); set => SetValue(PasswordProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public event RoutedEventHandler PasswordChanged;
        public void SelectAll() { }
    }

    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Media.Stretch), typeof(Image), new PropertyMetadata(Media.Stretch.Uniform));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Media.Stretch Stretch { get => (Media.Stretch)GetValue(StretchProperty); set => SetValue(StretchProperty, value); }
        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
    }

    /// <summary>Items of an items control: its own list, or the ItemsSource it shows.</summary>
    public sealed class ItemCollection : ObservableCollection<object> { }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata((d, e) => ((ItemsControl)d).SourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata((d, e) => ((ItemsControl)d).Regenerate()));
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), null);
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), null);
        public static readonly DependencyProperty ItemContainerStyleProperty = DependencyProperty.Register("ItemContainerStyle", typeof(Style), typeof(ItemsControl), null);

        public ItemsControl()
        {
            Items = new ItemCollection();
            Items.CollectionChanged += (s, e) => { if (!fromSource) { Regenerate(); OnItemsChanged(e); } };
        }

        public ItemCollection Items { get; }
        /// <summary>Finds the containers made for the items.</summary>
        public ItemContainerGenerator ItemContainerGenerator => new ItemContainerGenerator(this);
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public ItemsPanelTemplate ItemsPanel { get => (ItemsPanelTemplate)GetValue(ItemsPanelProperty); set => SetValue(ItemsPanelProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        public Style ItemContainerStyle { get => (Style)GetValue(ItemContainerStyleProperty); set => SetValue(ItemContainerStyleProperty, value); }

        /// <summary>One container per item, in item order.</summary>
        internal readonly List<FrameworkElement> Containers = new List<FrameworkElement>();
        bool fromSource;

        /// <summary>The items are read from the source at once; a plain list (no change events) is read again once the UI
        /// thread is free, as the phone makes the items at layout, so items added to it meanwhile show.</summary>
        void SourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged o) o.CollectionChanged -= OnSourceCollectionChanged;
            if (newSource is INotifyCollectionChanged n) n.CollectionChanged += OnSourceCollectionChanged;
            OnItemsSourceChanged(oldSource, newSource);
            OnSourceCollectionChanged(null, null);
            if (newSource != null && !(newSource is INotifyCollectionChanged))
                Dispatcher.BeginInvoke(() => { if (ItemsSource == newSource && !Items.SequenceEqual(newSource.Cast<object>())) OnSourceCollectionChanged(null, null); });
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            fromSource = true;
            Items.Clear();
            if (ItemsSource != null) foreach (var i in ItemsSource) Items.Add(i);
            fromSource = false;
            Regenerate();
            OnItemsChanged(e ?? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void Regenerate()
        {
            foreach (var c in Containers) RemoveChild(c);
            Containers.Clear();
            foreach (var item in Items)
            {
                var container = IsItemItsOwnContainerOverride(item) ? (FrameworkElement)item : (FrameworkElement)GetContainerForItemOverride();
                if (container != item)
                {
                    container.DataContext = item;
                    PrepareContainerForItemOverride(container, item);
                }
                if (ItemContainerStyle != null && container.Style == null) container.Style = ItemContainerStyle;
                Containers.Add(container);
                AddChild(container);
            }
        }

        public DependencyObject ContainerFromItem(object item) { int i = Items.IndexOf(item); return i < 0 ? null : Containers[i]; }
        public DependencyObject ContainerFromIndex(int index) => index >= 0 && index < Containers.Count ? Containers[index] : null;
        public object ItemFromContainer(DependencyObject container) { int i = Containers.IndexOf(container as FrameworkElement); return i < 0 ? null : Items[i]; }

        protected virtual bool IsItemItsOwnContainerOverride(object item) => item is UIElement;
        protected virtual DependencyObject GetContainerForItemOverride() => new ContentPresenter();
        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element is ContentPresenter cp) { cp.ContentTemplate = ItemTemplate; cp.Content = DisplayValue(item); }
            else if (element is ContentControl cc) { if (cc.ContentTemplate == null) cc.ContentTemplate = ItemTemplate; cc.Content = DisplayValue(item); }
        }
        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item) { }
        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }
        protected virtual void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue) { }

        object DisplayValue(object item) => string.IsNullOrEmpty(DisplayMemberPath) || item == null ? item : item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item);

        internal override IEnumerable<UIElement> VisualChildren => base.VisualChildren.Concat(Containers);
    }

    /// <summary>The containers of an items control's items.</summary>
    public sealed class ItemContainerGenerator
    {
        readonly ItemsControl owner;
        internal ItemContainerGenerator(ItemsControl owner) { this.owner = owner; }
        public DependencyObject ContainerFromItem(object item) => owner.ContainerFromItem(item);
        public DependencyObject ContainerFromIndex(int index) => owner.ContainerFromIndex(index);
    }

    public class ListBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ListBoxItem), null);
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

        /// <summary>Tapping an item selects it in its list.</summary>
        protected internal override void OnTap(GestureEventArgs e) { if (ParentObject is ListBox lb) lb.SelectedItem = lb.ItemFromContainer(this); }
    }

    public class ListBox : Selector
    {
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(ListBox), null);
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public IList SelectedItems => SelectedItem == null ? new List<object>() : new List<object> { SelectedItem };
        protected override bool IsItemItsOwnContainerOverride(object item) => item is ListBoxItem;
        protected override DependencyObject GetContainerForItemOverride() => new ListBoxItem();
        internal override void SelectionApplied()
        {
            for (int i = 0; i < Containers.Count; i++) if (Containers[i] is ListBoxItem li) li.IsSelected = i == SelectedIndex;
        }
    }

    public class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled));
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(ScrollViewer), null);
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public double VerticalOffset => (double)GetValue(VerticalOffsetProperty);
        public double ViewportHeight => ActualHeight;
        public double ExtentHeight => (Content as FrameworkElement)?.ActualHeight ?? 0;
        public double ScrollableHeight => Math.Max(0, ExtentHeight - ViewportHeight);
        public void ScrollToVerticalOffset(double offset) => SetValue(VerticalOffsetProperty, Math.Max(0, offset));
    }

    public class ProgressBar : RangeBase
    {
        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBar), null);
        public bool IsIndeterminate { get => (bool)GetValue(IsIndeterminateProperty); set => SetValue(IsIndeterminateProperty, value); }
    }

    public class Slider : RangeBase
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(Slider), new PropertyMetadata(Orientation.Horizontal));
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonBase), null);
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonBase), null);
        public static readonly DependencyProperty ClickModeProperty = DependencyProperty.Register("ClickMode", typeof(ClickMode), typeof(ButtonBase), null);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ClickMode ClickMode { get => (ClickMode)GetValue(ClickModeProperty); set => SetValue(ClickModeProperty, value); }
        public event RoutedEventHandler Click;

        /// <summary>Raises Click and runs the command (when it can execute).</summary>
        protected virtual void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
        }

        internal void PerformClick() { if (IsEnabled) OnClick(); }
    }

    public class RepeatButton : ButtonBase
    {
        public int Delay { get; set; } = 500;
        public int Interval { get; set; } = 33;
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, (d, e) => ((ToggleButton)d).RaiseChecked((bool?)e.NewValue)));
        public static readonly DependencyProperty IsThreeStateProperty = DependencyProperty.Register("IsThreeState", typeof(bool), typeof(ToggleButton), null);
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public bool IsThreeState { get => (bool)GetValue(IsThreeStateProperty); set => SetValue(IsThreeStateProperty, value); }
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public event RoutedEventHandler Indeterminate;

        protected override void OnClick() { OnToggle(); base.OnClick(); }
        protected virtual void OnToggle() => IsChecked = IsChecked == true ? (IsThreeState ? null : (bool?)false) : IsChecked == null ? false : true;

        void RaiseChecked(bool? value)
        {
            OnCheckedChanged();
            var e = new RoutedEventArgs { OriginalSource = this };
            if (value == true) { OnChecked(e); Checked?.Invoke(this, e); }
            else if (value == false) { OnUnchecked(e); Unchecked?.Invoke(this, e); }
            else Indeterminate?.Invoke(this, e);
        }
        internal virtual void OnCheckedChanged() { }
        protected virtual void OnChecked(RoutedEventArgs e) { }
        protected virtual void OnUnchecked(RoutedEventArgs e) { }
    }

    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), null);
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, (d, e) => ((RangeBase)d).RaiseValueChanged((double)e.OldValue, (double)e.NewValue)));
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register("SmallChange", typeof(double), typeof(RangeBase), new PropertyMetadata(0.1));
        public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register("LargeChange", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, Math.Max(Minimum, Math.Min(Maximum, value))); }
        public double SmallChange { get => (double)GetValue(SmallChangeProperty); set => SetValue(SmallChangeProperty, value); }
        public double LargeChange { get => (double)GetValue(LargeChangeProperty); set => SetValue(LargeChangeProperty, value); }
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
        void RaiseValueChanged(double oldValue, double newValue)
        {
            var e = new RoutedPropertyChangedEventArgs<double>(oldValue, newValue) { OriginalSource = this };
            OnValueChanged(oldValue, newValue);
            ValueChanged?.Invoke(this, e);
        }
        protected virtual void OnValueChanged(double oldValue, double newValue) { }
    }

    public class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata((d, e) => ((Selector)d).SelectedItemChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, (d, e) => { var s = (Selector)d; int i = (int)e.NewValue; s.SelectedItem = i >= 0 && i < s.Items.Count ? s.Items[i] : null; }));
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public event SelectionChangedEventHandler SelectionChanged;

        void SelectedItemChanged(object oldItem, object newItem)
        {
            SelectedIndex = newItem == null ? -1 : Items.IndexOf(newItem);
            SelectionApplied();
            var e = new SelectionChangedEventArgs(oldItem == null ? new List<object>() : new List<object> { oldItem }, newItem == null ? new List<object>() : new List<object> { newItem }) { OriginalSource = this };
            OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, e);
        }
        internal virtual void SelectionApplied() { }
        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e) { }
    }

    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(false, (d, e) => ((Popup)d).OpenChanged((bool)e.NewValue)));
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), new PropertyMetadata((d, e) => { var p = (Popup)d; p.RemoveChild((UIElement)e.OldValue); p.AddChild((UIElement)e.NewValue); if (p.IsOpen) ((UIElement)e.NewValue)?.SetLive(true); }));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(Popup), null);
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(Popup), null);
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public UIElement Child { get => (UIElement)GetValue(ChildProperty); set => SetValue(ChildProperty, value); }
        public double HorizontalOffset { get => (double)GetValue(HorizontalOffsetProperty); set => SetValue(HorizontalOffsetProperty, value); }
        public double VerticalOffset { get => (double)GetValue(VerticalOffsetProperty); set => SetValue(VerticalOffsetProperty, value); }
        public event EventHandler Opened;
        public event EventHandler Closed;

        /// <summary>Popups that are open (the host shows them above the page).</summary>
        internal static readonly List<Popup> OpenPopups = new List<Popup>();

        void OpenChanged(bool open)
        {
            if (open) { OpenPopups.Add(this); if (!IsLive) Child?.SetLive(true); Opened?.Invoke(this, EventArgs.Empty); }
            else { OpenPopups.Remove(this); if (!IsLive) Child?.SetLive(false); Closed?.Invoke(this, EventArgs.Empty); }
        }
        internal override IEnumerable<UIElement> VisualChildren => Child == null ? Enumerable.Empty<UIElement>() : new[] { Child };
    }

    public sealed class ScrollBar : RangeBase
    {
        public Orientation Orientation { get; set; }
        public double ViewportSize { get; set; }
    }

    public sealed class Thumb : Control
    {
    }
}

namespace System.Windows.Documents
{
    public abstract class TextElement : DependencyObject
    {
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
    }

    public abstract class Inline : TextElement
    {
        internal abstract string PlainText { get; }
        internal InlineCollection Collection;
    }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(Run), new PropertyMetadata("", (d, e) => ((Run)d).Collection?.Sync()));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FlowDirection FlowDirection { get; set; }
        internal override string PlainText => Text;
    }

    public sealed class LineBreak : Inline
    {
        internal override string PlainText => "\n";
    }

    [ContentProperty("Inlines")]
    public class Span : Inline
    {
        public Span() { Inlines = new InlineCollection(null); }
        public InlineCollection Inlines { get; }
        internal override string PlainText => string.Concat(Inlines.Select(i => i.PlainText));
    }

    public sealed class Hyperlink : Span
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public event RoutedEventHandler Click;
    }

    [ContentProperty("Inlines")]
    public sealed class Paragraph : Block
    {
        public Paragraph() { Inlines = new InlineCollection(null); }
        public InlineCollection Inlines { get; }
    }

    /// <summary>Inlines of a text block: the block's Text follows them and their runs' texts.</summary>
    public sealed class InlineCollection : Collection<Inline>
    {
        readonly Controls.TextBlock owner;
        internal InlineCollection(Controls.TextBlock owner) { this.owner = owner; }
        /// <summary>Adds the text as a run.</summary>
        public void Add(string text) => Add(new Run { Text = text });
        internal void Sync() { if (owner != null) owner.Text = string.Concat(this.Select(i => i.PlainText)); }
        protected override void InsertItem(int index, Inline item) { item.Collection = this; base.InsertItem(index, item); Sync(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Sync(); }
        protected override void ClearItems() { base.ClearItems(); Sync(); }
        protected override void SetItem(int index, Inline item) { base.SetItem(index, item); Sync(); }
    }
}

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(Shape), null);
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(Shape), null);
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(Shape), new PropertyMetadata(1.0));
        public Brush Fill { get => (Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
        public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
        public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
        public Stretch Stretch { get; set; }
    }

    public sealed class Rectangle : Shape
    {
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }

    public sealed class Ellipse : Shape { }

    public sealed class Polygon : Shape
    {
        public PointCollection Points { get; set; } = new PointCollection();
    }

    public sealed class Polyline : Shape
    {
        public PointCollection Points { get; set; } = new PointCollection();
    }

    public sealed class Path : Shape
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(Geometry), typeof(Path), null);
        public Geometry Data { get => (Geometry)GetValue(DataProperty); set => SetValue(DataProperty, value); }
    }
}
