/*
 * Code-behind for the About window, which builds its XAML content and closes itself when the
 * button handler runs.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfTimebooking {
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window {
        public About() {
            InitializeComponent();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
