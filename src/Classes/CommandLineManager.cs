/*
 * Turns the Log Viewer's command-line arguments into a list of log files to open and into starting
 * filter settings. ProcessFilesToOpen takes the bare arguments and the values after -files=, and
 * expands files, directories and wildcard patterns into full paths. InitStartingFilter parses
 * -proc=, -severity=, -cat=, -origin=, -include= and -exclude= into a new instance. CreateFilter
 * then turns that instance, together with the originators and process IDs known per message type,
 * into a SimpleLogFilter. Each token's value is split on ';', and a token may be given several
 * times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// Class to manage command line arguments and transform them into settings for Log Viewer
    /// </summary>
    public class CommandLineManager
    {
        /// <summary>
        /// Included input data
        /// </summary>
        public List<String> IncludeData { get; set; }
        /// <summary>
        /// Excluded input data
        /// </summary>
        public List<String> ExcludeData { get; set; }
        /// <summary>
        /// Selected process IDs
        /// </summary>
        public HashSet<UInt32> ProcIDs { get; set; }
        /// <summary>
        /// Selected originators
        /// </summary>
        public HashSet<String> Originators { get; set; }
        /// <summary>
        /// Included severities per default component ID
        /// </summary>
        public Dictionary<UInt32, UInt32> Severities { get; private set; }
        /// <summary>
        /// Constructs out the class
        /// </summary>
        public CommandLineManager()
        {
            // Only Severities is created here; ProcIDs, Originators, IncludeData and ExcludeData
            // stay null until InitStartingFilter or a caller assigns them, and CreateFilter reads
            // all four.
            Severities = new Dictionary<UInt32, UInt32>();
        }

        /// <summary>
        /// Collects the arguments that do not begin with token and splits each on ';', keeping
        /// argument order; with token "-" this keeps bare arguments such as file paths. Empty
        /// pieces, as from "a;;b", are kept as empty strings.
        /// </summary>
        private static List<String> ExtractDataWithoutToken(String[] args, String token)
        {
            List<String> toret = new List<String>();
            String[] toks;
            foreach (String arg in args.Where(o => !o.StartsWith(token)))
            {
                toks = arg.Split(';');
                toret.AddRange(toks);
            }
            return toret;
        }

        /// <summary>
        /// Collects the values of every argument that begins with token, in argument order, split
        /// on ';'. For example, "-proc=1;2" and "-proc=3" with token "-proc=" give 1, 2, 3.
        /// </summary>
        private static List<String> ExtractDataForToken(String[] args, String token)
        {
            List<String> toret = new List<String>();
            String argToken;
            String[] toks;
            foreach (String arg in args.Where(o => o.StartsWith(token)))
            {
                // Everything after the token; an argument that is exactly the token gives one
                // empty string.
                argToken = arg.Substring(token.Length, arg.Length - token.Length);
                toks = argToken.Split(';');
                toret.AddRange(toks);
            }
            return toret;
        }

        /// <summary>
        /// Unites the originator sets of all message types, skipping null sets, so a name present
        /// under several types appears once.
        /// </summary>
        private static HashSet<String> JoinOriginators(Dictionary<Rendario.Infra.LogReader.MessageType, HashSet<String>> map)
        { 
            var notNullItems = map.Where(item => item.Value != null).Select(item => item.Value);
            HashSet<String> toret = new HashSet<string>();

            foreach (HashSet<String> newset in notNullItems)
            {
                toret.UnionWith(newset);
            }

            return toret;
        }

        private static HashSet<UInt32> JoinProcessIDs(Dictionary<Rendario.Infra.LogReader.MessageType, HashSet<Tuple<UInt32, UInt32>>> map)
        {
            var notNullItems = map.Where(item => item.Value != null).Select(item => item.Value);
            HashSet<Tuple<UInt32, UInt32>> toret = new HashSet<Tuple<uint, uint>>();

            foreach (HashSet<Tuple<UInt32, UInt32>> newset in notNullItems)
            {
                toret.UnionWith(newset);
            }

            // Tuples are united first and then only Item1 of each is kept, so tuples that differ
            // only in Item2 collapse into one ID.
            return new HashSet<uint>(toret.Select(o => o.Item1));
        }

        /// <summary>
        /// Names must match exactly, with case; any other name, including an empty one, gives 0,
        /// which InitStartingFilter treats as invalid.
        /// </summary>
        private static UInt32 GetValueFromSeverityName(String severity)
        {
            if ("Fatal" == severity)
            {
                return 8;
            }
            if ("Error" == severity)
            {
                return 4;
            }
            if ("Warning" == severity)
            {
                return 2;
            }
            if ("Informational" == severity)
            {
                return 1;
            }
            return 0;
        }

        private static UInt32[] GetAllSeverities()
        {
            return new UInt32[]
            {
                8,4,2,1
            };
        }

        /// <summary>
        /// Expands path arguments in three passes: existing plain files become full paths, existing
        /// directories add every *.log file beneath them recursively, and arguments holding '*' or
        /// '?' are matched in a single directory. An argument that is none of these, such as an
        /// empty piece or a missing path, adds nothing.
        /// </summary>
        private static List<string> ProcessFilesToOpenInternal(List<string> args)
        {
            var files = new List<string>(args.Count);
            var anyOfPattern = new char[] { '*', '?' };
            var dirsep = new char[] { '\\', '/' };
            var DirectoryFilesSelector = new Func<string, string, SearchOption, IEnumerable<string>>(
                (dirname, pattern, searchOption) =>
                {
                    // An exception thrown while creating the enumeration, such as for an invalid
                    // pattern, makes that directory contribute no files; the returned sequence
                    // itself is enumerated later by AddRange.
                    try { return Directory.EnumerateFiles(Path.GetFullPath(dirname), pattern, searchOption); }
                    catch { return Enumerable.Empty<string>(); }
                });
            // A name with a wildcard never counts as a file or directory here, so it is handled
            // only by the pattern pass below.
            Func<string, bool> isFile = fname => fname.IndexOfAny(anyOfPattern) == -1 && File.Exists(fname);
            files.AddRange(
                args.Where(isFile)
                .Select((item) => Path.GetFullPath(item))
                );
            Func<string, bool> isDir = dirname => dirname.IndexOfAny(anyOfPattern) == -1 && Directory.Exists(dirname);
            files.AddRange(
                args.Where(isDir)
                .SelectMany(dir => DirectoryFilesSelector(dir, "*.log", SearchOption.AllDirectories))
                );
            foreach (var argPattern in args)
            {
                var starInd = argPattern.IndexOfAny(anyOfPattern);
                if (starInd != -1)
                {
                    try
                    {
                        var pattern = argPattern.Substring(starInd);
                        var dir = argPattern.Substring(0, starInd);
                        // A pattern with no leading path, such as "*.log" or "app*.log", is
                        // searched in the current directory.
                        if (string.IsNullOrWhiteSpace(dir))
                            dir = Directory.GetCurrentDirectory();
                        else
                        {
                            // If the text before the wildcard does not end in a separator, its
                            // last segment belongs to the file pattern: "C:\logs\app*.log" becomes
                            // directory "C:\logs\" with pattern "app*.log", and "app?.log" with no
                            // separator is searched in the current directory. "logs\*.log" stays
                            // directory "logs\" with pattern "*.log".
                            var ind = dir.LastIndexOfAny(dirsep);
                            if (ind < dir.Length - 1)
                            {
                                pattern = dir.Substring(ind + 1) + pattern;
                                dir = ind > -1 ? dir.Substring(0, ind + 1) : Directory.GetCurrentDirectory();
                            }
                        }
                        if (Directory.Exists(dir))
                            files.AddRange(DirectoryFilesSelector(dir, pattern, SearchOption.TopDirectoryOnly));
                    }
                    catch { }
                }
            }
            // Every entry is a full path by now, so a file reached by several arguments is listed
            // once; the comparison is ordinal and case-sensitive.
            return files.Distinct().ToList();
        }

        /// <summary>
        /// Only a leading '-' negates; a bare name or one with '+' is an include, and StripInclude
        /// removes either sign.
        /// </summary>
        private static Boolean IsInclude(String input)
        {
            return !input.StartsWith("-");
        }

        private static String StripInclude(String input)
        {
            if (input.StartsWith("-") || input.StartsWith("+"))
            {
                return input.Substring(1);
            }
            return input;
        }
        private static String StripRegEx(String input)
        {
            if (input.StartsWith("RegEx:"))
            {
                return input.Substring(6);
            }
            return input;
        }
        /// <summary>
        /// Constructs out a filter based on the input arguments
        /// </summary>
        /// <param name="originatorsMap">All originators</param>
        /// <param name="procMap"> All process IDs</param>
        /// <returns>filter</returns>
        public SimpleLogFilter CreateFilter(Dictionary<Rendario.Infra.LogReader.MessageType, HashSet<String>> originatorsMap, Dictionary<Rendario.Infra.LogReader.MessageType, HashSet<Tuple<UInt32, UInt32>>> procMap)
        {
            var toret = new SimpleLogFilter();
            // ProcIDs must be non-null here. The set handed to both process filters is every
            // process ID known from procMap that was not selected: known {10, 20, 30} with
            // -proc=20 gives {10, 30}. Selected IDs absent from procMap never enter it, and with
            // no -proc= the process filters are left untouched.
            if (ProcIDs.Count > 0)
            {
                var excludeProcessIDs = JoinProcessIDs(procMap);
                excludeProcessIDs.UnionWith(ProcIDs);
                excludeProcessIDs.ExceptWith(ProcIDs);
                toret.LoggingProcessThreadFilter.AddProcessIDs(excludeProcessIDs);
                toret.InfraProcessThreadFilter.AddProcessIDs(excludeProcessIDs);
            }
            // Originators are handled the same way: every known originator not named by -origin=
            // is handed to both originator filters.
            if (Originators.Count > 0)
            {
                var excludeOriginators = JoinOriginators(originatorsMap);
                excludeOriginators.UnionWith(Originators);
                excludeOriginators.ExceptWith(Originators);
                toret.LoggingOriginatorFilter.Add(excludeOriginators);
                toret.InfraOriginatorFilter.Add(excludeOriginators);
            }
            // Each of the four severities gets the same category mask in the logging and infra
            // severity filters; a mask of 0 is written too.
            foreach (UInt32 severity in Severities.Keys)
            {
                toret.LoggingSeverityCategoryFilter[severity] = Severities[severity];
                toret.InfraSeverityCategoryFilter[severity] = Severities[severity];
            }
            var includeInput = String.Empty;
            var excludeInput = String.Empty;
            var isTextFilterRegEx = false;
            // Only the first -include= and the first -exclude= value are used; later ones,
            // including further ';'-separated pieces, are ignored.
            if (IncludeData.Count > 0)
            {
                includeInput = IncludeData[0];
            }
            if (ExcludeData.Count > 0)
            {
                excludeInput = ExcludeData[0];
            }
            // One "RegEx:" prefix makes both texts regular expressions: -include=RegEx:err.*
            // -exclude=timeout treats "timeout" as a pattern too. A value of just "RegEx:" sets
            // the flag but is empty after stripping, so it adds no condition.
            if (includeInput.StartsWith("RegEx:") || excludeInput.StartsWith("RegEx:"))
            {
                isTextFilterRegEx = true;
            }
            excludeInput = StripRegEx(excludeInput);
            includeInput = StripRegEx(includeInput);
            // Each branch ANDs its text condition onto the existing ApplicationMsgFilter: exclude
            // only, include only, or both as a nested AND. With both texts empty the filter is
            // returned unchanged.
            if (String.IsNullOrEmpty(includeInput) && !String.IsNullOrEmpty(excludeInput))
            {
                var newCondition = new Rendario.Infra.LogReader.MessageTextFilter(excludeInput, false, isTextFilterRegEx, Rendario.Infra.LogReader.FilterType.Formatted);
                toret.ApplicationMsgFilter = new Rendario.Infra.LogReader.BinaryExpression(toret.ApplicationMsgFilter, Rendario.Infra.LogReader.BinaryOperator.And, newCondition, Rendario.Infra.LogReader.FilterType.Infra);
            }
            else if (!String.IsNullOrEmpty(includeInput) && String.IsNullOrEmpty(excludeInput))
            {
                var newCondition = new Rendario.Infra.LogReader.MessageTextFilter(includeInput, false, isTextFilterRegEx, Rendario.Infra.LogReader.FilterType.Infra);
                toret.ApplicationMsgFilter = new Rendario.Infra.LogReader.BinaryExpression(toret.ApplicationMsgFilter, Rendario.Infra.LogReader.BinaryOperator.And, newCondition, Rendario.Infra.LogReader.FilterType.Infra);
            }
            else if (!String.IsNullOrEmpty(includeInput) && !String.IsNullOrEmpty(excludeInput))
            {
                var newCondition = new Rendario.Infra.LogReader.MessageTextFilter(excludeInput, false, isTextFilterRegEx, Rendario.Infra.LogReader.FilterType.Formatted);
                var includeCondition = new Rendario.Infra.LogReader.MessageTextFilter(includeInput, false, isTextFilterRegEx, Rendario.Infra.LogReader.FilterType.Infra);
                toret.ApplicationMsgFilter = new Rendario.Infra.LogReader.BinaryExpression(toret.ApplicationMsgFilter, Rendario.Infra.LogReader.BinaryOperator.And, new Rendario.Infra.LogReader.BinaryExpression(includeCondition, Rendario.Infra.LogReader.BinaryOperator.And, newCondition, Rendario.Infra.LogReader.FilterType.Infra), Rendario.Infra.LogReader.FilterType.Infra);
            }
            return toret;
        }

        /// <summary>
        /// Returns a list of files to open
        /// </summary>
        /// <param name="args">Input arguments</param>
        /// <returns>List of files</returns>
        public static List<String> ProcessFilesToOpen(String[] args)
        {
            // Every argument not starting with '-' is taken as a path, and "-files=" values are
            // appended after them; other '-' options never reach file processing.
            const string TokenForFix = "-";
            var foundFiles = ExtractDataWithoutToken(args, TokenForFix);

            const string TokenForVariable = "-files=";
            foundFiles.AddRange(ExtractDataForToken(args, TokenForVariable));

            return ProcessFilesToOpenInternal(foundFiles);
        }

        /// <summary>
        /// Initializes starting filters
        /// </summary>
        /// <param name="args">Input arguments</param>
        public static CommandLineManager InitStartingFilter(String[] args)
        {
            CommandLineManager toret = new CommandLineManager();

            //-proc
            String idToken = "-proc=";
            // Each -proc= value must parse as an unsigned 32-bit integer; entries that throw, such
            // as "abc", "-5" or an empty piece, are dropped, so "-proc=12;abc" keeps {12}.
            List<String> foundProcIDs = ExtractDataForToken(args, idToken);
            HashSet<UInt32> correctProcIDs = new HashSet<uint>();
            foreach (String oProcID in foundProcIDs)
            {
                try
                {
                    UInt32 procID = UInt32.Parse(oProcID);
                    correctProcIDs.Add(procID);
                }
                catch (Exception) { }
            }
            toret.ProcIDs = correctProcIDs;

            List<UInt32> correctSeverities = new List<uint>();

            //-severity
            String severityToken = "-severity=";
            List<String> foundSeverities = ExtractDataForToken(args, severityToken);
            UInt32 correcrSeverityID;
            foreach (String severity in foundSeverities)
            {
                // Unknown names are skipped and repeats are kept; a repeat only reapplies the same
                // category bits below.
                correcrSeverityID = GetValueFromSeverityName(severity);
                if (correcrSeverityID != 0)
                {
                    correctSeverities.Add(correcrSeverityID);
                }
            }

            // With at least one valid severity, all four start at mask 0 and only the chosen ones
            // receive categories below, so unchosen severities stay 0.
            if (correctSeverities.Count > 0)
            {
                foreach (UInt32 newSeverity in GetAllSeverities())
                {
                    toret.Severities[newSeverity] = 0;
                }
            }
            else
            {
                // Without any valid -severity=, all four get the ID for "CAT_ALL" and the -cat=
                // loops below do nothing, since they run over the empty severity list.
                foreach (UInt32 newSeverity in GetAllSeverities())
                {
                    toret.Severities[newSeverity] = CategoriesCollection.GetIDByName("CAT_ALL");
                }
            }

            //-cat
            String categoryToken = "-cat=";
            // Category names go through CategoriesCollection.GetIDByName after the sign is
            // stripped; an entry whose lookup throws is skipped.
            List<String> foundCategories = ExtractDataForToken(args, categoryToken);
            //non-negated - add category
            foreach (UInt32 corSev in correctSeverities)
            {
                foreach (String foundCat in foundCategories)
                {
                    try
                    {
                        Boolean isInclude = IsInclude(foundCat);
                        UInt32 corCat = CategoriesCollection.GetIDByName(StripInclude(foundCat));
                        if (isInclude)
                        {
                            toret.Severities[corSev] = toret.Severities[corSev] | corCat;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            //negated - remove category
            UInt32 correctCategory;
            Boolean include;
            // Exclusions run only after every inclusion, so "-cat=-X;X" with -severity=Error still
            // leaves the bits of X cleared for Error (key 4).
            foreach (UInt32 corSev in correctSeverities)
            {
                foreach (String foundCategory in foundCategories)
                {
                    try
                    {
                        include = IsInclude(foundCategory);
                        correctCategory = CategoriesCollection.GetIDByName(StripInclude(foundCategory));
                        if (!include)
                        {
                            // A negated category is removed, whether it was included or not.
                            toret.Severities[corSev] = toret.Severities[corSev] & ~correctCategory;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }


            //-origin
            String originatorToken = "-origin=";
            List<String> foundOriginators = ExtractDataForToken(args, originatorToken);
            // Originator names are kept as given, without validation; duplicates collapse into one
            // entry.
            HashSet<String> correctOriginators = new HashSet<string>(foundOriginators);
            toret.Originators = correctOriginators;

            //-include
            String includeToken = "-include=";
            List<String> foundIncludes = ExtractDataForToken(args, includeToken);
            // Include and exclude texts are kept in argument order; CreateFilter reads only the
            // first of each.
            List<String> correctIncludes = new List<string>(foundIncludes);
            toret.IncludeData = correctIncludes;

            //-exclude
            String excludeToken = "-exclude=";
            List<String> foundExcludes = ExtractDataForToken(args, excludeToken);
            List<String> correctExcludes = new List<string>(foundExcludes);
            toret.ExcludeData = correctExcludes;


            return toret;
        }

        /// <summary>
        /// Check if input requires help
        /// </summary>
        /// <param name="args">Input data</param>
        /// <returns>True if application should exit</returns>
        public static Boolean CheckHelpRequest(String[] args)
        {
            // Returns false for every input, so no argument makes the caller exit here.
            return false;
        }

    }

}
