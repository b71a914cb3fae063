/*
 * Keeps the list of originator entries a UI binds to, with a leading "All" entry. Each entry has a
 * tri-state check value in which null means mixed. One Initialize overload fills the list from a
 * plain name set with every entry unchecked. The other merges several (unselected, selected)
 * name-list pairs, turning names with conflicting flags into mixed entries and deriving the state
 * of "All". Callers read checked and unchecked names through the set properties, flip a group with
 * RevertState, or restore checks by assigning SelectedItems.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Linq;
using System.ComponentModel;
using System;

namespace Rendario.Infra.LogViewer.Classes {
    public class OriginatorsCollection : IReverseItemsState {
        ObservableCollection<OriginatorItem> originatorItems;

        public OriginatorsCollection() {
            originatorItems = new ObservableCollection<OriginatorItem>();
        }

        /// <summary>
        /// The ObservableCollection itself, so the Clear and Add calls in Initialize reach bound
        /// views as change notifications.
        /// </summary>
        public ICollection BindingSource { get { return originatorItems; } }

        /// <summary>
        /// Names are sorted case-insensitively by ordinal; "All" stays first and every entry starts
        /// unchecked (false).
        /// </summary>
        public void Initialize(HashSet<string> originators) {
            originatorItems.Clear();
            OriginatorItem allOriginators = new OriginatorItem("All");
            originatorItems.Add(allOriginators);

            foreach (OriginatorItem item in originators.OrderBy(item => item, StringComparer.OrdinalIgnoreCase).Select(orig => new OriginatorItem(orig))) {
                originatorItems.Add(item);
            }
        }

        /// <summary>
        /// Item1 of each pair holds names to mark unselected and Item2 holds names to mark
        /// selected. Example: the pairs ({A},{B}) and ({},{A}) make A mixed (false, then true) and
        /// B checked. "All" stays mixed because neither every Item1 nor every Item2 is empty.
        /// </summary>
        public void Initialize(IEnumerable<Tuple<IEnumerable<string>, IEnumerable<string>>> originatorsSets) {
            originatorItems.Clear();
            OriginatorItem allOriginators = new OriginatorItem("All", null);
            originatorItems.Add(allOriginators);

            // Keyed with the default case-sensitive comparer, so names that differ only in case
            // become separate entries.
            Dictionary<string, OriginatorItem> uniqueValues = new Dictionary<string, OriginatorItem>();

            foreach (Tuple<IEnumerable<string>, IEnumerable<string>> item in originatorsSets) {
                AddOriginatorItems(item.Item1, uniqueValues, false);
                AddOriginatorItems(item.Item2, uniqueValues, true);
            }

            // With no pairs at all, both counts are 0, so "All" becomes checked.
            if (originatorsSets.Where(x => x.Item1.Count() == 0).Count() == originatorsSets.Count()) {
                allOriginators.State = true;
            } else if (originatorsSets.Where(x => x.Item2.Count() == 0).Count() == originatorsSets.Count()) {
                allOriginators.State = false;
            }

            foreach (KeyValuePair<string, OriginatorItem> item in uniqueValues.OrderBy(item => item.Key, StringComparer.OrdinalIgnoreCase)) {
                originatorItems.Add(item.Value);
            }
        }

        /// <summary>
        /// The first item decides the new value: mixed or unchecked makes the whole group checked,
        /// and checked makes it unchecked. The list must hold at least one element, and its
        /// elements must be OriginatorItem values.
        /// </summary>
        public void RevertState(IList items) {
            OriginatorItem firstItem = items[0] as OriginatorItem;
            bool forceState = firstItem.State == null ? true : !firstItem.State.Value;
            foreach (OriginatorItem item in items.Cast<OriginatorItem>()) {
                item.State = forceState;
            }
        }

        /// <summary>
        /// Returns only checked entries, including the "All" entry under its name when it is
        /// checked; mixed entries are left out.
        /// </summary>
        public HashSet<string> SelectedItems {
            get {
                return new HashSet<string>(originatorItems.
                                                Where(x => x.HasSelectedState).
                                                Select(item => item.Originator));
            }

            set {
                HashSet<string> selectedItems = value;
                // Null or empty input unchecks everything. Otherwise each entry, mixed ones too,
                // becomes checked only if its name is in the set, and each assignment raises
                // PropertyChanged.
                if (selectedItems == null || selectedItems.Count == 0) {
                    foreach (OriginatorItem item in originatorItems) {
                        item.State = false;
                    }
                } else {
                    foreach (OriginatorItem item in originatorItems) {
                        item.State = selectedItems.Contains(item.Originator);
                    }
                }
            }
        }

        public HashSet<string> SelectedStateItems {
            get {
                return new HashSet<string>(originatorItems.
                                                Where(x => x.HasSelectedState).
                                                Select(item => item.Originator));
            }
        }

        public HashSet<string> UnselectedStateItems {
            get {
                return new HashSet<string>(originatorItems.
                                                Where(x => x.HasUnselectedState).
                                                Select(item => item.Originator));
            }
        }

        private void AddOriginatorItems(IEnumerable<string> newItems, Dictionary<string, OriginatorItem> uniqueValues, bool selected) {
            foreach (string orig in newItems) {
                OriginatorItem originator = null;
                if (!uniqueValues.TryGetValue(orig, out originator)) {
                    originator = new OriginatorItem(orig, selected);
                    uniqueValues.Add(orig, originator);
                } else {
                    originator.UpdateState(selected);
                }
            }
        }

        internal class OriginatorItem : INotifyPropertyChanged {
            string originator;
            bool? state;

            public OriginatorItem(string orig, bool? st = false) {
                originator = orig;
                state = st;
            }

            public string Originator { get { return originator; } }

            /// <summary>
            /// Moves a checked or unchecked value to mixed when st differs, and a mixed value stays
            /// mixed. It writes the field directly, so no PropertyChanged is raised.
            /// </summary>
            public void UpdateState(bool st) {
                if (state != null && state.Value != st) {
                    state = mixedState;
                }
            }

            public bool HasSelectedState { get { return state != null && state.Value; } }
            public bool HasSelectedOrMixedState { get { return (state != null && state.Value) || state == null; } }

            public bool HasUnselectedState { get { return state != null && !state.Value; } }
            public bool HasUnselectedOrMixedState { get { return (state != null && !state.Value) || state == null; } }

            public bool? State {
                get { return state; }
                set {
                    state = value;
                    NotifyPropertyChanged();
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            static readonly bool? mixedState = null;
            /// <summary>
            /// One shared args instance serves all items, since State is the only property ever
            /// reported.
            /// </summary>
            static readonly PropertyChangedEventArgs eventArg = new PropertyChangedEventArgs("State");
            void NotifyPropertyChanged() {
                PropertyChanged?.Invoke(this, eventArg);
            }
        }
    }
}
