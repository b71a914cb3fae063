/*
 * Lets the user pick one or more currently active log files and returns their full paths through
 * SelectedFiles. Each row is marked as opened when the caller already has that path open. The
 * caller passes its open paths, shows the dialog, and reads SelectedFiles after it closes. OK
 * collects every selected row, while a double-click takes only the clicked one. Clicking a column
 * header sorts the list by that column and shows an arrow for the direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Input;
using System.IO;
using Rendario.Infra.LogReader;

namespace Rendario.Infra.LogViewer.Dialogs
{
    /// <summary>
    /// Interaction logic for OpenOnlineDialog.xaml
    /// </summary>
    public partial class OpenOnlineDialog : Window
    {
        private List<string> selectedFiles;
        /// <summary>
        /// These remember the last sorted header and its direction, so a second click on the same
        /// header reverses the order.
        /// </summary>
        GridViewColumnHeader _lastHeaderClicked = null;
        ListSortDirection _lastDirection = ListSortDirection.Ascending;

        /// <summary>
        /// Row item for the list; its property names are the paths that header sorting passes to
        /// Sort.
        /// </summary>
        class OnlineLogFile
        {
            string filePath;

            public OnlineLogFile(string Path, bool isOpenedBefore)
            {
                filePath = Path;
                IsOpened = isOpenedBefore;
            }

            public string FilePath { get { return filePath; } }

            public string FileName { get { return Path.GetFileName(filePath); } }

            public string Directory { get { return Path.GetDirectoryName(filePath); } }

            public bool IsOpened { get; private set; }
        }

        public OpenOnlineDialog(List<string> alreadyOpened)
        {
            InitializeComponent();

            this.selectedFiles = new List<string>();

            var activeFiles = ActiveLogFiles.GetActiveFiles().ToList();

            onlineFilesListView.ItemsSource = activeFiles.Select((fname) =>
                {
                    // Contains compares whole path strings exactly, so the same file written with
                    // different case or separators is not marked as opened.
                    return new OnlineLogFile(fname, alreadyOpened.Contains(fname));
                }).ToArray();
            onlineFilesListView.Focus();
        }


        public List<string> SelectedFiles { get { return this.selectedFiles; } }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.selectedFiles = onlineFilesListView.SelectedItems.Cast<OnlineLogFile>().Select(it => it.FilePath).ToList();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ListViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var file = onlineFilesListView.SelectedValue as OnlineLogFile;
            if (file != null)
            {
                // Adds to the list rather than replacing it. Until OK runs, this is still the
                // empty list from the constructor.
                this.selectedFiles.Add(file.FilePath);
                this.DialogResult = true;
                this.Close();
            }
        }


        void GridViewColumnHeaderClickedHandler(object sender,
                                               RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked =
                  e.OriginalSource as GridViewColumnHeader;

            if (headerClicked != null)
            {
                // Clear the arrow from the previously sorted column before marking the new one.
                if (_lastHeaderClicked != null)
                    _lastHeaderClicked.Column.HeaderTemplate = null;

                ListSortDirection direction;
                if (headerClicked != _lastHeaderClicked)
                    direction = ListSortDirection.Ascending;
                else
                {
                    if (_lastDirection == ListSortDirection.Ascending)
                        direction = ListSortDirection.Descending;
                    else
                        direction = ListSortDirection.Ascending;

                }
                // Each sortable column needs a DisplayMemberBinding that is a Binding; its path
                // names the OnlineLogFile property to sort by.
                System.Windows.Data.Binding b = (Binding)headerClicked.Column.DisplayMemberBinding;
                string header = b.Path.Path;
                Sort(header, direction);

                if (direction == ListSortDirection.Ascending)
                    headerClicked.Column.HeaderTemplate = this.Resources["HeaderTemplateArrowUp"] as DataTemplate;

                else
                    headerClicked.Column.HeaderTemplate = this.Resources["HeaderTemplateArrowDown"] as DataTemplate;

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }

        private void Sort(string sortBy, ListSortDirection direction)
        {
            // Clearing first keeps a single sort key, so only the latest header decides the order.
            onlineFilesListView.Items.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            onlineFilesListView.Items.SortDescriptions.Add(sd);
            onlineFilesListView.Items.Refresh();
        }
    }
}
