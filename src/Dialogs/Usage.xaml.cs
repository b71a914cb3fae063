/*
 * Code-behind for a modal help window that shows keyboard shortcuts. On load it reads a text
 * resource embedded in the executing assembly and puts it in tbUsage after a fixed heading. The
 * button closes the window.
 */
using Rendario.Infra.LogReader;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Rendario.Infra.LogViewer.Dialogs
{
    /// <summary>
    /// Interaction logic for Usage.xaml
    /// </summary>
    public partial class Usage : Window
    {
        string timelineUsage = "Shortcuts:\n\n";

        public Usage(Window parent)
        {
            InitializeComponent();

            this.Owner = parent;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            // Must match the embedded resource's manifest name, which is the default namespace
            // plus the file name.
            string resource = "Rendario.Infra.LogViewer.Shortcuts.txt";

            using (Stream stream = currentAssembly.GetManifestResourceStream(resource))
            using (StreamReader reader = new StreamReader(stream))
            {
                tbUsage.Text = timelineUsage + reader.ReadToEnd();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
