using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Rendario.Infra.LogViewer.Classes;

namespace Rendario.Infra.LogViewer.Dialogs
{
    /// <summary>
    /// Edit > Options: which columns are visible (edited in the list itself) and the refresh
    /// frequency in seconds.
    /// </summary>
    public partial class ColumnSettingDialog : Window
    {
        private readonly LogHeaderList headers;
        private readonly List<bool> visibleBefore;

        public ColumnSettingDialog(LogHeaderList headers, uint refreshFrequency)
        {
            InitializeComponent();

            this.headers = headers;
            visibleBefore = headers.Select(h => h.IsVisible).ToList();
            logHeaderListView.ItemsSource = headers;
            RefreshFrequency = refreshFrequency;
            tbRefreshFrequency.Text = refreshFrequency.ToString();
        }

        /// <summary>
        /// The frequency entered; 0 when the text is not a whole number of seconds.
        /// </summary>
        public uint RefreshFrequency { get; private set; }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            uint frequency;
            RefreshFrequency = uint.TryParse(tbRefreshFrequency.Text, out frequency) ? frequency : 0;
            DialogResult = true;
        }

        /// <summary>
        /// Without OK the columns get back their visibility.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (DialogResult != true)
            {
                for (int i = 0; i < visibleBefore.Count; i++)
                {
                    headers[i].IsVisible = visibleBefore[i];
                }
            }
        }
    }
}
