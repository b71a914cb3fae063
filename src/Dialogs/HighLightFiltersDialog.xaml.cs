/*
 * Binds the list box to the rule collection and edits whichever rule is selected directly, with no
 * working copy. RulesSelectionChanged stores that rule in the rule field and sets the colour combo
 * and the check boxes from its filters. The click handlers then write each change straight into
 * that rule's FiltersSet. The severity and process check boxes are built once in the constructor,
 * each carrying its id in Tag. Nothing is undone on close, so every edit is already in the
 * collection when the window shuts.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Rendario.Infra.LogViewer.Classes;

namespace Rendario.Infra.LogViewer.Dialogs
{
    /// <summary>
    /// Edits the highlight rules in place: adds and removes rules and sets, for the selected one,
    /// its name, active flag, colour, message text, severities and process ids.
    /// </summary>
    public partial class HighLightFiltersDialog : Window
    {
        private readonly HighLightFilterCollection filters;
        /// <summary>
        /// The selected rule, or null when nothing is selected. ColorSelectionChanged and
        /// RemoveClick check it for null before use.
        /// </summary>
        private HighLightFilter rule;

        public HighLightFiltersDialog(HighLightFilterCollection filters, LogReaderDataProvider provider)
        {
            InitializeComponent();

            this.filters = filters;
            rulesListBox.ItemsSource = filters;
            colorComboBox.ItemsSource = MyBrushConverter.BrushesList;

            // Each entry's Value becomes the box text and its Key the id kept in Tag, which
            // SeverityClick uses to index the rule's severity masks.
            foreach (var severity in LogReaderDataProvider.LoggingSeverityNames)
            {
                severitiesPanel.Children.Add(CreateCheckBox(severity.Value, severity.Key, SeverityClick));
            }

            // The processes of the open files and those the rules already name, so each can be
            // unchecked.
            var processIDs = provider.AllProcessThreadIDs.Select(p => p.Item1)
                .Concat(filters.SelectMany(f => f.FiltersSet.PidTidFilter.ProcessIDs))
                .Distinct()
                .OrderBy(pid => pid);
            // Distinct and sorted, so every pid gets exactly one box, in ascending order; for
            // example, pid 10 from an open file and from a rule still gives one box.
            foreach (uint pid in processIDs)
            {
                processesPanel.Children.Add(CreateCheckBox(pid.ToString(), pid, ProcessClick));
            }

            // Moving the selection from nothing to index 0 raises RulesSelectionChanged, which
            // loads the first rule into the panel. An empty collection leaves nothing selected.
            rulesListBox.SelectedIndex = filters.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// Tag holds the id boxed as a uint, and the handlers unbox it with (uint), so it must stay
        /// that type.
        /// </summary>
        private static CheckBox CreateCheckBox(string content, uint id, RoutedEventHandler click)
        {
            var checkBox = new CheckBox { Content = content, Tag = id, Margin = new Thickness(2) };
            checkBox.Click += click;
            return checkBox;
        }

        /// <summary>
        /// Shows the selected rule; the severity and process boxes are set from its filters.
        /// </summary>
        private void RulesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            rule = rulesListBox.SelectedItem as HighLightFilter;
            rulePanel.DataContext = rule;
            rulePanel.IsEnabled = rule != null;
            if (rule == null)
            {
                return;
            }

            // Finds the list brush whose converted name equals the rule's colour string, or null
            // if none does. Setting SelectedItem raises ColorSelectionChanged, which writes back
            // the same value or, on null, writes nothing.
            colorComboBox.SelectedItem = MyBrushConverter.BrushesList.FirstOrDefault(b => MyBrushConverter.Convert(b) == rule.Color);
            foreach (CheckBox checkBox in severitiesPanel.Children)
            {
                // A box shows checked when the severity's mask has any category bit. A partial
                // mask also shows checked, and a click then turns it into all categories or none.
                checkBox.IsChecked = rule.FiltersSet.SeverityCategoryFilter[(uint)checkBox.Tag] != 0;
            }
            foreach (CheckBox checkBox in processesPanel.Children)
            {
                checkBox.IsChecked = rule.FiltersSet.PidTidFilter.ProcessIDs.Contains((uint)checkBox.Tag);
            }
        }

        private void ColorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection gives null here and leaves the rule's colour untouched.
            var brush = colorComboBox.SelectedItem as SolidColorBrush;
            if (rule != null && brush != null)
            {
                rule.Color = MyBrushConverter.Convert(brush);
            }
        }

        /// <summary>
        /// A checked severity matches every category; an unchecked one none.
        /// </summary>
        private void SeverityClick(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            rule.FiltersSet.SeverityCategoryFilter[(uint)checkBox.Tag] =
                checkBox.IsChecked == true ? LogReaderDataProvider.LoggingAllCategoriesMask : 0;
        }

        private void ProcessClick(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            if (checkBox.IsChecked == true)
            {
                rule.FiltersSet.PidTidFilter.ProcessIDs.Add((uint)checkBox.Tag);
            }
            else
            {
                rule.FiltersSet.PidTidFilter.ProcessIDs.Remove((uint)checkBox.Tag);
            }
        }

        private void AddClick(object sender, RoutedEventArgs e)
        {
            // The number is the count plus one, so names can repeat: with two rules, removing one
            // and adding gives "Rule 2" again. Selecting the new rule loads it into the panel.
            var newRule = new HighLightFilter { Name = "Rule " + (filters.Count + 1), IsActive = true, Color = "Yellow" };
            filters.Add(newRule);
            rulesListBox.SelectedItem = newRule;
        }

        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            if (rule != null)
            {
                filters.Remove(rule);
            }
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            // There is nothing to revert, since every change was written into the rules as it was
            // made.
            Close();
        }
    }
}
