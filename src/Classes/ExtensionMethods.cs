using Rendario.Infra.LogViewer.Controls.Timeline;
using System.Windows.Controls;

namespace Rendario.Infra.LogViewer.Classes
{
	/// <summary>
	/// Some extension methods.
	/// </summary>
	public static class ExtensionMethods
	{
		/// <summary>
		/// Add a timeline, taking into account that the data control is the last item in the panel.
		/// </summary>
		/// <param name="panel">The panel to insert into.</param>
		/// <param name="control">The control to insert.</param>
		public static void AddTimeline(this StackPanel panel, TimeLineControl control)
		{
			// Inserts just before the final child so the data control stays last; an empty panel
			// throws since the index is -1.
			panel.Children.Insert(panel.Children.Count - 1, control);
		}

	}
}
