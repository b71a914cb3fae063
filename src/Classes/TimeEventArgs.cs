/*
 * Three event-argument types carry event data. The first holds a time range, a current time, a
 * filter-update flag and an index. The second holds only a filter-update flag, and the third holds
 * a list of VirtualLogFile objects. Each constructor assigns its arguments to public settable
 * properties, so handlers can read or replace them.
 */
using System;

namespace Rendario.Infra.LogViewer.Classes
{
    public class TimeEventArgs : EventArgs
    {
        public DateTime Beginning
        {
            get;
            set;
        }
        public DateTime End
        {
            get;
            set;
        }
        public DateTime Current
        {
            get;
            set;
        }

        public Boolean UpdateFilters
        {
            get;
            set;
        }
        public int Index
        {
            get;
            set;
        }

        public TimeEventArgs(DateTime beginning, DateTime end, DateTime current, Boolean updateFilters, int index)
        {
            this.Beginning = beginning;
            this.End = end;
            this.Current = current;
            this.UpdateFilters = updateFilters;
            this.Index = index;
        }
    }
    public class BoolEventArgs : EventArgs
    {
        public Boolean UpdateFilters
        {
            get;
            set;
        }

        public BoolEventArgs(Boolean updateFilters)
        {
            this.UpdateFilters = updateFilters;
        }
    }
    public class LogFileEventArgs : EventArgs
    {
        public System.Collections.Generic.List<VirtualLogFile> LogFiles
        {
            get;
            set;
        }

        /// <summary>
        /// The list reference is stored as given rather than copied, so the raiser and every
        /// handler share and see the same list object.
        /// </summary>
        public LogFileEventArgs(System.Collections.Generic.List<VirtualLogFile> files)
        {
            this.LogFiles = files;
        }

    }
}
