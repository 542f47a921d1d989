/*
 * Lets the user view and edit the stored username and password. Loading fills both boxes from the
 * settings, with the password passed through Unprotect. The save button writes both back, applies
 * Protect to the password, persists them and closes. The other button closes without saving.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfTimebooking {
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window {
        public Settings() {
            InitializeComponent();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e) {
            Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e) {
            Properties.Settings.Default.username = txtUsername.Text;
            Properties.Settings.Default.password = Properties.Settings.Protect(txtPassword.Text);
            Properties.Settings.Default.Save();
            Close();
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e) {
            txtUsername.Text = Properties.Settings.Default.username;
            txtPassword.Text = Properties.Settings.Unprotect(Properties.Settings.Default.password);
        }
    }
}
