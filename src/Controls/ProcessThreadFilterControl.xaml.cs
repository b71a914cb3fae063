/*
 * Lets the user pick processes and threads for a filter, using a process list and a thread list
 * backed by a ProcessIDsCollection and a ThreadIDsCollection inside one FilterData.
 * Include/exclude radio buttons are bound two-way to the same FilterData. Selecting rows in the
 * process list narrows the thread list to threads of those processes, through a filter on the
 * thread collection's default view. Clearing the selection or selecting every process shows all
 * threads again. Space on either list reverts the state of the selected rows, and InitializeView
 * fills processes, then threads, then asks the process collection to update its thread items.
 */
using Rendario.Infra.LogViewer.Classes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Rendario.Infra.LogViewer.Controls
{
    public partial class ProcessThreadFilterControl : UserControl
    {
        bool isFilterTypeVisible;
        private FilterData wrapper;
        /// <summary>
        /// Default view of the thread BindingSource; the thread ListView displays this same view,
        /// so setting its Filter narrows what that list shows.
        /// </summary>
        private ICollectionView threadIDsCollectionView;

        public ProcessThreadFilterControl()
        {
            this.InitializeComponent();

            this.wrapper = new FilterData();
            this.SetupBinding();

            // Starting at true makes the next assignment a real change, so the setter runs and
            // collapses grpFilterType.
            this.isFilterTypeVisible = true;
            this.IsFilterTypeVisible = false;
        }

        #region FilterData

        public class FilterData : FilterDataBase
        {
            ThreadIDsCollection threadIDs;
            ProcessIDsCollection processIDs;

            public FilterData()
            {
                // Threads are created first because the process collection takes them in its
                // constructor.
                this.threadIDs = new ThreadIDsCollection();
                this.processIDs = new ProcessIDsCollection(this.threadIDs);
            }

            public void Clear()
            {
                this.processIDs.SelectedItems = null;
                this.threadIDs.SelectedItems = null;
            }

            public ProcessIDsCollection ProcessIDs
            {
                get
                {
                    return this.processIDs;
                }
            }

            public ThreadIDsCollection ThreadIDs
            {
                get
                {
                    return this.threadIDs;
                }
            }
        }

        #endregion FilterData


        #region Properties

        public FilterData Filter => this.wrapper;

        /// <summary>
        /// Fills the lists of processes and threads.
        /// </summary>
        public void InitializeView(HashSet<uint> processIDs, HashSet<Tuple<uint, uint>> processThreadIDs)
        {
            this.wrapper.ProcessIDs.Initialize(processIDs);
            this.wrapper.ThreadIDs.Initialize(processThreadIDs);
            // Runs last because it needs both collections already filled.
            this.wrapper.ProcessIDs.UpdateThreadItems();
        }

        /// <summary>
        /// Fills the lists of processes and threads from several sets.
        /// </summary>
        public void InitializeView(IEnumerable<Tuple<IEnumerable<uint>, IEnumerable<uint>>> processIDsSets, IEnumerable<Tuple<IEnumerable<Tuple<uint, uint>>, IEnumerable<Tuple<uint, uint>>>> processThreadIDsSets)
        {
            this.wrapper.ProcessIDs.Initialize(processIDsSets);
            this.wrapper.ThreadIDs.Initialize(processThreadIDsSets);
            this.wrapper.ProcessIDs.UpdateThreadItems();
        }

        public void UpdateView()
        {
            // When rows were selected, clearing the selection raises SelectionChanged, whose
            // handler removes the thread filter so that every thread shows again.
            this.processIDsView.SelectedIndex = -1;
        }

        public bool IsFilterTypeVisible
        {
            get { return this.isFilterTypeVisible; }
            set
            {
                if (this.isFilterTypeVisible != value)
                {
                    this.isFilterTypeVisible = value;

                    this.grpFilterType.Visibility = this.isFilterTypeVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        #endregion

        private void SetupBinding()
        {
            var controlAndProperties = new UIBindingData[] {
                new UIBindingData(this.rbInclude, RadioButton.IsCheckedProperty, "IsIncludeFilter"),
                new UIBindingData(this.rbExclude, RadioButton.IsCheckedProperty, "IsExcludeFilter"),
            };

            foreach (var controlAndProperty in controlAndProperties)
            {
                Binding binding = new Binding(controlAndProperty.Path);
                binding.Mode = BindingMode.TwoWay;
                binding.Source = this.wrapper;

                controlAndProperty.Target.SetBinding(controlAndProperty.Property, binding);
            }

            this.processIDsView.ItemsSource = this.wrapper.ProcessIDs.BindingSource;

            // A Binding to "." makes the thread list's ItemsSource the BindingSource object
            // itself.
            Binding threadBinding = new Binding(".");
            threadBinding.Source = this.wrapper.ThreadIDs.BindingSource;

            this.threadIDsView.SetBinding(ListView.ItemsSourceProperty, threadBinding);
            // Stored only at the end; the null check in ProcessesViewSelectionChanged covers
            // selection events that arrive before this.
            this.threadIDsCollectionView = CollectionViewSource.GetDefaultView(this.wrapper.ThreadIDs.BindingSource);
        }

        private void ThreadsListViewPreviewKeyDown(object sender, KeyEventArgs e)
        {
            ListView listView = sender as ListView;

            if (e.Key == Key.Space && listView != null)
            {
                e.Handled = true;
                var selectedThreads = listView.SelectedItems;

                if (selectedThreads != null && selectedThreads.Count > 0)
                {
                    // DeferRefresh holds the list refresh until every selected thread has been
                    // reverted, so the view refreshes once.
                    using (listView.Items.DeferRefresh())
                    {
                        this.wrapper.ThreadIDs.RevertState(selectedThreads);
                    }
                }
            }
        }

        /// <summary>
        /// Shows in the thread list only threads of the selected processes; with nothing selected,
        /// or every process selected, all threads are shown.
        /// </summary>
        private void ProcessesViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.threadIDsCollectionView != null)
            {
                var selectedProcesses = this.processIDsView.SelectedItems;

                if (selectedProcesses != null && selectedProcesses.Count > 0)
                {
                    // Duplicate IDs collapse in the set. Example: with processes 10, 20 and 30
                    // listed and 10 and 30 selected, pids is {10, 30} and only their threads pass;
                    // selecting all three is the same as no filter, so Filter is cleared instead.
                    var pids = new HashSet<uint>(selectedProcesses.Cast<ProcessIDsCollection.ProcessItem>().Select(item => item.ProcessID));

                    if (pids.Count == 0 || pids.Count == this.wrapper.ProcessIDs.BindingSource.Count)
                    {
                        this.threadIDsCollectionView.Filter = null;
                    }
                    else
                    {
                        // The lambda captures this call's pids set. Assigning Filter makes the
                        // view test every item against it, and any item that is not a ThreadItem
                        // is hidden.
                        this.threadIDsCollectionView.Filter = obj =>
                        {
                            var thread = obj as ThreadIDsCollection.ThreadItem;
                            return thread != null && pids.Contains(thread.ProcessID);
                        };
                    }
                }
                else
                {
                    this.threadIDsCollectionView.Filter = null;
                }
            }
        }

        private void ProcessesListViewPreviewKeyDown(object sender, KeyEventArgs e)
        {
            ListView listView = sender as ListView;

            if (e.Key == Key.Space && listView != null)
            {
                e.Handled = true;
                var selectedProcesses = listView.SelectedItems;

                if (selectedProcesses != null && selectedProcesses.Count > 0)
                {
                    // Same deferral as the thread list: one refresh after all selected processes
                    // have been reverted.
                    using (listView.Items.DeferRefresh())
                    {
                        this.wrapper.ProcessIDs.RevertState(selectedProcesses);
                    }
                }
            }
        }
    }
}
