using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Rendario.Infra.LogViewer.Controls
{
    /// <summary>
    /// The categories of one severity, which the caller chooses: the severity list of the base
    /// control is hidden and the category list takes its place.
    /// </summary>
    public class CategoryFilterControl : SeverityCategoryFilterControl
    {
        public CategoryFilterControl()
        {
            this.severitiesView.Visibility = Visibility.Collapsed;
            Grid.SetColumn(this.categoriesView, 0);
            Grid.SetColumnSpan(this.categoriesView, 2);
        }

        public void InitializeView(KeyValuePair<uint, string>[] categories)
        {
            this.Filter.Categories.Initialize(categories);
        }

        public void SetSeverityView(uint severityId)
        {
            this.Filter.Categories.SeverityId = severityId;
        }
    }
}
