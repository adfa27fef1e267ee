// Stand-in for Xamarin.Forms (not served here): the views and layouts that the pages are built from.
// Nothing is drawn: each view holds its state, and whoever plays the user (stubs/Host or a test) raises its events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class VisualElement : BindableObject
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), Color.Default);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create("Scale", typeof(double), 1.0);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }

        // The element that has the keyboard focus, if any.
        public static VisualElement Focused { get; private set; }
        /// <summary>
        /// Always succeeds and sets the one static Focused; Xamarin.Forms asks the platform, may
        /// return false, and tracks focus per element through IsFocused.
        /// </summary>
        public bool Focus() { Focused = this; return true; }
        public void Unfocus() { if (Focused == this) Focused = null; }

        public class VisibilityConverter : TypeConverter
        {
            /// <summary>
            /// Only true or false parse here; the Xamarin.Forms converter also takes visible,
            /// hidden and collapse.
            /// </summary>
            public override object ConvertFromInvariantString(string value) => bool.Parse(value.Trim());
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create("HorizontalOptions", typeof(LayoutOptions), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create("VerticalOptions", typeof(LayoutOptions), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create("Margin", typeof(Thickness));

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
    }

    public abstract class Layout<T> : View where T : View
    {
        /// <summary>
        /// A child added here gets no BindingContext until the layout's context is set again;
        /// Xamarin.Forms passes the inherited context as soon as the child is added.
        /// </summary>
        public IList<T> Children { get; } = new List<T>();
        internal override IEnumerable<BindableObject> LogicalChildren => Children;
    }

    public class StackLayout : Layout<View> { }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.Create("Row", typeof(int));
        public static readonly BindableProperty ColumnProperty = BindableProperty.Create("Column", typeof(int));
        public static readonly BindableProperty RowSpanProperty = BindableProperty.Create("RowSpan", typeof(int), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.Create("ColumnSpan", typeof(int), 1);

        public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();

        public static int GetRow(BindableObject view) => (int)view.GetValue(RowProperty);
    }

    public class ContentView : View
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View));
        /// <summary>
        /// Content set after BindingContext stays without a context here until BindingContext is
        /// set again, unlike Xamarin.Forms.
        /// </summary>
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        internal override IEnumerable<BindableObject> LogicalChildren => new[] { Content };
    }

    public class Frame : ContentView { }

    public class ScrollView : ContentView { }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string));
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create("FormattedText", typeof(FormattedString));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
        internal override IEnumerable<BindableObject> LogicalChildren => new[] { FormattedText };
    }

    public class FormattedString : BindableObject
    {
        public IList<Span> Spans { get; } = new List<Span>();
        internal override IEnumerable<BindableObject> LogicalChildren => Spans;
        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
    }

    public class Span : BindableObject
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public IList<TapGestureRecognizer> GestureRecognizers { get; } = new List<TapGestureRecognizer>();
        internal override IEnumerable<BindableObject> LogicalChildren => GestureRecognizers;
    }

    public class TapGestureRecognizer : BindableObject
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object));

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        // A tap on the text this recognizer stands on.
        public void SendTapped() => Command?.Execute(CommandParameter);
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), 14.0);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create("BorderWidth", typeof(double));
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), Color.Default);
        /// <summary>
        /// Defaults to 0 here; the Xamarin.Forms default is -1, which leaves the platform's own
        /// rounding.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(int));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public event EventHandler Clicked;
        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class ImageButton : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource));
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness));
        public static readonly BindableProperty AspectProperty = BindableProperty.Create("Aspect", typeof(Aspect));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public event EventHandler Clicked;
        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(double));
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string));
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create("IsReadOnly", typeof(bool));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create("IsPassword", typeof(bool));
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }

        public event EventHandler Completed;
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class Editor : InputView { }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create("IsToggled", typeof(bool), false,
            (s, value) => ((Switch)s).Toggled?.Invoke(s, new ToggledEventArgs((bool)value)));

        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class Picker : View
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int), -1,
            (p, value) => ((Picker)p).SelectedIndexChanged?.Invoke(p, EventArgs.Empty));
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IList), null,
            (p, value) => ((Picker)p).FillItems((IList)value));

        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public IList<string> Items { get; } = new List<string>();
        /// <summary>
        /// Any number is stored here, so with an ItemsSource set, SelectedItem throws for an index
        /// past its end; Xamarin.Forms clamps SelectedIndex to the range -1 to Items.Count - 1.
        /// </summary>
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        public object SelectedItem
        {
            // With no ItemsSource this is null even when Items were filled by hand; Xamarin.Forms
            // then takes the string from Items.
            get => SelectedIndex >= 0 && ItemsSource != null ? ItemsSource[SelectedIndex] : null;
            set => SelectedIndex = ItemsSource?.IndexOf(value) ?? -1;
        }

        public event EventHandler SelectedIndexChanged;

        void FillItems(IList source)
        {
            Items.Clear();
            foreach (var item in source ?? new object[0])
                Items.Add(item.ToString());
            SelectedIndex = -1;
        }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) { SelectedItem = selectedItem; }
        public object SelectedItem { get; }
    }

    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), null,
            (l, value) => ((ListView)l).ItemSelected?.Invoke(l, new SelectedItemChangedEventArgs(value)));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        /// <summary>
        /// The template is only kept here; Xamarin.Forms builds a cell from it for each item and
        /// gives each cell its item as BindingContext.
        /// </summary>
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
    }

    public class DataTemplate
    {
        readonly Func<object> loadTemplate;
        public DataTemplate(Func<object> loadTemplate) { this.loadTemplate = loadTemplate; }
        public object CreateContent() => loadTemplate();
    }

    public class ViewCell : BindableObject
    {
        public View View { get; set; }
        internal override IEnumerable<BindableObject> LogicalChildren => new[] { View };
    }
}
