/*
 * Keeps a list of category check boxes in step with one or more category bit masks, each of which
 * holds one mask per severity. The UI binds to the items. When a box changes, CategoryItem passes
 * the new state to UpdateState, or RevertState handles a whole group, and that call edits every
 * held CategoryMasks for the current severity. SetSeverityView then works out each box as checked,
 * unchecked or mixed from the AND and the OR of those masks. Replacing the masks, the item list or
 * the severity also ends in that same recompute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Rendario.Infra.LogViewer.Classes
{
    // The object encapsulates the list of check boxes for the Categories.
    // The bit masks are updated when one or more categories are checked/unchecked.
    // Every severity has its own set of masks. The masks are held in the
    // EditableMask property.
    public class CategoriesCollection : IReverseItemsState
    {
        /// <summary>
        /// Severity id 0 means all severities: the mask reads combine every severity, and
        /// AdjustMask in CategoryMasks edits every severity at once.
        /// </summary>
        private const uint AllSeverityId = 0u;

        /// <summary>
        /// The severity whose masks the boxes currently show and edit; it starts at AllSeverityId.
        /// </summary>
        private uint severityId;
        /// <summary>
        /// The bits a fully checked set covers, taken from the first category passed in, or all 32
        /// bits for the empty constructor. It is the start value of the AND in ProductOfAllMasks,
        /// so a bit outside it can never show as checked.
        /// </summary>
        private uint allCategoriesMask;
        /// <summary>
        /// An ObservableCollection, so Clear and Add reach the bound list.
        /// </summary>
        private ObservableCollection<CategoryItem> categoryItems;
        /// <summary>
        /// Masks edited together: every edit goes to each of them, and the view shows their
        /// combined state. An empty list means no filter, and all boxes then show unchecked.
        /// </summary>
        private List<CategoryMasks> filterMasks;
        static private Dictionary<uint, string> categoryNames = CreateCategoryNames(); // Fills in dictionary with the names and masks for all categories (CAT_STATE_CHANGE, CAT_PARAMETER and so on).

        /// <summary>
        /// Maps each single category bit to its name, plus one combined entry. Keys must stay
        /// unique, since a repeated key would throw when the type is first used.
        /// </summary>
        static private Dictionary<uint, string> CreateCategoryNames()
        {
            return new Dictionary<uint, string>()
            {
              { 0x00000001, "CAT_STATE_CHANGE" },
              { 0x00000002, "CAT_PARAMETER" },
              { 0x00000004, "CAT_METHOD_INVOCATION" },
              { 0x00000008, "CAT_METHOD_PARAMETER" },
              { 0x00000010, "CAT_SYNCHRONIZATION" },
              { 0x00000020, "CAT_NOTIFICATION" },
              { 0x00000040, "CAT_INTERNAL_PARAMETER" },
              { 0x00000080, "CAT_STARTUP" },
              { 0x00000100, "CAT_CONFIGURATION" },
              { 0x00000200, "CAT_COMMUNICATION" },
              { 0x00000400, "CAT_HARDWARE" },
              { 0x00000800, "CAT_PROCESS" },
              { 0x00001000, "CAT_INTERNAL_ERROR" },
              { 0x00002000, "CAT_DECISIONPOINT" },

              { 0x00100000, "CAT_END_USER" },
              { 0x00200000, "CAT_SERVICE" },
              { 0x00400000, "CAT_MANUFACTURING" },

              { 0x01000000, "CAT_DEVELOP1" },
              { 0x02000000, "CAT_DEVELOP2" },
              { 0x04000000, "CAT_DEVELOP3" },
              { 0x08000000, "CAT_DEVELOP4" },
              { 0x10000000, "CAT_DEVELOP5" },
              { 0x20000000, "CAT_DEVELOP6" },
              { 0x40000000, "CAT_DEVELOP7" },
              { 0x80000000, "CAT_DEVELOP8" },

              { 0xFF0FFFFF, "CAT_ALL" }, // for the infrastructure categories
            };
        }
        /// <summary>
        /// Reverse lookup by a linear scan of the name table. An unknown name yields the default
        /// pair, so the result is 0; for example "CAT_HARDWARE" gives 0x400 and "x" gives 0.
        /// </summary>
        static public uint GetIDByName(string categoryName)
        {
            return categoryNames.FirstOrDefault(x => x.Value == categoryName).Key;
        }
        /// <summary>
        /// Appends the table name in parentheses when the id is a known key, e.g. ("Hardware",
        /// 0x400) gives "Hardware (CAT_HARDWARE)". Ids not in the table, such as a mix of two bits,
        /// keep the plain name.
        /// </summary>
        static public string FormatCategoryNameWithSuffix(string name, uint id)
        {
            return categoryNames.ContainsKey(id) ? $"{name} ({categoryNames[id]})" : name;
        }

        /// <summary>
        /// Starts with no items and no masks, so the recompute has nothing to show until Initialize
        /// and a mask setter are called.
        /// </summary>
        public CategoriesCollection()
        {
            this.categoryItems = new ObservableCollection<CategoryItem>();
            this.filterMasks = new List<CategoryMasks>();
            this.severityId = AllSeverityId;
            this.allCategoriesMask = UInt32.MaxValue;
            SetSeverityView();
        }
        public CategoriesCollection(KeyValuePair<uint, string>[] categories, IEnumerable<CategoryMasks> masks)
        {
            this.categoryItems = new ObservableCollection<CategoryItem>();
            this.filterMasks = new List<CategoryMasks>(masks);
            // categories must not be empty; the first entry is taken as the all-categories item
            // and its key as the full mask.
            this.allCategoriesMask = categories[0].Key;

            foreach (var category in categories)
            {
                // Items start unchecked; the recompute below sets their real state from the masks.
                this.categoryItems.Add(new CategoryItem(category.Key, category.Value, false, this));
            }
            this.severityId = AllSeverityId;
            SetSeverityView();
        }

        // Returns ObservableCollection 
        public ICollection BindingSource { get { return categoryItems; } }

        // This method fills in checkboxes with self-descriptions of categories.
        public void Initialize( KeyValuePair<uint, string>[] categories)
        {
            // Replaces the items rather than merging them, so a second call with a different list
            // drops the old boxes while the masks are kept.
            if (categoryItems.Count > 0)
            {
                categoryItems.Clear();
            }

            // Same rule as the constructor: categories[0] holds the full mask, and an empty array
            // throws.
            allCategoriesMask = categories[0].Key;

            foreach (var category in categories)
            {
                categoryItems.Add(new CategoryItem(category.Key, category.Value, false, this));
            }
            // The view returns to all severities whenever the list is rebuilt.
            this.severityId = AllSeverityId;
            SetSeverityView();
        }

        /// <summary>
        /// Dropping all masks shows every box unchecked.
        /// </summary>
        public void ClearEditableMask() { filterMasks.Clear(); SetSeverityView();}

        // Some object has sent a checkbox's category mask.
        // If the masks list has at least one mask, the EditableMask getter gets one mask.
        public CategoryMasks EditableMask
        {
            get
            {
                // Only the first mask is returned, even when EditableMasks set several.
                return filterMasks.Count == 0 ? null : filterMasks[0];
            }

            set
            {
                filterMasks.Clear();
                // A null value leaves the list empty, which unchecks every box.
                if (value != null)
                {
                    filterMasks.Add(value);
                }
                SetSeverityView();
            }
        }

        // Some object has sent a list of category masks.
        // If the masks list has at least one mask, the EditableMasks getter gets all masks.
        public IEnumerable<CategoryMasks> EditableMasks
        {
            get
            {
                return filterMasks;
            }

            set
            {
                filterMasks.Clear();
                // The list gets its own entries, but the CategoryMasks objects are shared, so
                // later edits change the caller's objects. A null sequence throws from AddRange.
                filterMasks.AddRange(value);
                SetSeverityView();
            }
        }

        // When the button is clicked, the checkboxes need to be
        // reverted to the mixed state (if necessary).
        public void RevertState(IList items)
        {
            // items must hold at least one CategoryItem. The first item decides the direction for
            // the whole group: unchecked or mixed means include, checked means exclude.
            CategoryItem firstItem = items[0] as CategoryItem;
            // E.g. a mixed (null) first item gives include true; a checked first item gives false,
            // so every selected category is cleared.
            bool includeMask = !firstItem.State.HasValue ? true : !firstItem.State.Value;

            // Calculate sum of selected items
            var selectedItemsMask = items.Cast<CategoryItem>().Aggregate(0u, (sum, item) => sum |= item.Id);

            // Each mask gets the OR of all selected ids in one call, so a group of boxes changes
            // with a single recompute.
            filterMasks.ForEach(mask => { mask.AdjustMask(severityId, selectedItemsMask, includeMask); });
            SetSeverityView();
        }

        // When new check box state arrives, the bit mask needs to be updated.
        // This method is activated by the DataBound CategoryItem object.
        public void UpdateState(uint categoryMask, bool? state)
        {
            // A mixed (null) box is treated as a request to include the category.
            bool includeMask = state.HasValue ? state.Value : true;
            // Under AllSeverityId the change goes to every severity of each mask; otherwise it
            // goes only to the current severity.
            filterMasks.ForEach(mask => { mask.AdjustMask(severityId, categoryMask, includeMask); });
            SetSeverityView();
        }
        // Current severity; changing it refreshes the check boxes.
        public uint SeverityId
        {
            get
            {
                return severityId;
            }

            set
            {
                // Only a real change recomputes, so setting the same value again does nothing.
                if (severityId != value)
                {
                    severityId = value;
                    SetSeverityView();
                }
            }
        }
        /// <summary>
        /// The AND of every mask, using every severity of each mask when showing all. A bit set
        /// here is on everywhere, so its box shows checked.
        /// </summary>
        private uint ProductOfAllMasks
        {
            get
            {
                uint product;

                if (severityId == AllSeverityId)
                {
                    product = filterMasks.Aggregate(allCategoriesMask, (prod, mask) => prod &= mask.Product);
                }
                else
                {
                    product = filterMasks.Aggregate(allCategoriesMask, (prod, mask) => prod &= mask.GetMask(severityId));
                }
                return product;
            }
        }
        /// <summary>
        /// The OR of every mask, built the same way. A bit missing here is on nowhere, so its box
        /// shows unchecked.
        /// </summary>
        private uint SumOfAllMasks
        {
            get
            {
                uint total;

                if (severityId == AllSeverityId)
                {
                    total = filterMasks.Aggregate(0u, (sum, mask) => sum |= mask.Sum);
                }
                else
                {
                    total = filterMasks.Aggregate(0u, (sum, mask) => sum |= mask.GetMask(severityId));
                }
                return total;
            }
        }
        /// <summary>
        /// A box is checked when all its bits are in the AND, unchecked when any of its bits is
        /// missing from the OR, and mixed otherwise. E.g. with masks 0x3 and 0x1 the AND is 0x1 and
        /// the OR is 0x3, so 0x1 is checked, 0x2 mixed and 0x4 unchecked. An item needing 0x7 is
        /// unchecked because 0x4 is missing from the OR.
        /// </summary>
        private void SetSeverityView()
        {
            if (filterMasks.Any())
            {
                uint maskProduct = ProductOfAllMasks;
                uint maskSum = SumOfAllMasks;

                foreach (CategoryItem entry in categoryItems)
                {
                    bool? state = null;
                    bool? MixedState = null;

                    if ((maskProduct & entry.Id) == entry.Id)
                    {
                        state = true;
                    }
                    else if ((maskSum & entry.Id) != entry.Id)
                    {
                        state = false;
                    }
                    else
                    {
                        state = MixedState;
                    }
                    // Unlike the State setter, the item's UpdateState only stores the state and
                    // notifies; it does not call back into this class.
                    entry.UpdateState(state);
                }
            }
            else
            {
                // With no masks, every box is shown unchecked.
                foreach (var each in categoryItems)
                {
                    each.UpdateState(false);
                }
            }
        }

        // The CategoryItem object binds to Checkbox's IsChecked property.
        // When the checkbox is checked/unchecked or mixed, this bound object
        // calls the UpdateState() method that belongs to CategoriesCollection object.
        internal class CategoryItem : INotifyPropertyChanged
        {
            /// <summary>
            /// A null state is the check box's third, mixed state.
            /// </summary>
            static readonly bool? mixedState = null;
            /// <summary>
            /// Every item shares one cached event args instance, since it only carries the property
            /// name.
            /// </summary>
            static readonly PropertyChangedEventArgs eventArg = new PropertyChangedEventArgs("State");

            uint id;
            string name;
            bool? state;

            /// <summary>
            /// The owner that receives state changes made through the State setter.
            /// </summary>
            CategoriesCollection parent;

            public CategoryItem(uint id, string name, CategoriesCollection parent)
            {
                this.id = id;
                this.name = name;
                this.state = mixedState;
                this.parent = parent;
            }
            public CategoryItem(uint id, string name, bool? state, CategoriesCollection parent)
            {
                this.id = id;
                this.name = name;
                this.state = state;
                this.parent = parent;
            }

            public uint Id { get { return id; } }
            /// <summary>
            /// Display text with the table name appended; see FormatCategoryNameWithSuffix.
            /// </summary>
            public string Name { get { return CategoriesCollection.FormatCategoryNameWithSuffix(this.name, this.id); } }
            /// <summary>
            /// Binding target: a change is stored and pushed to the parent, whose recompute may
            /// then replace it. For example, setting null makes the parent include the bit, so the
            /// box normally ends up checked. A null on either side counts as a change. The setter
            /// raises no event itself; the UI hears only when the recompute's value differs.
            /// </summary>
            public bool? State { get { return state; } set { if (!state.HasValue || !value.HasValue || state.Value != value.Value) { state = value; parent.UpdateState(id, state); } } }

            /// <summary>
            /// Called by the parent's recompute; it never edits masks. A null on either side counts
            /// as a change and notifies.
            /// </summary>
            public void UpdateState(bool? newState)
            {
                if (!state.HasValue || !newState.HasValue || state.Value != newState.Value)
                {
                    state = newState;
                    NotifyPropertyChanged();
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged()
            {
                // With no subscribers, nothing is raised.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, eventArg);
                }
            }
        }
    }
}
