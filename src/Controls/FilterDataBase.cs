using System.ComponentModel;
using System.Windows;

namespace Rendario.Infra.LogViewer.Controls
{
    /// <summary>
    /// What the filter editors bind to: whether the edited filter includes or excludes. In the
    /// text editor both may be set together.
    /// </summary>
    public class FilterDataBase : INotifyPropertyChanged
    {
        private static readonly PropertyChangedEventArgs includeEventArg = new PropertyChangedEventArgs(nameof(IsIncludeFilter));
        private static readonly PropertyChangedEventArgs excludeEventArg = new PropertyChangedEventArgs(nameof(IsExcludeFilter));

        private bool isIncludeFilter = true;
        private bool isExcludeFilter;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsIncludeFilter
        {
            get { return this.isIncludeFilter; }
            set
            {
                if (this.isIncludeFilter != value)
                {
                    this.isIncludeFilter = value;
                    NotifyPropertyChanged(includeEventArg);
                }
            }
        }

        public bool IsExcludeFilter
        {
            get { return this.isExcludeFilter; }
            set
            {
                if (this.isExcludeFilter != value)
                {
                    this.isExcludeFilter = value;
                    NotifyPropertyChanged(excludeEventArg);
                }
            }
        }

        protected void NotifyPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// A control property and the path of the FilterDataBase member it is bound to.
    /// </summary>
    public class UIBindingData
    {
        public UIBindingData(FrameworkElement target, DependencyProperty property, string path)
        {
            Target = target;
            Property = property;
            Path = path;
        }

        public FrameworkElement Target { get; private set; }
        public DependencyProperty Property { get; private set; }
        public string Path { get; private set; }
    }
}
