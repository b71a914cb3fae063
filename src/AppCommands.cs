/*
 * Builds the application's shared routed commands once, in the static constructor, and exposes
 * each through a read-only static property so XAML and code-behind refer to the same instance.
 * Each Create method makes one command, attaches its key or mouse gesture if it has one, and
 * stores the command in a static field. The properties only return those fields, and static
 * construction finishes before any property can be read, so none of them returns an unbuilt
 * command. Routed commands carry no handling logic; whichever element adds a CommandBinding for
 * one supplies its Execute and CanExecute.
 */
using System.Windows.Input;

namespace Rendario.Infra.LogViewer
{
    public class AppCommands
    {
        /// <summary>
        /// Holds no state, because every other member is static, so creating an instance adds
        /// nothing to the commands.
        /// </summary>
        public AppCommands()
        {
        }

        /// <summary>
        /// Backing fields for the commands; each is assigned exactly once, by its own Create method
        /// during static construction, and never reassigned.
        /// </summary>
        private static RoutedUICommand openOnline;
        private static RoutedCommand doubleClickProperties;
        private static RoutedUICommand filtersCmd;
        private static RoutedUICommand deleteFiltersCmd;
        private static RoutedUICommand highLightFiltersCmd;
        private static RoutedCommand findNextCmd;
        private static RoutedCommand findPrevCmd;
        private static RoutedCommand autoSizeMessageViewCmd;
        private static RoutedCommand bookmarkCmd;
        private static RoutedCommand findNextBookmarkCmd;
        private static RoutedCommand findPrevBookmarkCmd;
        private static RoutedCommand clearBookmarksCmd;
        private static RoutedCommand setLastRangeCmd;
        private static RoutedCommand setAtCmd;
        private static RoutedCommand setFromNowRangeCmd;
        private static RoutedCommand setEntireRangeCmd;
        private static RoutedCommand saveAllCmd;

        /// <summary>
        /// Runs before the first access to any static member, so every public property returns a
        /// built command. The call order does not matter, because no Create method reads another's
        /// field.
        /// </summary>
        static AppCommands()
        {
            CreateOpenOnlineCmd();
            CreateDoubleClickPropertiesCmd();
            CreateFiltersCmd();
            CreateDeleteFiltersCmd();
            CreateHighLightFiltersCmd();
            CreateFindNextCmd();
            CreateFindPrevCmd();
            CreateAutoSizeMessageViewCmd();
            CreateBookmarkCmd();
            CreateFindNextBookmarkCmd();
            CreateFindPrevBookmarkCmd();
            CreateClearBookmarksCmd();
            CreateLastRangeCmd();
            CreateAtCmd();
            CreateFromNowRangeCmd();
            CreateEntireRangeCmd();
            CreateSaveAllCmd();
        }

