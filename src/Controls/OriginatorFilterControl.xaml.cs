/*
 * Shows originators as a check-box list backed by the OriginatorsCollection inside a FilterData,
 * with include/exclude radio buttons bound two-way to that FilterData. An item named "All" is kept
 * in step with the others: checking or unchecking it sets every other item, and changing another
 * item so it differs from All makes All indeterminate. Pressing Space reverts every selected row
 * through RevertState, while a flag keeps the check-box handler from reacting during that pass.
 */
using Rendario.Infra.LogViewer.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Rendario.Infra.LogViewer.Controls
{
    public partial class OriginatorFilterControl : UserControl
    {
        bool isFilterTypeVisible;
        private FilterData wrapper;
        /// <summary>
        /// Set only while ListViewPreviewKeyDown reverts item states; it tells CheckBox_Checked to
        /// ignore the check-box events that this raises.
        /// </summary>
        private bool deffered;

        public OriginatorFilterControl()
        {
            this.InitializeComponent();

            this.wrapper = new FilterData();
            this.SetupBinding();

            // Starting at true makes the next assignment a real change, so the setter runs and
            // collapses grpFilterType; starting at false would leave the group visible.
            this.isFilterTypeVisible = true;
            this.IsFilterTypeVisible = false;
        }

        #region FilterData

        public class FilterData : FilterDataBase
        {
            private OriginatorsCollection originators;

            public FilterData()
            {
                this.originators = new OriginatorsCollection();
            }

            public void Clear()
            {
                this.originators.SelectedItems = null;
            }

            public OriginatorsCollection Originators
            {
                get
                {
                    return this.originators;
                }
            }
        }

        #endregion FilterData


        #region Properties

        public FilterData Filter => this.wrapper;

        /// <summary>
        /// Fills the list of originators.
        /// </summary>
        public void InitializeView(HashSet<string> originators)
        {
            this.wrapper.Originators.Initialize(originators);
        }

        /// <summary>
        /// Fills the list of originators from several sets.
        /// </summary>
        public void InitializeView(IEnumerable<Tuple<IEnumerable<string>, IEnumerable<string>>> originatorsSets)
        {
            this.wrapper.Originators.Initialize(originatorsSets);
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

            this.originatorsView.ItemsSource = this.wrapper.Originators.BindingSource;
        }

        private void ListViewPreviewKeyDown(object sender, KeyEventArgs e)
        {
            ListView listView = sender as ListView;

            if (e.Key == Key.Space && listView != null)
            {
                // Marking the key handled keeps Space from also reaching the list's own key
                // handling.
                e.Handled = true;
                var selectedOriginators = listView.SelectedItems;

                if (selectedOriginators != null && selectedOriginators.Count > 0)
                {
                    // DeferRefresh holds the list refresh until every selected item has been
                    // reverted, and the flag stops CheckBox_Checked from applying the All logic to
                    // each of them.
                    using (listView.Items.DeferRefresh())
                    {
                        this.deffered = true;
                        this.wrapper.Originators.RevertState(selectedOriginators);
                        this.deffered = false;
                    }
                }
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The casts here assume the sender is a CheckBox whose DataContext is an
            // OriginatorItem.
            var checkBox = (CheckBox)sender;
            if (!this.deffered)
            {
                // An indeterminate All (null IsChecked) is not spread to the other items.
                if (checkBox.IsChecked != null && ((OriginatorsCollection.OriginatorItem)checkBox.DataContext).Originator == "All")
                {
                    var check = checkBox.IsChecked.Value;
                    foreach (var item in this.originatorsView.Items.Cast<OriginatorsCollection.OriginatorItem>().Where(x => x.Originator != "All"))
                    {
                        item.State = check;
                    }
                }
                else
                {
                    if (((OriginatorsCollection.OriginatorItem)checkBox.DataContext).Originator != "All")
                    {
                        // Example: with All checked, unchecking one originator gives false !=
                        // true, so All turns indeterminate; while All is indeterminate, any item
                        // change leaves it so. First expects an item named All in the list and
                        // throws if there is none.
                        if (checkBox.IsChecked != this.originatorsView.ItemsSource.Cast<OriginatorsCollection.OriginatorItem>().First(x => x.Originator == "All").State)
                        {
                            this.originatorsView.ItemsSource.Cast<OriginatorsCollection.OriginatorItem>().First(x => x.Originator == "All").State = null;
                        }
                    }
                }
            }
        }
    }
}
