using System;
using System.Windows;

namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// Date ranges for the timeline, held in dependency properties so the timeline controls can
    /// bind to them.
    /// </summary>
    public class TimelineDates : DependencyObject
    {
        public TimelineDates()
        {
            // Start is set to the largest date and end to the smallest, an empty range, so the
            // first real message time narrows both through min/max comparison.
            TimelineStart = DateTime.MaxValue;
            TimelineEnd = DateTime.MinValue;
        }

        // Using a DependencyProperty as the backing store for TimelineStart.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TimelineStartProperty =
            DependencyProperty.Register("TimelineStart", typeof(DateTime), typeof(TimelineDates), 
                                        new UIPropertyMetadata(DateTime.MinValue));

        public DateTime TimelineStart
        {
            get { return (DateTime)GetValue(TimelineStartProperty); }
            set { SetValue(TimelineStartProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TimelineEnd.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TimelineEndProperty =
            DependencyProperty.Register("TimelineEnd", typeof(DateTime), typeof(TimelineDates),
                                        new UIPropertyMetadata(DateTime.MinValue));

        public DateTime TimelineEnd
        {
            get { return (DateTime)GetValue(TimelineEndProperty); }
            set { SetValue(TimelineEndProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SliderStart.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SliderStartProperty =
            DependencyProperty.Register("SliderStart", typeof(DateTime), typeof(TimelineDates),
                                        new UIPropertyMetadata(DateTime.MinValue));

        public DateTime SliderStart
        {
            get { return (DateTime)GetValue(SliderStartProperty); }
            set { SetValue(SliderStartProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SliderEnd.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SliderEndProperty =
            DependencyProperty.Register("SliderEnd", typeof(DateTime), typeof(TimelineDates),
                                        new UIPropertyMetadata(DateTime.MinValue));

        public DateTime SliderEnd
        {
            get { return (DateTime)GetValue(SliderEndProperty); }
            set { SetValue(SliderEndProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SliderCurrent.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SliderCurrentProperty =
            DependencyProperty.Register("SliderCurrent", typeof(DateTime), typeof(TimelineDates),
                                        new UIPropertyMetadata(DateTime.MinValue));

        public DateTime SliderCurrent
        {
            get { return (DateTime)GetValue(SliderCurrentProperty); }
            set { SetValue(SliderCurrentProperty, value); }
        }

        // Using a DependencyProperty as the backing store for FirstFileStart.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FirstFileStartProperty =
            DependencyProperty.Register("FirstFileStart", typeof(DateTime), typeof(TimelineDates),
                                        new UIPropertyMetadata(DateTime.MinValue));

        public DateTime FirstFileStart
        {
            get { return (DateTime)GetValue(FirstFileStartProperty); }
            set { SetValue(FirstFileStartProperty, value); }
        }

        // Using a DependencyProperty as the backing store for LastFileEnd.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LastFileEndProperty =
            DependencyProperty.Register("LastFileEnd", typeof(DateTime), typeof(TimelineDates),
                                        new UIPropertyMetadata(DateTime.MinValue));

        public DateTime LastFileEnd
        {
            get { return (DateTime)GetValue(LastFileEndProperty); }
            set { SetValue(LastFileEndProperty, value); }
        }

    }
}
