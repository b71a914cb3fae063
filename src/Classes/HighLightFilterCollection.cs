using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using Rendario.Infra.LogReader;

namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// One highlight rule: the messages it matches are shown on the background named by Color.
    /// </summary>
    public class HighLightFilter : INotifyPropertyChanged
    {
        private string name;
        private bool isActive;
        private string color;

        public HighLightFilter()
        {
            FiltersSet = new FiltersSet(false, true);
            MessageFilter = new MessageTextFilter(string.Empty, false, false, FilterType.Include);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get { return name; } set { Set(ref name, value, nameof(Name)); } }
        public bool IsActive { get { return isActive; } set { Set(ref isActive, value, nameof(IsActive)); } }

        /// <summary>
        /// The name of the background brush, as MyBrushConverter.Convert gives it.
        /// </summary>
        public string Color { get { return color; } set { Set(ref color, value, nameof(Color)); } }

        /// <summary>
        /// The severities (SeverityCategoryFilter masks) and the process ids (Include
        /// ProcessThreadFilter) the rule matches.
        /// </summary>
        public FiltersSet FiltersSet { get; private set; }
        public MessageTextFilter MessageFilter { get; private set; }

        /// <summary>
        /// True when the rule is active and its severity, process and text criteria all accept the
        /// message.
        /// </summary>
        public bool Matches(LogMessage message)
        {
            return isActive
                && FiltersSet.SeverityCategoryFilter.Matches(message)
                && FiltersSet.PidTidFilter.Matches(message)
                && MessageFilter.Matches(message);
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// The highlight rules in their order; the first active rule a message matches gives its row
    /// style.
    /// </summary>
    public class HighLightFilterCollection : ObservableCollection<HighLightFilter>
    {
        private readonly Style baseStyle;
        private List<HighLightFilter> activeFilters = new List<HighLightFilter>();
        /// <summary>
        /// Row styles by colour name, made on first use; they depend only on the base style.
        /// </summary>
        private Dictionary<string, Style> styles;

        public HighLightFilterCollection(Style baseStyle)
            : this(new List<HighLightFilter>(), baseStyle)
        {
        }

        public HighLightFilterCollection(List<HighLightFilter> rules, Style baseStyle)
            : base(rules)
        {
            this.baseStyle = baseStyle;
            UpdateActiveFilters();
        }

        public bool HasActiveFilters { get { return activeFilters.Count > 0; } }

        /// <summary>
        /// Takes the rules' current active flags; call it after editing the rules.
        /// </summary>
        public void UpdateActiveFilters()
        {
            activeFilters = this.Where(f => f.IsActive).ToList();
        }

        /// <summary>
        /// The style of the first active rule the message matches (the base style with that rule's
        /// background), or null.
        /// </summary>
        public Style TestFilters(LogMessage message)
        {
            var rule = activeFilters.FirstOrDefault(f => f.Matches(message));
            if (rule == null)
            {
                return null;
            }

            if (styles == null)
            {
                styles = new Dictionary<string, Style>();
            }

            Style style;
            if (!styles.TryGetValue(rule.Color, out style))
            {
                style = new Style(baseStyle.TargetType, baseStyle);
                style.Setters.Add(new Setter(Control.BackgroundProperty, MyBrushConverter.ConvertBack(rule.Color)));
                styles[rule.Color] = style;
            }
            return style;
        }

        /// <summary>
        /// The rules as a JSON string for the settings. Takes any sequence of rules (the
        /// collection itself at its call sites), which keeps it free of WPF types.
        /// </summary>
        public static string Serialize(IEnumerable<HighLightFilter> filters)
        {
            return JsonSerializer.Serialize(filters.Select(f => new StoredRule
            {
                Name = f.Name,
                IsActive = f.IsActive,
                Color = f.Color,
                Pattern = f.MessageFilter.Pattern,
                CaseSensitive = f.MessageFilter.CaseSensitive,
                UseRegex = f.MessageFilter.UseRegex,
                Masks = f.FiltersSet.SeverityCategoryFilter.Masks,
                ProcessIDs = f.FiltersSet.PidTidFilter.ProcessIDs.ToArray()
            }).ToList());
        }

        /// <summary>
        /// The rules of a Serialize string; null for the text "null", an exception for text that
        /// is not such a string.
        /// </summary>
        public static List<HighLightFilter> Deserialize(string json)
        {
            return JsonSerializer.Deserialize<List<StoredRule>>(json)?.Select(s =>
            {
                var rule = new HighLightFilter { Name = s.Name, IsActive = s.IsActive, Color = s.Color };
                rule.MessageFilter.Pattern = s.Pattern;
                rule.MessageFilter.CaseSensitive = s.CaseSensitive;
                rule.MessageFilter.UseRegex = s.UseRegex;
                foreach (var mask in s.Masks)
                {
                    rule.FiltersSet.SeverityCategoryFilter[mask.Key] = mask.Value;
                }
                rule.FiltersSet.PidTidFilter.ProcessIDs.UnionWith(s.ProcessIDs);
                return rule;
            }).ToList();
        }

        /// <summary>
        /// The stored form of a rule.
        /// </summary>
        private sealed class StoredRule
        {
            public string Name { get; set; }
            public bool IsActive { get; set; }
            public string Color { get; set; }
            public string Pattern { get; set; }
            public bool CaseSensitive { get; set; }
            public bool UseRegex { get; set; }
            public Dictionary<uint, uint> Masks { get; set; }
            public uint[] ProcessIDs { get; set; }
        }
    }
}
