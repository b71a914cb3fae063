using Rendario.Infra.LogReader;
using System.Collections.Generic;
using System.Linq;

namespace Rendario.Infra.LogViewer.Classes
{
    // CategoryMasks object holds the filter and a Dictionary of Severities with
    // the category mask in the value.
    // The full set of masks is initialized as ALL mask by default
    // and it will be changed later by user-actions.
    public class CategoryMasks
    {
        // Creates the CategoryMask objet for the Logging filters
        static public CategoryMasks LoggingCategoryMasks(SeverityCategoryFilter filter)
        {
            return new CategoryMasks(filter, LogReaderDataProvider.LoggingSeverityIDs, LogReaderDataProvider.LoggingAllCategoriesMask);
        }

        // Creates the CategoryMask objet for the Infrastructure filters/
        static public CategoryMasks InfraCategoryMasks(SeverityCategoryFilter filter)
        {
            return new CategoryMasks(filter, LogReaderDataProvider.InfraSeverityIDs, LogReaderDataProvider.InfraAllCategoriesMask);
        }

        SeverityCategoryFilter filter;
        Dictionary<uint, uint> masks;
        uint allCategoriesMask;

        /// <summary>
        /// The masks dictionary is the filter's own instance, so changes here also change
        /// filter.Masks before Save is called. Severities missing from the filter are seeded with
        /// the all-categories mask.
        /// </summary>
        public CategoryMasks(SeverityCategoryFilter srcFilter, uint[] severities, uint allMask)
        {
            filter = srcFilter;
            masks = filter.Masks;
            allCategoriesMask = allMask;

            foreach (uint severityId in severities)
            {
                uint mask;
                if (!masks.TryGetValue(severityId, out mask))
                {
                    masks.Add(severityId, allCategoriesMask);
                }
            }
        }
        // This is mask that will be set if user wouldn't check any category CAT_XXXX
        public uint AllCategoriesMask { get { return allCategoriesMask; } }

        // This is needed to check the common category - when Severity value is ALL.
        // User can change categories for one severity, the masks for all others are the same and the product is 0x0
        // So, Categories filter will call Product and will check the CAT_ALL category.
        public uint Product
        {
            get
            {
                // Starting from allCategoriesMask keeps the result inside the valid category bits.
                // An empty dictionary returns allCategoriesMask.
                return masks.Aggregate(allCategoriesMask, (result, kvp) => result &= kvp.Value);
            }
        }

        // This is needed to check some category - when user checks some subset of categories (CAT_XXXX) and filter for CAT_ALL is not known.
        // In this case neither of mask is changed but sum of the masks is changed.
        public uint Sum
        {
            get
            {
                return masks.Aggregate(0u, (result, kvp) => result |= kvp.Value);
            }
        }

        // This is selects some category and tells about it.
        public uint GetMask(uint severityId)
        {
            // An unknown severity returns 0, so all of its categories count as unselected.
            uint selectedMask = 0u;

            masks.TryGetValue(severityId, out selectedMask);
            return selectedMask;
        }

        // This is for setting categories masks as the user interacting with the Categories CheckBoxes
        public void AdjustMask(uint severityId, uint mask, bool include)
        {
            if (severityId == 0)
            {
                // Adjusting a mask to show/hide Category values for all Severities
                KeyValuePair<uint, uint>[] kvps = masks.ToArray(); // need it to avoid InvalidOperationException 'collection was modified'.
                if (include) // include selected category in the filter for all Severities
                {
                    foreach (KeyValuePair<uint, uint> kvp in kvps) { masks[kvp.Key] = kvp.Value | mask; }
                }
                else // exclude selected category from the filter for all Severities
                {
                    // The mask with allCategoriesMask keeps cleared results inside the valid bits.
                    // For example, with all-mask 0xFF0FFFFF, excluding 0x1 gives a complement of
                    // 0xFF0FFFFE.
                    uint complement = ~mask & allCategoriesMask;
                    foreach (KeyValuePair<uint, uint> kvp in kvps) { masks[kvp.Key] = kvp.Value & complement; }
                }
            }
            else
            {
                // Adjusting a mask to show/hide Category values for the selected severityId.
                masks[severityId] = include ? masks[severityId] |= mask : masks[severityId] &= ~mask & allCategoriesMask;
            }
        }

        // Update masks in the filter. masks is a reference for SeveritiyFilter.Masks.
        public void Save()
        {
            // Writes every entry back through the filter's indexer, so any side effects of that
            // setter take place.
            foreach (var mask in masks)
            {
                filter[mask.Key] = mask.Value;
            }
        }
    }
}
