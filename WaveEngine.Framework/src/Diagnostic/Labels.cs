using System.Collections.Generic;

namespace WaveEngine.Framework.Diagnostic
{
    /// <summary>
    /// Named values that the diagnostics view shows on screen, one line each.
    /// </summary>
    public static class Labels
    {
        /// <summary>
        /// The labels, in the order they were first added.
        /// </summary>
        private static List<KeyValuePair<string, object>> labels = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// Gets the labels, in the order they were first added.
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, object>> All
        {
            get { return labels; }
        }

        /// <summary>
        /// Adds a label, or replaces the value of the label with that name.
        /// </summary>
        /// <param name="name">The label name.</param>
        /// <param name="value">The value shown.</param>
        public static void Add(string name, object value)
        {
            for (int i = 0; i < labels.Count; i++)
            {
                if (labels[i].Key == name)
                {
                    labels[i] = new KeyValuePair<string, object>(name, value);
                    return;
                }
            }

            labels.Add(new KeyValuePair<string, object>(name, value));
        }

        /// <summary>
        /// Removes every label.
        /// </summary>
        public static void Clear()
        {
            labels.Clear();
        }
    }
}
