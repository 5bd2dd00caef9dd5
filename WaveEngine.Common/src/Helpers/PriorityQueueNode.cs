using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace WaveEngine.Common.Helpers
{
    /// <summary>
    /// Provides the base class for Priority Queue items
    /// </summary>
    public class PriorityQueueNode
    {
        /// <summary>
        /// Gets or sets the priority
        /// </summary>
        public double Priority { set; get; }

        /// <summary>
        /// Insertion Index used to add to queus in proper order
        /// </summary>
        public long InsertionIndex { set; get; }

        /// <summary>
        /// Index used internally to remove from queue
        /// </summary>
        public int QueueIndex { set; get; }
    }
}
