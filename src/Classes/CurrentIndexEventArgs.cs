using System;
using System.Windows.Threading;

namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// Event args storing an information about the index in the log viewer
    /// </summary>
    public class CurrentIndexEventArgs
    {
        /// <summary>
        /// Shared instance for the state with no open files; all values are zero.
        /// </summary>
        public static readonly CurrentIndexEventArgs Empty = new CurrentIndexEventArgs();

        ///<summary>
        ///Returns if there are open files
        ///</summary>
        public bool HasOpenFiles { get; private set; }
        ///<summary>
        ///Current Index
        ///</summary>
        public Int32 CurrentIndex { get; private set; }
        /// <summary>
        /// Top visible index
        /// </summary>
        public Int32 TopIndex { get; private set; }
        /// <summary>
        /// Number of visible elements in window
        /// </summary>
        public Int32 NumOfVisible { get; private set; }

        /// <summary>
        /// Only used for Empty, so it is the only way to get HasOpenFiles false.
        /// </summary>
        private CurrentIndexEventArgs()
        {
            CurrentIndex = 0;
            TopIndex = 0;
            NumOfVisible = 0;
            HasOpenFiles = false;
        }

        /// <summary>
        /// Create new CurrentIndexEventArgs with no top item and no visible items
        /// </summary>
        /// <param name="currentIndex">Index of selected item</param>
        public CurrentIndexEventArgs(Int32 currentIndex)
        {
            this.CurrentIndex = currentIndex;
            this.TopIndex = 0;
            this.NumOfVisible = 0;
            HasOpenFiles = true;
        }

        /// <summary>
        /// Create new CurrentIndexEventArgs
        /// </summary>
        /// <param name="currentIndex">Index of selected item</param>
        /// <param name="topIndex">Index of top item</param>
        /// <param name="numOfVisible">Number of visible items in window</param>
        public CurrentIndexEventArgs(Int32 currentIndex, Int32 topIndex, Int32 numOfVisible)
        {
            this.CurrentIndex = currentIndex;
            this.TopIndex = topIndex;
            this.NumOfVisible = numOfVisible;
            HasOpenFiles = true;
        }

        ///<summary>
        ///Dumps state into a string
        ///</summary>
        public override String ToString()
        {
            // Example output: "C=5 T=0 NV=20".
            return String.Format("C={0} T={1} NV={2}", CurrentIndex, TopIndex, NumOfVisible);
        }
    }
}
