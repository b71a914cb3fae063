/*
 * Builds the editable originator, process/thread and severity-category selections for one log file
 * from a SimpleLogFilter, and writes the user's choices back into that filter. The constructor
 * reads the file's originators and process/thread pairs once, then builds one FiltersSetEditData
 * for the logging filters and one for the infra filters. Each of those sorts the known values into
 * "in filter" and "not in filter" sets. The public getters join both halves when the file has
 * infra messages, and the Update methods pass the same selections to both. The infra half is only
 * read or updated when HasInfraLoggingMessages was true at construction.
 */
using Rendario.Infra.LogReader;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// Class of simple filters for the log file.
    /// </summary>
    public class SimpleFileFilter
    {
        #region fields

        private LogFile logFile;
        private SimpleLogFilter logFilter;
        private FiltersSetEditData loggingFlt;
        private FiltersSetEditData infraFlt;
        /// <summary>
        /// Read once in the constructor and never refreshed, so it fixes for the life of this
        /// object whether the infra half takes part in the getters and updates.
        /// </summary>
        private bool hasInfraLoggingMessages;

        #endregion

        #region ctor

        public SimpleFileFilter(LogFile file, SimpleLogFilter filter)
        {
            logFile = file;
            hasInfraLoggingMessages = logFile.HasInfraLoggingMessages;
            logFilter = filter;

            // Both maps are fetched once and shared by the two FiltersSetEditData instances; each
            // keeps only the message types it cares about.
            Dictionary<MessageType, HashSet<String>> originatorsMap = logFile.GetOriginatorsUniqueValues();
            Dictionary<MessageType, HashSet<Tuple<UInt32, UInt32>>> pidTidMap = logFile.GetProcessThreadIDs();

            // Both halves are built even when the file has no infra messages, so infraFlt and
            // InfraCategoryMasks are never null.
            loggingFlt = new FiltersSetEditData(logFilter.LoggingFilters, originatorsMap, pidTidMap);
            infraFlt = new FiltersSetEditData(logFilter.InfraFilters, originatorsMap, pidTidMap);
        }

        #endregion

        #region public properties

        public LogFile LogFile
        {
            get { return logFile; }
        }

        public SimpleLogFilter LogFilter
        {
            get { return logFilter; }
        }

        public Boolean HasInfraLoggingMessages
        {
            get { return hasInfraLoggingMessages; }
        }

        /// <summary>
        /// The message part that the filter dialog and the command line put on the Right of the
        /// application expression, below a time filter if there is one; its include side when it
        /// is an include and exclude pair. A new filter has only the shared empty one.
        /// </summary>
        public MessageTextFilter MessageFilter
        {
            get
            {
                // Trace: with a filter of DateTimeFilter AND (A AND B), the first cast gives the
                // outer node, the Left check moves to (A AND B), its Right B is not a
                // BinaryExpression, so B is returned if it is a MessageTextFilter. With
                // DateTimeFilter AND (X AND (I AND E)) the pair rule picks I. Any other shape, or
                // a non-message part, falls back to logFilter.MessageFilter.
                var expr = logFilter.ApplicationMsgFilter as BinaryExpression;
                if (expr?.Left is DateTimeFilter) expr = expr.Right as BinaryExpression;
                var part = expr?.Right is BinaryExpression pair ? pair.Left : expr?.Right;
                return part as MessageTextFilter ?? logFilter.MessageFilter;
            }
        }

        /// <summary>
        /// Item1 holds originators in the filter and Item2 those not in it, logging values first
        /// and then infra values when the file has infra messages.
        /// </summary>
        public Tuple<IEnumerable<string>, IEnumerable<string>> OriginatorsSets
        {
            get { return Tuple.Create(OriginatorsInFilter, OriginatorsNotInFilter); }
        }

        public Tuple<IEnumerable<UInt32>, IEnumerable<UInt32>> ProcessIDsSets
        {
            get { return Tuple.Create(ProcessIDsInFilter, ProcessIDsNotInFilter); }
        }

        public Tuple<IEnumerable<Tuple<UInt32, UInt32>>, IEnumerable<Tuple<UInt32, UInt32>>> ThreadIDsSets
        {
            get { return Tuple.Create(ThreadIDsInFilter, ThreadIDsNotInFilter); }
        }

        public CategoryMasks LoggingCategoryMasks
        {
            get { return loggingFlt.CategoryMasks; }
        }

        public CategoryMasks InfraCategoryMasks
        {
            get { return infraFlt.CategoryMasks; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// The same two selections go to both halves; each half intersects them with its own known
        /// values, so an originator seen only in infra messages does not reach the logging filter.
        /// </summary>
        public void UpdateOriginatorsFilters(
            HashSet<String> selectedOriginators,
            HashSet<String> unselectedOriginators)
        {
            loggingFlt.UpdateOriginatorsFilters(selectedOriginators, unselectedOriginators);
            if (hasInfraLoggingMessages)
            {
                infraFlt.UpdateOriginatorsFilters(selectedOriginators, unselectedOriginators);
            }
        }

        /// <summary>
        /// Takes no selection: edits are expected to have been made already on the objects returned
        /// by LoggingCategoryMasks and InfraCategoryMasks, and this only calls Save on each.
        /// </summary>
        public void UpdateSeverityCategoryFilter()
        {
            loggingFlt.UpdateSeverityCategoryFilter();
            if (hasInfraLoggingMessages)
            {
                infraFlt.UpdateSeverityCategoryFilter();
            }
        }

        /// <summary>
        /// As with originators, each half keeps only the ids it knows about, so the caller can pass
        /// one combined selection for the whole file.
        /// </summary>
        public void UpdateProcessThreadsFilter(
            HashSet<UInt32> selectedPids,
            HashSet<UInt32> unselectedPids,
            HashSet<Tuple<UInt32, UInt32>> selectedTids,
            HashSet<Tuple<UInt32, UInt32>> unselectedTids)
        {
            loggingFlt.UpdateProcessThreadsFilter(selectedPids, unselectedPids, selectedTids, unselectedTids);
            if (hasInfraLoggingMessages)
            {
                infraFlt.UpdateProcessThreadsFilter(selectedPids, unselectedPids, selectedTids, unselectedTids);
            }
        }

        #endregion

        #region private properties

        /// <summary>
        /// Without infra messages the logging HashSet itself is returned; otherwise Concat yields a
        /// deferred sequence that reads both sets when it is enumerated and may list an originator
        /// twice if it occurs in both halves.
        /// </summary>
        private IEnumerable<String> OriginatorsInFilter
        {
            get
            {
                if (!hasInfraLoggingMessages)
                {
                    return loggingFlt.OriginatorsInFilter;
                }
                return loggingFlt.OriginatorsInFilter.Concat(infraFlt.OriginatorsInFilter);
            }
        }

        private IEnumerable<String> OriginatorsNotInFilter
        {
            get
            {
                if (!hasInfraLoggingMessages)
                {
                    return loggingFlt.OriginatorsNotInFilter;
                }
                return loggingFlt.OriginatorsNotInFilter.Concat(infraFlt.OriginatorsNotInFilter);
            }
        }

        /// <summary>
        /// Same pattern as the originator getters: the logging set alone, or a deferred
        /// concatenation of logging then infra ids, where duplicates between halves are kept.
        /// </summary>
        private IEnumerable<UInt32> ProcessIDsInFilter
        {
            get
            {
                if (!hasInfraLoggingMessages)
                {
                    return loggingFlt.ProcessIDsInFilter;
                }
                return loggingFlt.ProcessIDsInFilter.Concat(infraFlt.ProcessIDsInFilter);
            }
        }

        private IEnumerable<UInt32> ProcessIDsNotInFilter
        {
            get
            {
                if (!hasInfraLoggingMessages)
                {
                    return loggingFlt.ProcessIDsNotInFilter;
                }
                return loggingFlt.ProcessIDsNotInFilter.Concat(infraFlt.ProcessIDsNotInFilter);
            }
        }

        /// <summary>
        /// Pairs are (process id, thread id); as with the other getters, the two halves are joined
        /// lazily with no duplicate removal.
        /// </summary>
        private IEnumerable<Tuple<UInt32, UInt32>> ThreadIDsInFilter
        {
            get
            {
                if (!hasInfraLoggingMessages)
                {
                    return loggingFlt.ThreadIDsInFilter;
                }
                return loggingFlt.ThreadIDsInFilter.Concat(infraFlt.ThreadIDsInFilter);
            }
        }

        private IEnumerable<Tuple<UInt32, UInt32>> ThreadIDsNotInFilter
        {
            get
            {
                if (!hasInfraLoggingMessages)
                {
                    return loggingFlt.ThreadIDsNotInFilter;
                }
                return loggingFlt.ThreadIDsNotInFilter.Concat(infraFlt.ThreadIDsNotInFilter);
            }
        }
        #endregion

        // FiltersSetEditData class begin
        /// <summary>
        /// Class to control edit the current filter.
        /// </summary>
        public class FiltersSetEditData
        {
            /// <summary>
            /// The FiltersSet being edited; the Update methods change its OriginatorFilter and
            /// PidTidFilter directly.
            /// </summary>
            private FiltersSet filters;

            /// <summary>
            /// The all* sets are the union of the values seen in this half's message types and the
            /// values already in the filter, so filter entries that no longer occur in the file
            /// still show up.
            /// </summary>
            private HashSet<String> allOriginators;
            private HashSet<String> inFilterOriginators;
            private HashSet<String> notInFilterOriginators;

            private HashSet<UInt32> allPids;
            private HashSet<UInt32> inFilterPids;
            private HashSet<UInt32> notInFilterPids;

            private HashSet<Tuple<UInt32, UInt32>> allPidTids;
            private HashSet<Tuple<UInt32, UInt32>> inFilterPidTids;
            private HashSet<Tuple<UInt32, UInt32>> notInFilterPidTids;

            /// <summary>
            /// Built from the filter's SeverityCategoryFilter using the logging or infra variant,
            /// matching IsInfraLogging.
            /// </summary>
            private CategoryMasks categoryMasks;

            #region ctor

            public FiltersSetEditData(
                FiltersSet filtersSet,
                Dictionary<MessageType, HashSet<String>> originatorsMap,
                Dictionary<MessageType, HashSet<Tuple<UInt32, UInt32>>> pidTidMap)
            {
                filters = filtersSet;

                // IsInfraLogging picks the message types used: InfraStateTracking and
                // InfraLifecycle for infra, StandardLogging and Diagnostic otherwise.
                if (filters.IsInfraLogging)
                {
                    InitOriginatorsSets(InfraOriginators(originatorsMap));
                    InitPidTidSets(InfraProcessThreadIDs(pidTidMap));
                    categoryMasks = LogViewer.Classes.CategoryMasks.InfraCategoryMasks(
                                                                    filters.SeverityCategoryFilter);
                }
                else
                {
                    InitOriginatorsSets(LoggingOriginators(originatorsMap));
                    InitPidTidSets(LoggingProcessThreadIDs(pidTidMap));
                    categoryMasks = LogViewer.Classes.CategoryMasks.LoggingCategoryMasks(
                                                                    filters.SeverityCategoryFilter);
                }
            }

            #endregion

            #region properties

            public HashSet<String> OriginatorsInFilter
            {
                get { return inFilterOriginators; }
            }

            public HashSet<String> OriginatorsNotInFilter
            {
                get { return notInFilterOriginators; }
            }

            public HashSet<UInt32> ProcessIDsInFilter
            {
                get { return inFilterPids; }
            }

            public HashSet<UInt32> ProcessIDsNotInFilter
            {
                get { return notInFilterPids; }
            }

            public HashSet<Tuple<UInt32, UInt32>> ThreadIDsInFilter
            {
                get { return inFilterPidTids; }
            }

            public HashSet<Tuple<UInt32, UInt32>> ThreadIDsNotInFilter
            {
                get { return notInFilterPidTids; }
            }

            public CategoryMasks CategoryMasks
            {
                get { return categoryMasks; }
            }

            #endregion

            #region methods

            /// <summary>
            /// Unselected originators are added to OriginatorFilter and selected ones removed from
            /// it. Intersecting with allOriginators first drops names this half does not know; for
            /// example with allOriginators {A, B} and unselected {B, C}, only B is added.
            /// </summary>
            public void UpdateOriginatorsFilters(
                HashSet<String> selectedOriginators,
                HashSet<String> unselectedOriginators)
            {
                HashSet<String> newOriginatosrInFilter = new HashSet<String>(
                                                                allOriginators.Intersect(unselectedOriginators));
                HashSet<String> newOriginatosrNotInFilter = new HashSet<String>(
                                                                allOriginators.Intersect(selectedOriginators));
                filters.OriginatorFilter.Add(newOriginatosrInFilter);
                filters.OriginatorFilter.Remove(newOriginatosrNotInFilter);
            }

            public void UpdateSeverityCategoryFilter()
            {
                // Saves the current state of the mask object; nothing here changes the masks
                // first.
                categoryMasks.Save();
            }

            public void UpdateProcessThreadsFilter(
                HashSet<UInt32> selectedPids,
                HashSet<UInt32> unselectedPids,
                HashSet<Tuple<UInt32, UInt32>> selectedTids,
                HashSet<Tuple<UInt32, UInt32>> unselectedTids)
            {
                // Same mapping as originators: unselected ids are added to PidTidFilter and
                // selected ids removed, each limited to the ids this half knows.
                HashSet<UInt32> pidsNewInFilter = new HashSet<UInt32>(allPids.Intersect(unselectedPids));
                HashSet<UInt32> pidsNewNotInFilter = new HashSet<UInt32>(allPids.Intersect(selectedPids));
                HashSet<Tuple<UInt32, UInt32>> tidsNewInFilter = new HashSet<Tuple<UInt32, UInt32>>(
                                                                        allPidTids.Intersect(unselectedTids));
                HashSet<Tuple<UInt32, UInt32>> tidsNewNotInFilter = new HashSet<Tuple<UInt32, UInt32>>(
                                                                        allPidTids.Intersect(selectedTids));
                // Thread pairs are updated before process ids, and within each kind the add comes
                // before the remove.
                filters.PidTidFilter.AddProcessThreadIDs(tidsNewInFilter);
                filters.PidTidFilter.RemoveProcessThreadIDs(tidsNewNotInFilter);
                filters.PidTidFilter.AddProcessIDs(pidsNewInFilter);
                filters.PidTidFilter.RemoveProcessIDs(pidsNewNotInFilter);
            }

            #endregion
            #region help methods

            /// <summary>
            /// Null sets in the input are skipped. With seen values {A, B} and filter values {C},
            /// allOriginators becomes {A, B, C} and notInFilterOriginators becomes {A, B}.
            /// </summary>
            private void InitOriginatorsSets(IEnumerable<HashSet<String>> originators)
            {
                allOriginators = new HashSet<String>();
                foreach (HashSet<String> originator in originators)
                {
                    if (originator != null)
                    {
                        allOriginators.UnionWith(originator);
                    }
                }
                // inFilterOriginators is whatever OriginatorFilter.Values returns, and the
                // OriginatorsInFilter property hands that same object out.
                inFilterOriginators = filters.OriginatorFilter.Values;
                // The Count checks only skip the union and difference when the filter is empty;
                // the outcome is the same, with every known originator counted as not in the
                // filter.
                if (inFilterOriginators.Count != 0)
                {
                    allOriginators.UnionWith(inFilterOriginators);
                }
                notInFilterOriginators = new HashSet<String>(allOriginators);
                if (inFilterOriginators.Count != 0)
                {
                    notInFilterOriginators.ExceptWith(inFilterOriginators);
                }
            }

            /// <summary>
            /// Keeps only the StandardLogging and Diagnostic entries with non-null sets; the query
            /// is deferred and runs when InitOriginatorsSets enumerates it.
            /// </summary>
            public static IEnumerable<HashSet<String>> LoggingOriginators(
                Dictionary<MessageType, HashSet<String>> map)
            {
                return map.Where(item => (item.Key == MessageType.StandardLogging) ||
                                                    (item.Key == MessageType.Diagnostic))
                                        .Where(item => (item.Value != null))
                                        .Select(item => item.Value);
            }

            /// <summary>
            /// Infra counterpart of LoggingOriginators, keeping InfraStateTracking and
            /// InfraLifecycle entries with non-null sets.
            /// </summary>
            public static IEnumerable<HashSet<String>> InfraOriginators(
                Dictionary<MessageType, HashSet<String>> map)
            {
                return map.Where(item => (item.Key == MessageType.InfraStateTracking) ||
                                                    (item.Key == MessageType.InfraLifecycle))
                                        .Where(item => (item.Value != null))
                                        .Select(item => item.Value);
            }

            /// <summary>
            /// Pairs are handled first and process ids are taken from them. For example pairs
            /// (10,1), (10,2), (20,5) give allPids {10, 20}; if the filter's ProcessIDs holds {30},
            /// allPids becomes {10, 20, 30} and notInFilterPids {10, 20}.
            /// </summary>
            private void InitPidTidSets(IEnumerable<HashSet<Tuple<UInt32, UInt32>>> pidTids)
            {
                allPidTids = new HashSet<Tuple<UInt32, UInt32>>();
                foreach (HashSet<Tuple<UInt32, UInt32>> pidTidSet in pidTids)
                {
                    if (pidTidSet != null)
                    {
                        allPidTids.UnionWith(pidTidSet);
                    }
                }
                // As with originators, the in-filter pairs are kept as the object PidTidFilter
                // returns, and filter pairs missing from the file are added to allPidTids.
                inFilterPidTids = filters.PidTidFilter.ProcessThreadIDs;
                if (inFilterPidTids.Count != 0)
                {
                    allPidTids.UnionWith(inFilterPidTids);
                }
                notInFilterPidTids = new HashSet<Tuple<UInt32, UInt32>>(allPidTids);
                if (inFilterPidTids.Count != 0)
                {
                    notInFilterPidTids.ExceptWith(inFilterPidTids);
                }
                // Process ids come only from the known pairs and the filter's ProcessIDs; process
                // ids in the filter's pairs are therefore counted too, because those pairs were
                // merged into allPidTids first.
                allPids = new HashSet<UInt32>(allPidTids.Select(item => item.Item1));
                inFilterPids = filters.PidTidFilter.ProcessIDs;
                if (inFilterPids.Count != 0)
                {
                    allPids.UnionWith(inFilterPids);
                }
                notInFilterPids = new HashSet<UInt32>(allPids);
                if (inFilterPids.Count != 0)
                {
                    notInFilterPids.ExceptWith(inFilterPids);
                }
            }

            /// <summary>
            /// Same selection of message types as LoggingOriginators, applied to the process/thread
            /// map; unlike that method it is private and not static.
            /// </summary>
            private IEnumerable<HashSet<Tuple<UInt32, UInt32>>> LoggingProcessThreadIDs(
                Dictionary<MessageType, HashSet<Tuple<UInt32, UInt32>>> map)
            {
                return map.Where(item => (item.Key == MessageType.StandardLogging) ||
                                                    (item.Key == MessageType.Diagnostic))
                                        .Where(item => (item.Value != null))
                                        .Select(item => item.Value);
            }

            /// <summary>
            /// Infra counterpart of LoggingProcessThreadIDs, selecting InfraStateTracking and
            /// InfraLifecycle entries with non-null sets.
            /// </summary>
            private IEnumerable<HashSet<Tuple<UInt32, UInt32>>> InfraProcessThreadIDs(
                Dictionary<MessageType, HashSet<Tuple<UInt32, UInt32>>> map)
            {
                return map.Where(item => (item.Key == MessageType.InfraStateTracking) ||
                                                    (item.Key == MessageType.InfraLifecycle))
                                        .Where(item => (item.Value != null))
                                        .Select(item => item.Value);
            }

            #endregion
        } // FiltersSetEditData class end
    }
}
