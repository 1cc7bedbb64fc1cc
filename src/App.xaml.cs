/*
 * Sets up the Silverlight application. The constructor wires the startup, exit and
 * unhandled-exception events before loading the XAML, and startup makes a new MainPage the root
 * visual. When no debugger is attached, errors that escape the code are marked handled and passed
 * on to the hosting page as a JavaScript error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows.Browser;

namespace IEEE8021xUploader
{
    public partial class App : Application
    {
        #region Boilerplate Silverlight code
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded) return;
            _contentLoaded = true;           
            System.Windows.Application.LoadComponent(this, new System.Uri("/IEEE8021xUploader;component/App.xaml", System.UriKind.Relative)); 
        }
        #endregion
        bool _contentLoaded;
        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (!Debugger.IsAttached)
            {
                // Marking the error handled keeps the plugin running, and the report is queued on
                // the dispatcher rather than run inside the handler.
                e.Handled = true;
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            // Any failure while reporting, such as Eval throwing, is swallowed, so the report can
            // never raise a second error.
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Double quotes become single quotes and CRLF becomes a literal backslash-n, so
                // the text can sit inside the double-quoted string given to Eval; a message
                // reading say "x" ends up as say 'x'.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", @"\n");
                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " +  errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
