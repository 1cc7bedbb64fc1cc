// Stand-in for Silverlight's System.Windows types that the uploader calls; the XAML loader reads
// the embedded XAML and builds the stand-in elements from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public UIElement RootVisual { get; set; }

        internal void OnStartup() => Startup?.Invoke(this, new StartupEventArgs());
        internal void OnUnhandledException(ApplicationUnhandledExceptionEventArgs e) => UnhandledException?.Invoke(this, e);

        /// <summary>Loads "/Assembly;component/Name.xaml" from that assembly's embedded resources.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            using (var xaml = Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]))
                Apply(component, component, XElement.Load(xaml));
        }

        static void Apply(object component, object target, XElement element)
        {
            foreach (XAttribute a in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = a.Name.LocalName;
                // An attribute naming no event and no writable property is skipped silently in
                // this stub, where Silverlight's XAML parser throws.
                if (name == "Name" && a.Name.Namespace == "http://schemas.microsoft.com/winfx/2006/xaml")
                    ((FrameworkElement)component).Names[a.Value] = target;
                else if (target.GetType().GetEvent(name) is EventInfo e)
                    e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, component, a.Value));
                else if (target.GetType().GetProperty(name) is PropertyInfo p && p.CanWrite)
                    p.SetValue(target, p.PropertyType == typeof(bool) ? bool.Parse(a.Value)
                        : p.PropertyType == typeof(SolidColorBrush) ? new SolidColorBrush((Color)typeof(Colors).GetProperty(a.Value).GetValue(null))
                        : a.Value);
            }
            // Property elements such as Grid.RowDefinitions are layout and resources that nothing draws here.
            foreach (XElement c in element.Elements().Where(c => !c.Name.LocalName.Contains('.')))
            {
                var child = (UIElement)Activator.CreateInstance(typeof(Grid).Assembly.GetTypes().Single(t => t.Name == c.Name.LocalName && t.Namespace == "System.Windows.Controls"));
                Apply(component, child, c);
                if (target is Grid grid) grid.Children.Add(child);
                else ((UserControl)target).Content = child;
            }
        }
    }

    public class StartupEventArgs : EventArgs { }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class RoutedEventArgs : EventArgs { }

    public class DependencyObject
    {
        public Dispatcher Dispatcher { get; } = SilverlightHost.Plugin.Current.Dispatcher;
    }

    public sealed class Deployment : DependencyObject
    {
        public static Deployment Current { get; internal set; }
    }

    public class UIElement : DependencyObject
    {
        /// <summary>
        /// Never raised in this stub, unlike Silverlight, which raises it on a right click.
        /// </summary>
        public event EventHandler<Input.MouseButtonEventArgs> MouseRightButtonDown;
    }

    public class FrameworkElement : UIElement
    {
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();
        public object FindName(string name) => Names.TryGetValue(name, out object found) ? found : null;
    }

    public static class MessageBox
    {
        /// <summary>
        /// Only records the text and returns nothing, unlike Silverlight's, which shows a modal box
        /// and returns a MessageBoxResult.
        /// </summary>
        public static void Show(string messageBoxText) => SilverlightHost.Plugin.Current.Messages.Add(messageBoxText);
    }
}
