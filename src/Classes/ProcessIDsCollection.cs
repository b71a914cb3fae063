/*
 * Keeps the bindable list of process IDs for a filter, each with a three-way state: true is
 * selected, false is unselected and null is mixed. Initialize fills the list sorted by ID, either
 * with every ID unselected or by merging pairs of unselected and selected ID sets. When a
 * ProcessItem's State is assigned, it raises PropertyChanged and, through the parent's
 * PidStateUpdated, enables or disables the matching threads in the shared ThreadIDsCollection.
 * Initialize writes states without going through that path, so UpdateThreadItems is how current
 * process states reach the thread list after a rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Rendario.Infra.LogViewer.Classes
{
    public class ProcessIDsCollection : IReverseItemsState
    {
        /// <summary>
        /// One process row; a null state means mixed, and the owning collection hears about every
        /// State assignment.
        /// </summary>
        internal class ProcessItem : INotifyPropertyChanged
        {
            /// <summary>
            /// The constructor writes the fields directly, so no PropertyChanged or thread update
            /// happens here; pidName caches the decimal text of the ID once.
            /// </summary>
            public ProcessItem(uint processID, bool? st, ProcessIDsCollection parent)
            {
                pid = processID;
                pidName = pid.ToString();
                state = st;
                this.parent = parent;
            }

            public uint ProcessID
            {
                get { return pid; }
            }

            public string PidName
            {
                get { return pidName; }
            }

            private readonly uint pid;
            private readonly string pidName;

            /// <summary>
            /// Merges another set's view of this process: a matching value keeps the state and a
            /// differing one turns it null (mixed), and once null it stays null. E.g. false then
            /// UpdateState(true) gives null, and a later UpdateState(false) leaves null. Writes the
            /// field, so nothing is notified.
            /// </summary>
            public void UpdateState(bool st)
            {
                if (state.HasValue)
                {
                    if (state.Value != st)
                    {
                        state = mixedState;
                    }
                }
            }


            public bool HasSelectedState { get { return state.HasValue && state.Value; } }
            /// <summary>
            /// A mixed row counts as both selected-or-mixed and unselected-or-mixed.
            /// </summary>
            public bool HasSelectedOrMixedState { get { return (state.HasValue && state.Value) || (!state.HasValue); } }

            public bool HasUnselectedState { get { return state.HasValue && !state.Value; } }
            public bool HasUnselectedOrMixedState { get { return (state.HasValue && !state.Value) || (!state.HasValue); } }

            private bool? state;
            private ProcessIDsCollection parent;

            /// <summary>
            /// Every assignment notifies, even when the value is unchanged, and then hands the new
            /// state to the parent so threads of this process are enabled or disabled.
            /// </summary>
            public bool? State
            {
                get => state;
                set
                {
                    state = value;
                    NotifyPropertyChanged();
                    parent.PidStateUpdated(pid, state);

                }
            }
            private static readonly PropertyChangedEventArgs eventArg = new PropertyChangedEventArgs("State");
            /// <summary>
            /// Named null that stands for the mixed state.
            /// </summary>
            private static readonly bool? mixedState = null;

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged()
            {
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, eventArg);
            }
        }

        public ProcessIDsCollection(ThreadIDsCollection tids)
        {
            processIDsItems = new ObservableCollection<ProcessItem>();
            tidsCollection = tids;
        }

        public ICollection BindingSource { get => processIDsItems; }

        private ObservableCollection<ProcessItem> processIDsItems;
        private ThreadIDsCollection tidsCollection;

        /// <summary>
        /// Rebuilds the list from a plain set, IDs ascending and all unselected; the thread list is
        /// not updated here, UpdateThreadItems does that.
        /// </summary>
        public void Initialize(HashSet<uint> processIDs)
        {
            processIDsItems.Clear();
            foreach (var item in processIDs.OrderBy(pid => pid)
                                           .Select(pid => new ProcessItem(pid, false, this))
                            )
            {
                processIDsItems.Add(item);
            }
        }

        /// <summary>
        /// Each tuple pairs unselected IDs (Item1) with selected IDs (Item2); an ID seen with only
        /// one value keeps it, one seen with both becomes mixed. E.g. ({1,2},{3}) and ({},{2}) give
        /// 1 false, 2 null, 3 true, added in ID order.
        /// </summary>
        public void Initialize(IEnumerable<Tuple<IEnumerable<uint>, IEnumerable<uint>>> processesSets)
        {
            processIDsItems.Clear();
            Dictionary<uint, ProcessItem> uniqueValues = new Dictionary<uint, ProcessItem>();


            foreach (var s in processesSets)
            {
                AddProcessItems(s.Item1, uniqueValues, false);
                AddProcessItems(s.Item2, uniqueValues, true);
            }

            foreach (var item in uniqueValues.OrderBy(item => item.Key))
            {
                processIDsItems.Add(item.Value);
            }
        }

        /// <summary>
        /// Sends each process's current state to the thread list, enabling threads of selected or
        /// mixed processes and disabling those of unselected ones.
        /// </summary>
        public void UpdateThreadItems()
        {
            foreach (var item in processIDsItems)
            {
                tidsCollection.PidStateUpdated(item.ProcessID, item.State, false);
            }
        }

        /// <summary>
        /// The first sighting of an ID fixes its starting state; later sightings merge through
        /// UpdateState.
        /// </summary>
        private void AddProcessItems(IEnumerable<uint> newItems, Dictionary<uint, ProcessItem> uniqueValues, bool selected)
        {
            foreach (var item in newItems)
            {
                ProcessItem pItem = null;
                if (!uniqueValues.TryGetValue(item, out pItem))
                {
                    pItem = new ProcessItem(item, selected, this);
                    uniqueValues.Add(item, pItem);
                }
                else
                {
                    pItem.UpdateState(selected);
                }
            }
        }

        /// <summary>
        /// Sets a group of rows to one shared value taken from the first row: null or false becomes
        /// true, true becomes false. Reads items[0], so the list must not be empty, and every entry
        /// must be a ProcessItem.
        /// </summary>
        public void RevertState(IList items)
        {
            ProcessItem fitem = items[0] as ProcessItem;
            bool newState = fitem.State == null ? true : !fitem.State.Value; // switch item state cyclically 

            foreach (ProcessItem item in items.Cast<ProcessItem>())
            {
                item.State = newState;
            }
        }

        /// <summary>
        /// Reached from ProcessItem.State; passes true as the last argument to the thread list.
        /// </summary>
        private void PidStateUpdated(uint pid, bool? state)
        {
            tidsCollection.PidStateUpdated(pid, state, true);
        }

        /// <summary>
        /// The getter returns only fully selected IDs; mixed rows are left out.
        /// </summary>
        public HashSet<uint> SelectedItems 
        { 
            get
            {
                return new HashSet<uint>(processIDsItems.Where(x => x.HasSelectedState)
                                                        .Select(item => item.ProcessID));
            }
            // Null or an empty set unselects every row; otherwise a row becomes true exactly when
            // its ID is in the set, so mixed rows end up true or false. Each assignment notifies
            // and updates the thread list.
            set
            {
                HashSet<uint> values = value;
                if (values == null || values.Count == 0)
                {
                    foreach (var proc in processIDsItems)
                    {
                        proc.State = false;
                    }
                }
                else
                {

                   foreach(var proc in processIDsItems)
                    {
                        proc.State = values.Contains(proc.ProcessID);
                    }
                }
            }
        }

        public HashSet<uint> SelectedStateItems
        {
            get
            {
                return new HashSet<uint>(processIDsItems.Where(x => x.HasSelectedState)
                                                        .Select(item => item.ProcessID));
            }
        }

        /// <summary>
        /// Rows with state false only; mixed rows are in neither this set nor SelectedStateItems.
        /// </summary>
        public HashSet<uint> UnselectedStateItems
        {
            get
            {
                return new HashSet<uint>(processIDsItems.Where(x => x.HasUnselectedState)
                                                        .Select(item => item.ProcessID));
            }
        }
    }
}
