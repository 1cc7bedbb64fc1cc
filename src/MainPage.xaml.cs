/*
 * Lets a user pick a CA certificate, a client certificate and a private key file, then upload or
 * remove each one by posting a small tagged message to a CGI script on the host that served the
 * page. Browse handlers read the chosen file into a string field. Install and Delete handlers
 * build the message in the shared msg field, and DoRequest sends it asynchronously. When the
 * response arrives, the page's OnSuccessInstall function is called. Page script can call
 * SetInstalled to switch each section between installed and not installed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Net;
using System.Text;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Threading;

namespace IEEE8021xUploader
{
    [ScriptableType]
    public partial class MainPage : UserControl
    {
        #region Boilerplate Silverlight code
        /// <summary>
        /// Filled by InitializeComponent by name from the XAML. Each of the three file types has a
        /// label, a name box, Browse, Install and Delete buttons, and a status text.
        /// </summary>
        internal Grid LayoutRoot;
        internal TextBlock txtblock_cacert;
        internal TextBox cacertfilename;
        internal Button CABrowseBtn;
        internal Button CAInstallBtn;
        internal Button CADeleteBtn;
        internal TextBlock isCAInstalledText;
        internal TextBlock txtblock_clientcert;
        internal TextBox clientcertfilename;
        internal Button ClientCertiBrowseBtn;
        internal Button ClientCertiInstallBtn;
        internal Button ClientCertiDeleteBtn;
        internal TextBlock isClientCertiInstalledText;
        internal TextBlock txtblock_keyfile;
        internal TextBox keyfilename;
        internal Button ClientKeyBrowseBtn;
        internal Button ClientKeyInstallBtn;
        internal Button ClientKeyDeleteBtn;
        internal TextBlock isClientKeyInstalledText;
        bool _contentLoaded;
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded) return;
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/IEEE8021xUploader;component/MainPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((Grid)(this.FindName("LayoutRoot")));
            this.txtblock_cacert = ((TextBlock)(this.FindName("txtblock_cacert")));
            this.cacertfilename = ((TextBox)(this.FindName("cacertfilename")));
            this.CABrowseBtn = ((Button)(this.FindName("CABrowseBtn")));
            this.CAInstallBtn = ((Button)(this.FindName("CAInstallBtn")));
            this.CADeleteBtn = ((Button)(this.FindName("CADeleteBtn")));
            this.isCAInstalledText = ((TextBlock)(this.FindName("isCAInstalledText")));
            this.txtblock_clientcert = ((TextBlock)(this.FindName("txtblock_clientcert")));
            this.clientcertfilename = ((TextBox)(this.FindName("clientcertfilename")));
            this.ClientCertiBrowseBtn = ((Button)(this.FindName("ClientCertiBrowseBtn")));
            this.ClientCertiInstallBtn = ((Button)(this.FindName("ClientCertiInstallBtn")));
            this.ClientCertiDeleteBtn = ((Button)(this.FindName("ClientCertiDeleteBtn")));
            this.isClientCertiInstalledText = ((TextBlock)(this.FindName("isClientCertiInstalledText")));
            this.txtblock_keyfile = ((TextBlock)(this.FindName("txtblock_keyfile")));
            this.keyfilename = ((TextBox)(this.FindName("keyfilename")));
            this.ClientKeyBrowseBtn = ((Button)(this.FindName("ClientKeyBrowseBtn")));
            this.ClientKeyInstallBtn = ((Button)(this.FindName("ClientKeyInstallBtn")));
            this.ClientKeyDeleteBtn = ((Button)(this.FindName("ClientKeyDeleteBtn")));
            this.isClientKeyInstalledText = ((TextBlock)(this.FindName("isClientKeyInstalledText")));
        }
        #endregion
        //Browsed CA certificate file
        private Stream _fs_ca;
        //Browsed Client certificate file
        private Stream _fs_clientcerti;
        //Browsed private key file
        private Stream _fs_clientKey;
        //CA certificate Data as string format
        private string _caDataStr;
        //Client certificate Data as string format
        private string _clientCertiDataStr;
        //Client private key Data as string format
        private string _ClientKeyDataStr;
        //Message body for request
        private string msg;
        //host name for request
        private string _host;
        //Host address of the page
        private string _ipaddr;
        //Port of the page for request
        private string _port;

        public MainPage()
        {
            InitializeComponent();
            // Handling right-clicks stops the Silverlight context menu from appearing over the
            // control.
            this.MouseRightButtonDown += (sender, e) => e.Handled = true;
            _ipaddr = HtmlPage.Document.DocumentUri.Host;
            _port = HtmlPage.Document.DocumentUri.Port.ToString();

            // Exposes the ScriptableMember methods, here SetInstalled, to page JavaScript under
            // this name.
            HtmlPage.RegisterScriptableObject("IEEE8021xUploaderControl", this);

            if (Environment.OSVersion.Platform.ToString().Equals("Win32NT"))
            {
                // Only Windows builds whose version string contains 5.1.2600 get the host
                // rewritten. An IPv6 literal such as [fe80::1] becomes [fe80::1%254], with the
                // text inserted before the closing bracket.
                if (Environment.OSVersion.Version.ToString().Contains("5.1.2600"))
                {
                    //XP IPv6 Bug
                    _ipaddr = _ipaddr.Replace("]", "%254]");
                }
            }
            // Any page whose absolute URI starts with https takes this branch and relies on the
            // scheme's default port.
            if (HtmlPage.Document.DocumentUri.AbsoluteUri.StartsWith("https"))
            {
                _host = "https://" + _ipaddr;
            }
            else
            {
                _host = "http://" + _ipaddr + ":" + _port;
            }
        }

        /// <summary>
        /// Called from page script to show whether a given file is on the device. The name must be
        /// exactly CA, ClientCerti or ClientKey; any other value falls to default and changes
        /// nothing.
        /// </summary>
        [ScriptableMember]
        public void SetInstalled(string certname, bool isInstalled)
        {
            switch (certname)
            {
                case "CA":
                    // Installed disables Browse and Install and enables only Delete, and not
                    // installed does the reverse, so each section offers either upload or removal
                    // but not both.
                    if (isInstalled)
                    {
                        this.isCAInstalledText.Text = "Installed";
                        this.isCAInstalledText.Foreground = new SolidColorBrush(Colors.Cyan);
                        this.CABrowseBtn.IsEnabled = false;
                        this.CAInstallBtn.IsEnabled = false;
                        this.CADeleteBtn.IsEnabled = true;
                    }
                    else
                    {
                        this.isCAInstalledText.Text = "Not Available";
                        this.isCAInstalledText.Foreground = new SolidColorBrush(Colors.Red);
                        this.CABrowseBtn.IsEnabled = true;
                        this.CAInstallBtn.IsEnabled = true;
                        this.CADeleteBtn.IsEnabled = false;
                    }
                    break;
                case "ClientCerti":
                    if (isInstalled)
                    {
                        this.isClientCertiInstalledText.Text = "Installed";
                        this.isClientCertiInstalledText.Foreground = new SolidColorBrush(Colors.Cyan);
                        this.ClientCertiBrowseBtn.IsEnabled = false;
                        this.ClientCertiInstallBtn.IsEnabled = false;
                        this.ClientCertiDeleteBtn.IsEnabled = true;
                    }
                    else
                    {
                        this.isClientCertiInstalledText.Text = "Not Available";
                        this.isClientCertiInstalledText.Foreground = new SolidColorBrush(Colors.Red);
                        this.ClientCertiBrowseBtn.IsEnabled = true;
                        this.ClientCertiInstallBtn.IsEnabled = true;
                        this.ClientCertiDeleteBtn.IsEnabled = false;
                    }
                    break;
                case "ClientKey":
                    if (isInstalled)
                    {
                        this.isClientKeyInstalledText.Text = "Installed";
                        this.isClientKeyInstalledText.Foreground = new SolidColorBrush(Colors.Cyan);
                        this.ClientKeyBrowseBtn.IsEnabled = false;
                        this.ClientKeyInstallBtn.IsEnabled = false;
                        this.ClientKeyDeleteBtn.IsEnabled = true;
                    }
                    else
                    {
                        this.isClientKeyInstalledText.Text = "Not Available";
                        this.isClientKeyInstalledText.Foreground = new SolidColorBrush(Colors.Red);
                        this.ClientKeyBrowseBtn.IsEnabled = true;
                        this.ClientKeyInstallBtn.IsEnabled = true;
                        this.ClientKeyDeleteBtn.IsEnabled = false;
                    }
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Cancelling the dialog leaves the earlier file name, stream and data in place; a new
        /// selection replaces all three.
        /// </summary>
        private void CABrowseBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Multiselect = false;
            openDialog.Filter = "CA Certificate File(*.crt)|*.crt";

            if (openDialog.ShowDialog() == true)
            {
                this.cacertfilename.Text = openDialog.File.Name;

                // The stream field is kept after the reader below closes it, and Install only
                // tests it for null, so it serves as the marker that a file was chosen.
                _fs_ca = openDialog.File.OpenRead();
                if (_fs_ca == null)
                {
                    MessageBox.Show("File read error.");
                }
                else
                {
                    // Closing the reader closes the file; an empty file gives an empty string.
                    using (StreamReader reader = new StreamReader(_fs_ca))
                        _caDataStr = reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Same steps as the CA browse handler, filling the client certificate fields.
        /// </summary>
        private void ClientCertiBrowseBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Multiselect = false;
            openDialog.Filter = "Client Certificate File(*.crt)|*.crt";

            if (openDialog.ShowDialog() == true)
            {
                this.clientcertfilename.Text = openDialog.File.Name;
                _fs_clientcerti = openDialog.File.OpenRead();
                if (_fs_clientcerti == null)
                {
                    MessageBox.Show("File read error.");
                }
                else
                {
                    using (StreamReader reader = new StreamReader(_fs_clientcerti))
                        _clientCertiDataStr = reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Same steps for the private key, limited to .pem files.
        /// </summary>
        private void ClientKeyBrowseBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Multiselect = false;
            openDialog.Filter = "Client Key File(*.pem)|*.pem";

            if (openDialog.ShowDialog() == true)
            {
                this.keyfilename.Text = openDialog.File.Name;
                _fs_clientKey = openDialog.File.OpenRead();
                if (_fs_clientKey == null)
                {
                    MessageBox.Show("File read error.");
                }
                else
                {
                    using (StreamReader reader = new StreamReader(_fs_clientKey))
                        _ClientKeyDataStr = reader.ReadToEnd();
                }
            }
        }
        /// <summary>
        /// Sends the browsed CA data as type 1. The numbers 1, 2 and 3 stand for CA, client
        /// certificate and key in both the set and the remove messages.
        /// </summary>
        private void CAInstallBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_fs_ca == null)
            {
                MessageBox.Show("File read error!");
            }
            else
            {
                msg = "<SetData802Dot1x>";
                msg += "<PublicCertType>1</PublicCertType>";
                // CertLength is the character count of the text as read, before URL encoding. A
                // 1200-character file sends 1200 even though the encoded CertData is longer.
                msg += "<CertLength>" + _caDataStr.Length + "</CertLength>";
                // The body is declared form-urlencoded, so the data is URL-encoded, escaping
                // characters such as newlines, '+', '/' and '='. The surrounding tags are sent as
                // they are.
                msg += "<CertData>" + HttpUtility.UrlEncode(_caDataStr) + "</CertData>";
                msg += "</SetData802Dot1x>";

                DoRequest();
            }
        }
        
        /// <summary>
        /// Client certificate upload as type 2, built the same way as the CA message.
        /// </summary>
        private void ClientCertiInstallBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_fs_clientcerti == null)
            {
                MessageBox.Show("File read error!");
            }
            else
            {
                msg = "<SetData802Dot1x>";
                msg += "<PublicCertType>2</PublicCertType>";
                msg += "<CertLength>" + _clientCertiDataStr.Length + "</CertLength>";
                msg += "<CertData>" + HttpUtility.UrlEncode(_clientCertiDataStr) + "</CertData>";
                msg += "</SetData802Dot1x>";

                DoRequest();
            }
        }

        /// <summary>
        /// Private key upload as type 3; the key text goes into CertData just like the
        /// certificates.
        /// </summary>
        private void ClientKeyInstallBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_fs_clientKey == null)
            {
                MessageBox.Show("File read error!");
            }
            else
            {
                msg = "<SetData802Dot1x>";
                msg += "<PublicCertType>3</PublicCertType>";
                msg += "<CertLength>" + _ClientKeyDataStr.Length + "</CertLength>";
                msg += "<CertData>" + HttpUtility.UrlEncode(_ClientKeyDataStr) + "</CertData>";
                msg += "</SetData802Dot1x>";

                DoRequest();
            }
        }

        /// <summary>
        /// Removal needs no browsed file, and only the type number is sent, here 1 for the CA.
        /// </summary>
        private void CADeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            msg = "<RemoveData802Dot1x>";
            msg += "<PublicCertType>1</PublicCertType>";
            msg += "</RemoveData802Dot1x>";
            DoRequest();
        }

        /// <summary>
        /// Type 2 removes the client certificate.
        /// </summary>
        private void ClientCertiDeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            msg = "<RemoveData802Dot1x>";
            msg += "<PublicCertType>2</PublicCertType>";
            msg += "</RemoveData802Dot1x>";
            DoRequest();
        }

        /// <summary>
        /// Type 3 removes the private key.
        /// </summary>
        private void ClientKeyDeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            msg = "<RemoveData802Dot1x>";
            msg += "<PublicCertType>3</PublicCertType>";
            msg += "</RemoveData802Dot1x>";
            DoRequest();
        }

        /// <summary>
        /// The body is taken from the shared field when the request starts, so a second click
        /// before the request stream callback runs doesn't change the body of the first request.
        /// </summary>
        private void DoRequest()
        {

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri(_host + "/cgi-bin/stw.cgi"));
            req.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
            req.Method = "POST";

            string body = msg;
            // Passing req as the state lets the callback recover the request, and the lambda adds
            // the captured body.
            req.BeginGetRequestStream(
                new AsyncCallback(asyncResult => BeginRequestStreamCallback(asyncResult, body)), req);
        }

        /// <summary>
        /// Runs once the request stream is ready. It writes the body as UTF-8, closes the stream to
        /// end the body, and then asks for the response.
        /// </summary>
        private void BeginRequestStreamCallback(IAsyncResult asyncResult, string body)
        {
            HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
            Stream postStream = request.EndGetRequestStream(asyncResult);

            byte[] byteArray = Encoding.UTF8.GetBytes(body);
            postStream.Write(byteArray, 0, byteArray.Length);
            postStream.Close();

            request.BeginGetResponse(new AsyncCallback(BeginResponseCallback), request);
        }

        /// <summary>
        /// Runs off the UI thread. The response body is only opened and closed, never read, so any
        /// response that EndGetResponse returns leads to the success call.
        /// </summary>
        private void BeginResponseCallback(IAsyncResult asyncResult)
        {
            HttpWebRequest req = (HttpWebRequest)asyncResult.AsyncState;
            WebResponse response = req.EndGetResponse(asyncResult);
            Stream stream = response.GetResponseStream();
            stream.Close();
            response.Close();
            // UI fields and page script must be reached from the UI thread, so the rest is queued
            // on the Dispatcher.
            Dispatcher.BeginInvoke(() =>
            {
                msg = "";
                // The one-second sleep runs on the UI thread, so the control does not respond
                // during it. After it, OnSuccessInstall is called in the page with an empty string
                // argument.
                Thread.Sleep(1000);
                HtmlPage.Window.Invoke("OnSuccessInstall", "");
            });
        }
    }
}
