// Stand-in: Silverlight elements and controls as property bags with the events the code hooks.
// Nothing is drawn and nothing is bound.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        public double Left, Top, Right, Bottom;
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    /// <summary>
    /// The real SizeChanged args carry the previous and new sizes, while these carry nothing.
    /// </summary>
    public class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    /// <summary>
    /// Writes the caption and text to standard output and answers OK.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[MessageBox] {0}: {1}", caption, messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event KeyEventHandler KeyUp;

        /// <summary>
        /// Not of the phone's API: presses and releases a key on this element.
        /// </summary>
        public void PressKey(Key key)
        {
            // Only this element's own handlers run, while the real KeyUp event bubbles up to the
            // parent elements.
            if (KeyUp != null)
                KeyUp(this, new KeyEventArgs(key));
        }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope;

        public string Name { get; set; }
        public object DataContext { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double ActualWidth { get; set; }
        public Thickness Margin { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler GotFocus;
        public event SizeChangedEventHandler SizeChanged;

        public object FindName(string name)
        {
            object value = null;
            if (NameScope != null)
                NameScope.TryGetValue(name, out value);
            return value;
        }

        public bool Focus()
        {
            // This always raises GotFocus and returns true. In Silverlight, Focus can fail and
            // return false, and GotFocus is raised only when focus actually moves.
            if (GotFocus != null)
                GotFocus(this, new RoutedEventArgs());
            return true;
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null)
                Loaded(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Not of the phone's API: gives the element a new width, as a layout pass would.
        /// </summary>
        public void Resize(double actualWidth)
        {
            ActualWidth = actualWidth;
            if (SizeChanged != null)
                SizeChanged(this, new SizeChangedEventArgs());
        }
    }

    public class DataTemplate : DependencyObject
    {
    }
}

namespace System.Windows.Input
{
    public enum Key { None = 0, Enter = 3 }

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;

        public static bool operator ==(Color a, Color b) { return a.Equals(b); }
        public static bool operator !=(Color a, Color b) { return !a.Equals(b); }
        public override bool Equals(object o) { return o is Color && ((Color)o).GetHashCode() == GetHashCode(); }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
    }

    public static class Colors
    {
        public static Color Black { get { return new Color { A = 255 }; } }
    }

    public class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : System.Windows.Media.ImageSource
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
    }
}

namespace System.Windows.Ink
{
    /// <summary>
    /// Only its namespace is used.
    /// </summary>
    public class Stroke
    {
    }
}

namespace System.Windows.Resources
{
    /// <summary>
    /// Only its namespace is used.
    /// </summary>
    public class StreamResourceInfo
    {
    }
}

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public class Control : FrameworkElement
    {
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public IList<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class Canvas : Panel
    {
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public UIElement Child { get; set; }
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public System.Windows.Media.ImageSource Source { get; set; }
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>
        /// Not of the phone's API: a tap on the button.
        /// </summary>
        public void PerformClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    public class Button : ButtonBase
    {
    }

    public class CheckBox : ButtonBase
    {
        /// <summary>
        /// PerformClick on a CheckBox leaves IsChecked as it is, while a real tap toggles it and
        /// raises Checked or Unchecked.
        /// </summary>
        public bool? IsChecked { get; set; } = false;
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        private string _text = string.Empty;

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                if (TextChanged != null)
                    TextChanged(this, new TextChangedEventArgs());
            }
        }

        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }

        public event TextChangedEventHandler TextChanged;

        public void SelectAll()
        {
            SelectionStart = 0;
            SelectionLength = _text.Length;
        }
    }

    public class PasswordBox : Control
    {
        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// This does nothing here, while the real PasswordBox selects all of its characters.
        /// </summary>
        public void SelectAll()
        {
        }
    }

    /// <summary>
    /// The real args list the added and removed items, while these carry nothing.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public IList Items { get; } = new List<object>();
        public IEnumerable ItemsSource { get; set; }

        internal IList<object> Shown
        {
            get { return (ItemsSource ?? Items).Cast<object>().ToList(); }
        }
    }

    public class Selector : ItemsControl
    {
        private int _selectedIndex = -1;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex == value)
                    return;
                _selectedIndex = value;
                if (SelectionChanged != null)
                    SelectionChanged(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem
        {
            get { return _selectedIndex < 0 ? null : Shown[_selectedIndex]; }
            set { SelectedIndex = Shown.IndexOf(value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;
    }

    public class ListBox : Selector
    {
    }
}

namespace System.Windows.Controls.Primitives
{
    [ContentProperty("Child")]
    public class Popup : FrameworkElement
    {
        public UIElement Child { get; set; }
        public bool IsOpen { get; set; }
    }
}
