/*
 * Keeps the bindable list of (process ID, thread ID) pairs with the same three-way state as the
 * process list, plus an IsEnabled flag driven by the owning process. Initialize fills the rows
 * sorted by process then thread, and PidStateUpdated, which the process list calls whenever a
 * process state changes, enables or disables them. RevertState only changes enabled rows, and the
 * selection properties combine state with IsEnabled, so a thread under an unselected process drops
 * out of the selected and unselected sets and is reported in SelectedStateItems instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Rendario.Infra.LogViewer.Classes
{
    public class ThreadIDsCollection : IReverseItemsState
    {
        internal class ThreadItem: INotifyPropertyChanged
        {
            /// <summary>
            /// State and isEnabled are written directly, so construction fires no notification.
            /// </summary>
            public ThreadItem(Tuple<uint, uint> processThreadIDs, bool? st, bool isEnabled)
            {
                pidTid = processThreadIDs;
                tidName = pidTid.Item2.ToString();
                state = st;
                this.isEnabled = isEnabled;
            }

            public string TidName
            {
                get { return tidName; }
            }

            public uint ThreadID
            {
                get { return  pidTid.Item2; }
            }
            public uint ProcessID
            {
                get { return pidTid.Item1; }
            }

            public Tuple<uint, uint> ProcessThreadIDs
            {
                get { return pidTid; }
            }

            public bool IsEnabled
            {
                get
                {
                    return isEnabled;
                    
                }
                // Notifies only when the value actually changes, unlike State.
                set
                {
                    if (isEnabled != value)
                    {
                        isEnabled = value;
                        NotifyPropertyChanged(isEnabledEventArg);
                    }
                }
            }

            private readonly Tuple<uint, uint> pidTid;

            private readonly string tidName;

            /// <summary>
            /// Same merge rule as the process row: a differing value turns the state null, and null
            /// stays null.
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
            public bool HasSelectedOrMixedState { get { return (state.HasValue && state.Value) || (!state.HasValue); } }

            public bool HasUnselectedState { get { return state.HasValue && !state.Value; } }
            public bool HasUnselectedOrMixedState { get { return (state.HasValue && !state.Value) || (!state.HasValue); } }

            private bool? state;
            private bool isEnabled;

            /// <summary>
            /// Notifies on every assignment; unlike the process row, it calls back into no
            /// collection.
            /// </summary>
            public bool? State
            {
                get => state;
                set
                {
                    state = value;
                    NotifyPropertyChanged(stateEventArg);
                }
            }
            static readonly PropertyChangedEventArgs stateEventArg = new PropertyChangedEventArgs("State");
            static readonly PropertyChangedEventArgs isEnabledEventArg = new PropertyChangedEventArgs("IsEnabled");
            private static readonly bool? mixedState = null;

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(PropertyChangedEventArgs eventArg)
            {
                if(this.PropertyChanged != null)
                    this.PropertyChanged(this, eventArg);
            }

        }

        public ThreadIDsCollection()
        {
            threadIDsItems = new ObservableCollection<ThreadItem>();
        }

        public ICollection BindingSource { get => threadIDsItems; }

        private ObservableCollection<ThreadItem> threadIDsItems;

        /// <summary>
        /// Rebuilds from a plain set with every row unselected and disabled until PidStateUpdated
        /// enables it. OrderBy on Tuple compares Item1 then Item2, so rows group by process, e.g.
        /// (4,9) comes before (5,1).
        /// </summary>
        public void Initialize(HashSet<Tuple<uint,uint>> processThreadIDs)
        {
            threadIDsItems.Clear();
            foreach (var item in processThreadIDs.OrderBy(pidtid => pidtid)
                                           .Select(pidtid => new ThreadItem(pidtid, false, false))
                            )
            {
                threadIDsItems.Add(item);
            }
        }

        /// <summary>
        /// Merges pairs of unselected (Item1) and selected (Item2) sets; a pair seen with both
        /// values becomes mixed. Rows created here start enabled.
        /// </summary>
        public void Initialize(IEnumerable<Tuple<IEnumerable<Tuple<uint,uint>>, IEnumerable<Tuple<uint, uint>>>> processThreadsSets)
        {
            threadIDsItems.Clear();
            Dictionary<Tuple<uint, uint>, ThreadItem> uniqueValues = new Dictionary<Tuple<uint, uint>, ThreadItem>();


            foreach (var s in processThreadsSets)
            {
                AddThreadItems(s.Item1, uniqueValues, false);
                AddThreadItems(s.Item2, uniqueValues, true);
            }

            foreach (var item in uniqueValues.OrderBy(item => item.Key))
            {
                threadIDsItems.Add(item.Value);
            }
        }

        private void AddThreadItems(IEnumerable<Tuple<uint, uint>> newItems, Dictionary<Tuple<uint, uint>, ThreadItem> uniqueValues, bool selected)
        {
            foreach (var item in newItems)
            {
                ThreadItem pItem = null;
                if (!uniqueValues.TryGetValue(item, out pItem))
                {
                    pItem = new ThreadItem(item, selected, true);
                    uniqueValues.Add(item, pItem);
                }
                else
                {
                    pItem.UpdateState(selected);
                }
            }
        }

        /// <summary>
        /// The new value comes from the first row even if that row is disabled: null or false gives
        /// true, true gives false. Disabled rows keep their state. The list must not be empty.
        /// </summary>
        public void RevertState(IList items)
        {
            ThreadItem fitem = items[0] as ThreadItem;
            bool newState = fitem.State == null ? true : !fitem.State.Value; // switch item state cyclically 

            foreach (ThreadItem item in items.Cast<ThreadItem>())
            {
                if(item.IsEnabled)
                    item.State = newState;
            }
        }

        /// <summary>
        /// Enables the threads of pid when its state is true or null (mixed) and disables them when
        /// false; rows of other processes are untouched.
        /// </summary>
        public void PidStateUpdated(uint pid, bool? state, bool updateState)
        {
            foreach (ThreadItem item in threadIDsItems.Where(item => item.ProcessID == pid))
            {
                item.IsEnabled = state.HasValue ? state.Value : true;
            }
        }

        /// <summary>
        /// The getter returns rows that are both selected and enabled.
        /// </summary>
        public HashSet<Tuple<uint, uint>> SelectedItems
        {
            get
            {
                return new HashSet<Tuple<uint, uint>>(threadIDsItems.Where(x => x.HasSelectedState && x.IsEnabled)
                                                        .Select(item => item.ProcessThreadIDs));
            }

            // Null or an empty set makes every row false; otherwise a row becomes true exactly
            // when its pair is in the set. IsEnabled is not changed, so a selected but disabled
            // thread still stays out of the getter.
            set
            {
                HashSet<Tuple<uint, uint>> values = value;
                if (values == null || values.Count == 0)
                {
                    foreach (var th in threadIDsItems)
                    {
                        th.State = false;
                    }
                }
                else
                {

                    foreach (var th in threadIDsItems)
                    {
                        th.State = values.Contains(th.ProcessThreadIDs);
                    }
                }
            }
        }
        /// <summary>
        /// Includes every disabled row whatever its state, plus enabled rows with state true;
        /// enabled mixed rows are excluded.
        /// </summary>
        public HashSet<Tuple<uint, uint>> SelectedStateItems
        {
            get
            {
                return new HashSet<Tuple<uint, uint>>(threadIDsItems.Where(x => x.HasSelectedState || !x.IsEnabled)
                                                        .Select(item => item.ProcessThreadIDs));
            }
        }

        /// <summary>
        /// Enabled rows with state false only.
        /// </summary>
        public HashSet<Tuple<uint, uint>> UnselectedStateItems
        {
            get
            {
                return new HashSet<Tuple<uint, uint>>(threadIDsItems.Where(x => x.HasUnselectedState && x.IsEnabled)
                                                        .Select(item => item.ProcessThreadIDs));
            }
        }
    }
}
