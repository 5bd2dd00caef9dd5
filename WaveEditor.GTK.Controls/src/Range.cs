/*
 * Holds a closed interval of comparable values and keeps start no greater than end, checking the
 * constructor arguments and each setter.
 */
using System;

namespace WaveEditor.GTK.Controls
{
    public class Range<T> where T : IComparable
    {
        private T start;
        private T end;

        public Range(T start, T end)
        {
            CheckRange(start, end);
            this.start = start;
            this.end = end;
        }

        public T Start
        {
            get { return start; }

            set
            {
                if (CheckRange(value, end))
                {
                    start = value;
                }
            }
        }

        public T End
        {
            get { return end; }

            set
            {
                if (CheckRange(start, value))
                {
                    end = value;
                }
            }
        }

        public override string ToString()
        {
            return string.Format("[{0}, {1}]", Start, End);
        }

        /// <summary>
        /// Subtracts Start from End at run time through dynamic, then converts the result back to
        /// T; for example, a Range&lt;int&gt; from 2 to 7 gives 5.
        /// </summary>
        public T Length()
        {
            return (T)Convert.ChangeType((dynamic) End - Start, typeof(T));
        }

        /// <summary>
        /// Throws ArgumentException when s is greater than e and otherwise returns true, so a
        /// rejected setter value leaves the old bound in place and the setters' if never sees
        /// false.
        /// </summary>
        private bool CheckRange(T s, T e)
        {
            if (s.CompareTo(e) > 0)
            {
                throw new ArgumentException("Start should be lower or equal than end");
            }
            return true;
        }
    }
}
