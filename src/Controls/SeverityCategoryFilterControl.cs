/*
 * A WPF user control lets the user choose a severity and mark categories to build an include or
 * exclude filter, which it keeps in one FilterData instance. The constructor creates that
 * instance, binds the two radio buttons two-way to its IsIncludeFilter and IsExcludeFilter
 * properties, and shows its category collection's BindingSource in the categories list.
 * InitializeView must run before filtering: it adds an "All" severity with id 0 ahead of the
 * supplied severities and loads the categories. Selecting a severity or calling UpdateView pushes
 * the severity id into the category collection, and pressing Space reverts the state of the
 * selected categories.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Resources;
using System.IO.IsolatedStorage;

using Rendario.Infra.LogViewer.Classes;

namespace Rendario.Infra.LogViewer.Controls
{
    /// <summary>
    /// Interaction logic for SeverityCategoryFilterControl.xaml
    /// </summary>
    public partial class SeverityCategoryFilterControl : UserControl
    {
        #region Private Fields

        /// <summary>
        /// Severity list entry pairing an id with a display name; ToString returns the name, so a
        /// list that shows items by their string form displays the name.
        /// </summary>
        class SeverityItem
        {
            private uint severityId;
            private String name;

            public SeverityItem(UInt32 severityId, String name)
            {
                this.severityId = severityId;
                this.name = name;
            }

            public UInt32 SeverityId 
            {
                get { return this.severityId; }
            }

            public String Name
            {
                get { return this.name; }
            }

            public override string ToString()
            {
                return this.name;
            }
        }
        /// <summary>
        /// Backing flag for IsFilterTypeVisible; the setter touches grpFilterType only when this
        /// value actually changes.
        /// </summary>
        bool isFilterTypeVisible;
        FilterData wrapper;
        #endregion

        #region Constructor
        public SeverityCategoryFilterControl()
        {
            InitializeComponent();
            this.wrapper = new FilterData();
            SetupBinding();
            // The field is forced to true first so that assigning false through the property
            // counts as a change and really collapses grpFilterType; starting from the default
            // false, the setter would skip the update and leave the group visible.
            this.isFilterTypeVisible = true;
            this.IsFilterTypeVisible = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets filter.
        /// </summary>
        public FilterData Filter
        {
            // Returns the same FilterData instance the radio buttons and category list are bound
            // to, so callers read the live state the user has set.
            get { return this.wrapper; }
        }

        /// <summary>
        /// Initializes view with specified severities and categories.
        /// </summary>
        /// <param name="severities">Severities to use.</param>
        /// <param name="categories">Categories to use.</param>
        /// View must be initialized before any filtering possibility.
        public void InitializeView(KeyValuePair<UInt32, String>[] severities, KeyValuePair<UInt32, String>[] categories)
        {
            {
                // The "All" entry with id 0 always comes first, so UpdateView's selection of index
                // 0 picks it.
                SeverityItem item = new SeverityItem(0u, "All");
                this.severitiesView.Items.Add(item);
            }
            foreach (KeyValuePair<UInt32, String> p in severities)
            {
                SeverityItem item = new SeverityItem(p.Key, p.Value);
                this.severitiesView.Items.Add(item);
            }
            this.wrapper.Categories.Initialize(categories);
        }

        /// <summary>
        /// Gets or sets whether or not should be displayed on top of the control the type of filter that 
        /// will be created - include or exclude.
        /// </summary>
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

        public void UpdateView()
        {
            // Index 0 is the "All" item once InitializeView has run. The category collection's
            // SeverityId is written only when it differs from that item's id, so it ends up 0.
            this.severitiesView.SelectedIndex = 0;
            SeverityItem si = this.severitiesView.SelectedValue as SeverityItem;
            if (si != null && this.wrapper.Categories.SeverityId != si.SeverityId)
            {
                this.wrapper.Categories.SeverityId = si.SeverityId;
            }
        }

        #endregion

        #region Methods

        #region Private Methods
        void SetupBinding()
        {
            UIBindingData[] bindings = new UIBindingData[] { 
                new UIBindingData(this.rbInclude, RadioButton.IsCheckedProperty, "IsIncludeFilter"),
                new UIBindingData(this.rbExclude, RadioButton.IsCheckedProperty, "IsExcludeFilter")
            };

            foreach (UIBindingData d in bindings)
            {
                // The path names a property on the FilterData instance; TwoWay mode makes checking
                // a radio button write the value back into that instance.
                Binding binding = new Binding(d.Path);
                {
                    binding.Mode = BindingMode.TwoWay;
                    binding.Source = this.wrapper;
                }
                d.Target.SetBinding(d.Property, binding);
            }
            // The categories list shows the collection's BindingSource directly, so state changes
            // made through the collection appear in the list.
            categoriesView.ItemsSource = wrapper.Categories.BindingSource;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles Space key press and toggles category state.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        void CategoriesListViewPreviewKeyDown(object sender, KeyEventArgs e)
        {
            ListView lv = sender as ListView;
            if (e.Key == Key.Space && lv != null)
            {
                // Marking the key handled in this preview (tunnelling) handler keeps Space from
                // reaching the list's later key handling.
                e.Handled = true;
                IList items = lv.SelectedItems;
                if (items != null && items.Count > 0)
                {
                    // DeferRefresh holds the list view's refresh until the using block ends, so
                    // reverting several selected categories causes one refresh instead of one per
                    // item.
                    using (lv.Items.DeferRefresh())
                    {
                        this.wrapper.Categories.RevertState(items);
                    }
                }
            }
        }
        private void SeveritiesViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SeverityItem si = this.severitiesView.SelectedValue as SeverityItem;
            if (si != null)
            {
                // A cleared selection gives null here and leaves the current SeverityId unchanged.
                this.wrapper.Categories.SeverityId = si.SeverityId;
            }
        }

        #endregion

        #endregion

        #region FilterData
        /// <summary>
        /// Filter state built on FilterDataBase that owns the CategoriesCollection shown by the
        /// control; Clear only resets that collection's editable mask.
        /// </summary>
        public class FilterData : FilterDataBase
        {
            Classes.CategoriesCollection categories;

            public FilterData()
            {
                this.categories = new Classes.CategoriesCollection();
            }

            public void Clear()
            {
                this.categories.ClearEditableMask();
            }

            public Rendario.Infra.LogViewer.Classes.CategoriesCollection Categories
            {
                get { return this.categories; }
            }
        }
        #endregion
    }
}
