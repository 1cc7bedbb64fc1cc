// Stand-in for Silverlight's controls, media, input and dispatcher types that the uploader calls.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement
    {
        internal UIElement Content;
    }

    public class Grid : FrameworkElement
    {
        internal readonly List<UIElement> Children = new List<UIElement>();
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public Media.SolidColorBrush Foreground { get; set; }
    }

    public class TextBox : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Button : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public event EventHandler<RoutedEventArgs> Click;
        internal void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class OpenFileDialog
    {
        public bool Multiselect { get; set; }
        public string Filter { get; set; }
        public FileInfo File { get; private set; }

        /// <summary>The host answers with a path, or null for Cancel.</summary>
        public bool? ShowDialog()
        {
            string path = SilverlightHost.Plugin.Current.ChooseFile?.Invoke(Filter);
            File = path == null ? null : new FileInfo(path);
            return path != null;
        }
    }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Media
{
    /// <summary>Carries the name of a Colors member in place of its ARGB value.</summary>
    public struct Color
    {
        internal string Name;
    }

    public static class Colors
    {
        public static Color Red => new Color { Name = "Red" };
        public static Color Cyan => new Color { Name = "Cyan" };
    }

    public class SolidColorBrush
    {
        internal readonly Color Color;
        public SolidColorBrush(Color color) { Color = color; }
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard { }
}

namespace System.Windows.Ink
{
    public class Stroke { }
}

namespace System.Windows.Threading
{
    /// <summary>Queues work from any thread for the thread that started the app.</summary>
    public sealed class Dispatcher
    {
        internal readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        public void BeginInvoke(Action a) => Queue.Add(a);
    }
}
