// Stand-in for the Silverlight plug-in's host side and the browser page around it: a host sets
// the page's URI, starts the app, pumps the UI dispatcher, clicks, answers the file dialog,
// defines the page's script functions and calls the control's scriptable members.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SilverlightHost
{
    public sealed class Plugin
    {
        internal static Plugin Current;
        internal readonly Dispatcher Dispatcher = new Dispatcher();
        internal readonly Dictionary<string, object> Scriptable = new Dictionary<string, object>();
        internal readonly Dictionary<string, Func<object[], object>> Functions = new Dictionary<string, Func<object[], object>>();
        Application _app;
        Exception _fatal;

        static Plugin()
        {
            // An exception thrown in a request's callback is caught by the task that ran it; it is
            // routed as the plug-in routes a background thread's exception.
            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                e.SetObserved();
                if (!Current.Raise(e.Exception.InnerException)) Current._fatal = e.Exception.InnerException;
            };
        }

        public Uri DocumentUri { get; }
        /// <summary>Answers the file dialog: given its filter, a path, or null for Cancel.</summary>
        public Func<string, string> ChooseFile { get; set; }
        /// <summary>What MessageBox.Show showed.</summary>
        public List<string> Messages { get; } = new List<string>();
        /// <summary>The scripts that HtmlPage.Window.Eval handed the page, shown as its errors.</summary>
        public List<string> Errors { get; } = new List<string>();

        public Plugin(Uri documentUri)
        {
            DocumentUri = documentUri;
            Current = this;
            Deployment.Current = new Deployment();
        }

        public void Start(Func<Application> create) => Guard(() => { _app = create(); _app.OnStartup(); });

        FrameworkElement Root => (FrameworkElement)_app.RootVisual;

        /// <summary>The x:Names of the root visual, in the order of its XAML.</summary>
        public IEnumerable<string> Names => Root.Names.Keys;

        /// <summary>A button's "enabled" or "disabled", a text box's text, a text block's text and colour.</summary>
        public string State(string name) => Root.FindName(name) switch
        {
            Button b => b.IsEnabled ? "enabled" : "disabled",
            TextBlock t when t.Foreground != null => t.Text + " (" + t.Foreground.Color.Name + ")",
            TextBlock t => t.Text,
            TextBox t => t.Text,
            _ => null,
        };

        /// <summary>Clicks a button by its x:Name; false where none is enabled under that name.</summary>
        public bool Click(string name)
        {
            if (!(Root.FindName(name) is Button button) || !button.IsEnabled) return false;
            Guard(button.OnClick);
            return true;
        }

        public void Define(string function, Func<object[], object> body) => Functions[function] = body;

        /// <summary>Page script's call of a [ScriptableMember] of a registered object.</summary>
        public object CallScriptable(string scriptKey, string member, params object[] args)
        {
            object target = Scriptable[scriptKey];
            MethodInfo method = target.GetType().GetMethod(member);
            if (method?.GetCustomAttribute<ScriptableMemberAttribute>() == null)
                throw new InvalidOperationException(member + " is not scriptable");
            return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        /// <summary>Runs queued UI work for about that long, or until the condition holds; returns how much ran.</summary>
        public int Pump(int milliseconds, Func<bool> until = null)
        {
            int ran = 0;
            for (DateTime end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end && until?.Invoke() != true;)
            {
                if (_fatal != null) ExceptionDispatchInfo.Throw(_fatal);
                if (Dispatcher.Queue.TryTake(out Action work, 50)) { Guard(work); ran++; }
                else GC.Collect(); // so that a callback's unobserved exception surfaces soon
            }
            return ran;
        }

        void Guard(Action work)
        {
            try { work(); }
            catch (Exception e) when (Raise(e)) { }
        }

        /// <summary>Raises Application.UnhandledException; the plug-in stops where no handler marks it handled.</summary>
        bool Raise(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(e, false);
            _app?.OnUnhandledException(args);
            return args.Handled;
        }
    }
}
