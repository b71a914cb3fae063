/*
 * Builds the two filter expressions a log view applies: one for application messages and one for
 * infrastructure messages. SimpleLogFilter owns a single message-text filter and two FiltersSet
 * instances. Each expression is an AND of one set's severity/category, originator and
 * process/thread filters with the shared text filter. FiltersSet creates those three filters for
 * one log kind, choosing include or exclude mode and the starting category mask from its two
 * flags.
 */
using System;
using Rendario.Infra.LogReader;

namespace Rendario.Infra.LogViewer.Classes {
    [Serializable]
    public class SimpleLogFilter : LogFilter {
        /// <summary>
        /// Shared by both expressions, so one text filter applies to application and infrastructure
        /// messages alike.
        /// </summary>
        MessageTextFilter msgFilter;
        FiltersSet loggingFilters;
        FiltersSet infraFilters;

        public SimpleLogFilter() {
            msgFilter = new MessageTextFilter(String.Empty);
            loggingFilters = new FiltersSet(false, false);
            infraFilters = new FiltersSet(true, false);

            // Both expressions are built once here, from the same filter instances that the
            // properties below return; the getters never create new filters.
            this.ApplicationMsgFilter = CreateFilterExpression(msgFilter, loggingFilters);
            this.InfrastructureMsgFilter = CreateFilterExpression(msgFilter, infraFilters);
        }

        public FiltersSet InfraFilters { get { return infraFilters; } }
        public FiltersSet LoggingFilters { get { return loggingFilters; } }

        public MessageTextFilter MessageFilter { get { return msgFilter; } }

        public OriginatorFilter LoggingOriginatorFilter { get { return loggingFilters.OriginatorFilter; } }
        public OriginatorFilter InfraOriginatorFilter { get { return infraFilters.OriginatorFilter; } }

        public SeverityCategoryFilter LoggingSeverityCategoryFilter { get { return loggingFilters.SeverityCategoryFilter; } }
        public SeverityCategoryFilter InfraSeverityCategoryFilter { get { return infraFilters.SeverityCategoryFilter; } }

        public ProcessThreadFilter LoggingProcessThreadFilter { get { return loggingFilters.PidTidFilter; } }
        public ProcessThreadFilter InfraProcessThreadFilter { get { return infraFilters.PidTidFilter; } }

        /// <summary>
        /// Groups the filters as (severity/category AND originator) AND (text AND process/thread),
        /// so all four must match.
        /// </summary>
        private FilterExpression CreateFilterExpression(MessageTextFilter msgFlt, FiltersSet fs) {
            return CombineExpressions(
                        CombineExpressions(fs.SeverityCategoryFilter, fs.OriginatorFilter),
                        CombineExpressions(msgFlt, fs.PidTidFilter));
        }

        private FilterExpression CombineExpressions(FilterExpression lhs, FilterExpression rhs) {
            return new BinaryExpression(lhs, BinaryOperator.And, rhs);
        }
    }

    /// <summary>
    /// Хранит наборы фильтров для системного и прикладного логов.
    /// </summary>
    [Serializable]
    public class FiltersSet {
        private OriginatorFilter originatorFilter;
        private SeverityCategoryFilter severityCategoryFilter;
        private ProcessThreadFilter pidTidFilter;
        private bool isInfraLogging;

        /// <summary>
        /// forHighLightFilter picks the mode. True gives Include filters with a category mask of 0.
        /// False gives Exclude filters with every category of the chosen log kind, which is what
        /// SimpleLogFilter uses for both of its sets.
        /// </summary>
        public FiltersSet(bool infraLogging, bool forHighLightFilter) {
            this.isInfraLogging = infraLogging;

            this.originatorFilter = new OriginatorFilter(forHighLightFilter ? FilterType.Include : FilterType.Exclude);
            this.pidTidFilter = new ProcessThreadFilter(forHighLightFilter ? FilterType.Include : FilterType.Exclude);

            var allCategoriesMask = forHighLightFilter ? 0 :
                                    (infraLogging ? LogReaderDataProvider.InfraAllCategoriesMask : LogReaderDataProvider.LoggingAllCategoriesMask);

            // Severity IDs and the full mask come from the log kind even when the starting mask is
            // 0.
            if (infraLogging)
                this.severityCategoryFilter = new SeverityCategoryFilter(LogReaderDataProvider.InfraSeverityIDs, LogReaderDataProvider.InfraAllCategoriesMask, allCategoriesMask);
            else
                this.severityCategoryFilter = new SeverityCategoryFilter(LogReaderDataProvider.LoggingSeverityIDs, LogReaderDataProvider.LoggingAllCategoriesMask, allCategoriesMask);
        }

        public OriginatorFilter OriginatorFilter { get { return originatorFilter; } }
        public SeverityCategoryFilter SeverityCategoryFilter { get { return severityCategoryFilter; } }
        public ProcessThreadFilter PidTidFilter { get { return pidTidFilter; } }
        public bool IsInfraLogging { get { return isInfraLogging; } }

        /// <summary>
        /// Built on each read from the current severity/category filter, using the infra or logging
        /// factory as isInfraLogging says.
        /// </summary>
        public CategoryMasks CategoryMasks { get { return isInfraLogging ? CategoryMasks.InfraCategoryMasks(severityCategoryFilter) : CategoryMasks.LoggingCategoryMasks(severityCategoryFilter); } }
    }
}
