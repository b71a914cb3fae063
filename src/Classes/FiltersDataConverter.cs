using Rendario.Infra.LogReader;
using Rendario.Infra.LogViewer.Controls;

namespace Rendario.Infra.LogViewer.Classes
{
    public static class FiltersDataConverter
    {
        /// <summary>
        /// Loads one message text filter into the text editor: an Exclude or Formatted filter into
        /// the exclude box, any other into the include box.
        /// </summary>
        public static void Load(MessageTextFilterControl.FilterData target, MessageTextFilter source)
        {
            bool exclude = source.Type == FilterType.Exclude || source.Type == FilterType.Formatted;
            target.Clear();
            target.CaseSensitive = source.CaseSensitive;
            target.UseRegex = source.UseRegex;
            target.IsIncludeFilter = !exclude;
            target.IsExcludeFilter = exclude;
            if (exclude)
            {
                target.PatternExclude = source.Pattern;
            }
            else
            {
                target.Pattern = source.Pattern;
            }
        }
    }
}
