// Stands in for the MahApps.Metro package, which NuGet does not serve here: the program's
// windows derive from MetroWindow, which here is a plain WPF window without the Metro styling.
using System.Windows;

namespace MahApps.Metro.Controls {
    public class MetroWindow : Window {
    }
}

namespace MahApps.Metro.Controls.Dialogs {
    /// <summary>
    /// Holds the Dialogs namespace that MainWindow imports; the program shows no Metro dialog.
    /// </summary>
    public static class DialogManager {
    }
}
