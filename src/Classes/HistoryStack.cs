using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// Stack for time line zoom history
    /// </summary>
    public class HistoryStack : INotifyPropertyChanged
    {
        /// <summary>
        /// Newest entry first; each entry holds (unitSize, windowStart).
        /// </summary>
        private LinkedList<Tuple<double, double>> stack;
        /// <summary>
        /// Create a new stack
        /// </summary>
        public HistoryStack()
        {
            this.stack = new LinkedList<Tuple<double, double>>();
        }
        /// <summary>
        /// Push an item onto the stack
        /// </summary>
        /// <param name="unitSize">Size of unit</param>
        /// <param name="windowStart">Start of the scroll window</param>
        public void Push(double unitSize, double windowStart)
        {
            // IsUsed is raised only when the first entry is added.
            if (stack.Count == 0)
            {
                this.stack.AddFirst(new Tuple<double, double>(unitSize, windowStart));
                this.IsUsed = true;
                this.OnPropertyChanged("IsUsed");
            }
            else
            {
                // An entry is skipped as a near-duplicate of the top when the unit size matches to
                // 3 decimals and the start is within 50. Example: (1.0004, 120) after (1.0, 100)
                // is not added.
                if (Math.Round(stack.First.Value.Item1, 3) != Math.Round(unitSize, 3) || Math.Abs(stack.First.Value.Item2 - windowStart) > 50)
                {
                    // Capacity is 500; when full, the oldest entry makes room for the new one.
                    if (this.stack.Count == 500)
                    {
                        this.stack.RemoveLast();
                    }
                    this.stack.AddFirst(new Tuple<double, double>(unitSize, windowStart));
                }
            }
        }

        /// <summary>
        /// Get an item from the stack
        /// </summary>
        /// <returns>the last item in stack</returns>
        public Tuple<double, double> Pop()
        {
            // Popping the last entry clears IsUsed. Popping an empty stack throws.
            if (this.stack.Count == 1)
            {
                this.IsUsed = false;
                this.OnPropertyChanged("IsUsed");
            }
            Tuple<double, double> toret = this.stack.First.Value;
            this.stack.RemoveFirst();
            return toret;
        }
        /// <summary>
        /// Get an info if the stack is not empty
        /// </summary>
        public bool IsUsed { get; set; }
        #region INotifyPropertyChanged Members

        protected void OnPropertyChanged(String prop)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        /// <summary>
        /// PropertyChanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
