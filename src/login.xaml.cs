/*
 * Signs a user in to the server named in the settings. Pressing Login first probes the validation
 * endpoint with a plain request, then posts the typed username and password as form fields through
 * a WebClient that keeps cookies. A reply that still contains the login form counts as rejected.
 * Any other reply body is written to mivavel.xml in the user's application data folder. Only then
 * are the credentials saved back to the settings, with the password passed through Protect, and
 * the main window is shown while this one hides.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;

using MahApps.Metro.Controls;

namespace WpfTimebooking {
    public partial class Login : MetroWindow {
        
        private string username, password;
        /// <summary>
        /// The URL is built once, when the window is created, so a server setting changed later
        /// only takes effect in a new Login window. IsConnected reads the setting again on each
        /// call.
        /// </summary>
        private string url = Properties.Settings.Default.server + "/windowsValidate.do";

        public Login() {
            InitializeComponent();
            txtUsername.Text = Properties.Settings.Default.username;
            // Unprotect reverses the Protect applied when the password was stored, here or in the
            // Settings window.
            txtPassword.Password = Properties.Settings.Unprotect(Properties.Settings.Default.password);
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e) {
            if (connectToMivavel()) {
                Properties.Settings.Default.username = txtUsername.Text;
                Properties.Settings.Default.password = Properties.Settings.Protect(txtPassword.Password);
                Properties.Settings.Default.Save();
                MainWindow mainwindow = new MainWindow();
                this.Hide();
                mainwindow.Show();
            }
        }

        /// <summary>
        /// Returns true only when the probe succeeds, the post completes and the reply lacks the
        /// login form. Each failure path shows its own message box before returning false.
        /// </summary>
        public bool connectToMivavel() {

            if (IsConnected()) {
                try {

                    username = txtUsername.Text;
                    password = txtPassword.Password;

                    CookieAwareClient client = new CookieAwareClient();
                    var parameters = new System.Collections.Specialized.NameValueCollection();
                    parameters.Add("UserTO.userName", username);
                    parameters.Add("UserTO.userPassword", password);

                    // UploadValues sends the collection as a form POST. The reply is decoded as
                    // UTF-8 below, whatever charset the server declares.
                    byte[] responsebytes = client.UploadValues(url, parameters);
                    UTF8Encoding utf8 = new UTF8Encoding();
                    string responsebody = utf8.GetString(responsebytes);

                    // The check is a plain text search: finding a form named loginForm in the
                    // reply means the credentials were refused.
                    string loginFormName = @"name=""loginForm""";
                    int index = responsebody.IndexOf(loginFormName);
                    if (index > -1) {
                        MessageBox.Show("Your login data is invalid. Please, check your username and password. ", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    } else {
                        // The file is overwritten with the full response on each successful login.
                        using (StreamWriter streamwriter = new StreamWriter(System.Windows.Forms.Application.UserAppDataPath + "\\mivavel.xml")) {
                            streamwriter.WriteLine(responsebody);
                        }
                    }
                } catch (Exception) {

                    // Any exception from the post, the decoding or the file write ends up here.
                    MessageBox.Show("Something went wrong, retriving the projects and tasks from server.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                    return false;
                }
                return true;
            } else {
                MessageBox.Show("Can't connect to Mivavel. Are you offline or the server is unreachable?", "Connection Problem", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// GetResponse throws for HTTP error statuses as well as for network failures, so an error
        /// reply also makes this return false.
        /// </summary>
        public static bool IsConnected() {
            Uri myUri = new Uri(Properties.Settings.Default.server + "/windowsValidate.do");
            WebRequest myWebRequest = WebRequest.Create(myUri);
            try {
                WebResponse myWebResponse = myWebRequest.GetResponse();
                myWebResponse.Close();
                myWebRequest = null;
                return true;
            } catch {
                myWebRequest = null;
                return false;
            }

        }
    }

    /// <summary>
    /// Every HTTP request made by one instance shares a single cookie container, so cookies set by
    /// a response are sent with later requests from that instance.
    /// </summary>
    public class CookieAwareClient : WebClient {
        private System.Net.CookieContainer m_container = new System.Net.CookieContainer();

        protected override WebRequest GetWebRequest(Uri address) {
            WebRequest request = base.GetWebRequest(address);
            // Requests that are not HTTP get no container and pass through unchanged.
            if (request is HttpWebRequest) {
                (request as HttpWebRequest).CookieContainer = m_container;
            }
            return request;
        }
    }
}
