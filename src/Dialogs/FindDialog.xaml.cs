using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Rendario.Infra.LogReader;
using Rendario.Infra.LogViewer.Classes;

namespace Rendario.Infra.LogViewer.Dialogs
{
    /// <summary>
    /// Modeless Find window: sets the search pattern, its options and the columns searched, then
    /// searches forward or back. Closing only hides it, so the owner can show it again.
    /// </summary>
    public partial class FindDialog : Window
    {
        private readonly SearchImpl search;
        private readonly LogHeaderList headers;

        public FindDialog(SearchImpl search, LogHeaderList headers)
        {
            InitializeComponent();

            this.search = search;
            this.headers = headers;
            logHeaderListView.ItemsSource = headers;
        }

        private void FindNextClick(object sender, RoutedEventArgs e)
        {
            Find(SearchDirection.Next);
        }

        private void FindPrevClick(object sender, RoutedEventArgs e)
        {
            Find(SearchDirection.Prev);
        }

        /// <summary>
        /// Searches the visible columns checked as searchable; LogDate only when the pattern is
        /// empty or a date MathUtil.ValidateDate accepts.
        /// </summary>
        private void Find(SearchDirection direction)
        {
            string pattern = tbPattern.Text;
            var columns = headers
                .Where(h => h.IsVisible && h.IsSearchable)
                .Where(h => h.BindName != "LogDate" || pattern == "" || MathUtil.ValidateDate(pattern))
                .Select(h => h.BindName)
                .ToList();
            try
            {
                search.Find(pattern, cbIsCaseSensitive.IsChecked.Value, cbUseRegex.IsChecked.Value, direction, columns);
            }
            catch (ArgumentException ex)
            {
                search.Logger.ReportError(ex.Message);
            }
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
