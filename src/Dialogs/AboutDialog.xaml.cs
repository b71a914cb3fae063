/*
 * Fills the two text blocks from the executing assembly's name and version once the window is
 * built; OK just closes it.
 */
using System.Reflection;
using System.Windows;

namespace Rendario.Infra.LogViewer.Dialogs
{
    /// <summary>
    /// Shows the program's name and its assembly version.
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            // Must run before the next lines, because tbName and tbVersion exist only after the
            // XAML is loaded.
            InitializeComponent();

            AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();
            tbName.Text = assembly.Name;
            tbVersion.Text = "Version " + assembly.Version;
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