        private static void CreateOpenOnlineCmd()
        {
            // The third argument is only the display string shown beside menu items; the key and
            // modifiers decide what actually triggers the command.
            KeyGesture kgOpenOnline = new KeyGesture(Key.O, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+O");
            // A RoutedUICommand carries menu text, and the underscore marks the access key, here
            // N.
            openOnline = new RoutedUICommand("Open O_nline...", "OpenOnline", typeof(AppCommands));
            openOnline.InputGestures.Add(kgOpenOnline);
        }

        private static void CreateDeleteFiltersCmd()
        {
            KeyGesture kgDeleteFilters = new KeyGesture(Key.D, ModifierKeys.Control, "Ctrl+D");
            // The second argument is the command's Name, which is separate from the displayed
            // text.
            deleteFiltersCmd = new RoutedUICommand("_Delete filters...", "Delete filters", typeof(AppCommands));
            deleteFiltersCmd.InputGestures.Add(kgDeleteFilters);
        }

        private static void CreateFiltersCmd()
        {
            KeyGesture kgFilters = new KeyGesture(Key.I, ModifierKeys.Control, "Ctrl+I");
            filtersCmd = new RoutedUICommand("_Include/Exclude Filters...", "Include/Exclude Filters", typeof(AppCommands));
            filtersCmd.InputGestures.Add(kgFilters);
        }

        private static void CreateHighLightFiltersCmd()
        {
            KeyGesture kgHighLightFilters = new KeyGesture(Key.H, ModifierKeys.Control, "Ctrl+H");
            highLightFiltersCmd = new RoutedUICommand("_HighLight Filters...", "HighLight Filters", typeof(AppCommands));
            highLightFiltersCmd.InputGestures.Add(kgHighLightFilters);
        }

        private static void CreateDoubleClickPropertiesCmd()
        {
            // A plain left double-click with no modifier matches this gesture, but it triggers the
            // command only where an element on the input route has a CommandBinding for it. Unlike
            // the keyboard commands, it has no display string.
            MouseGesture mgProperties = new MouseGesture(MouseAction.LeftDoubleClick, ModifierKeys.None);
            doubleClickProperties = new RoutedCommand("DoubleClickProperties", typeof(AppCommands));
            doubleClickProperties.InputGestures.Add(mgProperties);
        }

        private static void CreateFindNextCmd()
        {
            // F3 and Shift+F3 form a pair: the key is the same and Shift selects the reverse
            // direction. F2 and Shift+F2 do the same for bookmarks.
            KeyGesture kgFindNext = new KeyGesture(Key.F3, ModifierKeys.None, "F3");
            findNextCmd = new RoutedCommand("FindNext", typeof(AppCommands));
            findNextCmd.InputGestures.Add(kgFindNext);
        }

        private static void CreateFindPrevCmd()
        {
            KeyGesture kgFindPrev = new KeyGesture(Key.F3, ModifierKeys.Shift, "Shift+F3");
            findPrevCmd = new RoutedCommand("FindPrev", typeof(AppCommands));
            findPrevCmd.InputGestures.Add(kgFindPrev);
        }

        private static void CreateAutoSizeMessageViewCmd()
        {
            // Key.Add is the numeric keypad plus key, so Control with the main-row plus key does
            // not match this gesture.
            KeyGesture kgAddCmd = new KeyGesture(Key.Add, ModifierKeys.Control, "Ctrl+Add");
            autoSizeMessageViewCmd = new RoutedCommand("AutoSizeMessageView", typeof(AppCommands));
            autoSizeMessageViewCmd.InputGestures.Add(kgAddCmd);
        }

        private static void CreateBookmarkCmd()
        {
            KeyGesture kgBookmark = new KeyGesture(Key.F9, ModifierKeys.None, "F9");
            bookmarkCmd = new RoutedCommand("Bookmark", typeof(AppCommands));
            bookmarkCmd.InputGestures.Add(kgBookmark);
        }

        private static void CreateFindNextBookmarkCmd()
        {
            KeyGesture kgFindNextBookmark = new KeyGesture(Key.F2, ModifierKeys.None, "F2");
            findNextBookmarkCmd = new RoutedCommand("FindNextBookmark", typeof(AppCommands));
            findNextBookmarkCmd.InputGestures.Add(kgFindNextBookmark);
        }

        private static void CreateFindPrevBookmarkCmd()
        {
            KeyGesture kgFindPrevBookmark = new KeyGesture(Key.F2, ModifierKeys.Shift, "Shift+F2");
            findPrevBookmarkCmd = new RoutedCommand("FindPrevBookmark", typeof(AppCommands));
            findPrevBookmarkCmd.InputGestures.Add(kgFindPrevBookmark);
        }

        private static void CreateClearBookmarksCmd()
        {
            // The field is named clearBookmarks, while the command's Name is DeleteBookmarks and
            // its property is DeleteBookmarksCmd. Search by all three names when tracing where it
            // is used.
            KeyGesture kgClearBookmarks = new KeyGesture(Key.F10, ModifierKeys.None, "F10");
            clearBookmarksCmd = new RoutedCommand("DeleteBookmarks", typeof(AppCommands));
            clearBookmarksCmd.InputGestures.Add(kgClearBookmarks);
        }

        private static void CreateLastRangeCmd()
        {
            // The four range commands share Control+Shift and differ only in the letter: L, P, N
            // and A.
            KeyGesture kgLastRange = new KeyGesture(Key.L, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+L");
            setLastRangeCmd = new RoutedCommand("SetLastRange", typeof(AppCommands));
            setLastRangeCmd.InputGestures.Add(kgLastRange);
        }

        private static void CreateFromNowRangeCmd()
        {
            KeyGesture kgFromNowRange = new KeyGesture(Key.N, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+N");
            setFromNowRangeCmd = new RoutedCommand("SetFromNowRange", typeof(AppCommands));
            setFromNowRangeCmd.InputGestures.Add(kgFromNowRange);
        }

        private static void CreateEntireRangeCmd()
        {
            KeyGesture kgEntireRange = new KeyGesture(Key.A, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+A");
            setEntireRangeCmd = new RoutedCommand("SetEntireRange", typeof(AppCommands));
            setEntireRangeCmd.InputGestures.Add(kgEntireRange);
        }

        private static void CreateAtCmd()
        {
            KeyGesture kgAt = new KeyGesture(Key.P, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+P");
            setAtCmd = new RoutedCommand("SetAt", typeof(AppCommands));
            setAtCmd.InputGestures.Add(kgAt);
        }


        private static void CreateSaveAllCmd()
        {
            // Has no input gesture, so no key press triggers it through the command itself. A
            // control whose Command is set to it, or an input binding, must invoke it.
            saveAllCmd = new RoutedCommand("SaveAll", typeof(AppCommands));
        }

        /// <summary>
        /// Only OpenOnline and the three filter commands are RoutedUICommand with menu text; the
        /// rest are plain RoutedCommand.
        /// </summary>
        public static RoutedUICommand OpenOnline { get { return openOnline; } }

        public static RoutedCommand DoubleClickProperties { get { return doubleClickProperties; } }

        public static RoutedUICommand DeleteFiltersCmd { get { return deleteFiltersCmd; } }

        public static RoutedUICommand FiltersCmd { get { return filtersCmd; } }

        public static RoutedUICommand HighLightFiltersCmd { get { return highLightFiltersCmd; } }

        public static RoutedCommand FindNextCmd { get { return findNextCmd; } }

        public static RoutedCommand FindPrevCmd { get { return findPrevCmd; } }

        public static RoutedCommand AutoSizeMessageViewCmd { get { return autoSizeMessageViewCmd; } }

        public static RoutedCommand BookmarkCmd { get { return bookmarkCmd; } }

        public static RoutedCommand FindNextBookmarkCmd { get { return findNextBookmarkCmd; } }

        public static RoutedCommand FindPrevBookmarkCmd { get { return findPrevBookmarkCmd; } }

        public static RoutedCommand DeleteBookmarksCmd { get { return clearBookmarksCmd; } }

        public static RoutedCommand SetLastRangeCmd { get { return setLastRangeCmd; } }

        public static RoutedCommand SetAtCmd { get { return setAtCmd; } }

        /// <summary>
        /// Exposed as SetFromNowCmd, while the field and the command's Name include the word Range.
        /// </summary>
        public static RoutedCommand SetFromNowCmd { get { return setFromNowRangeCmd; } }

        public static RoutedCommand SetEntireRangeCmd { get { return setEntireRangeCmd; } }

        public static RoutedCommand SaveAll { get { return saveAllCmd; } }
    }
}
