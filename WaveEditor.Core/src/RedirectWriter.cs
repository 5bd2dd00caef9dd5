/*
 * Turns text written to a StringWriter into callbacks: each overridden Write hands the value's
 * string form to OnWrite, and each overridden WriteLine hands it over with Environment.NewLine
 * appended. Only the char-array overloads also store text in the StringWriter's own buffer.
 */
using System;
using System.IO;

namespace WaveEditor.Core
{
    public class RedirectWriter : StringWriter
    {
        /// <summary>
        /// Receives each written piece; while it is null, writes through the scalar overloads are
        /// dropped.
        /// </summary>
        public Action<string> OnWrite;

        /// <summary>
        /// Value-type arguments are never null, so only a null string or a missing OnWrite
        /// suppresses the callback.
        /// </summary>
        private void WriteGeneric<T>(T value)
        {
            if (value != null && this.OnWrite != null)
            {
                this.OnWrite(value.ToString());
            }
        }

        public override void Write(char value)
        {
            this.WriteGeneric(value);
        }

        public override void Write(string value)
        {
            this.WriteGeneric(value);
        }

        public override void Write(bool value)
        {
            this.WriteGeneric(value);
        }

        public override void Write(int value)
        {
            this.WriteGeneric(value);
        }

        public override void Write(double value)
        {
            this.WriteGeneric(value);
        }

        public override void Write(long value)
        {
            this.WriteGeneric(value);
        }
    
        /// <summary>
        /// WriteLine(42) yields "42" followed by Environment.NewLine, while WriteLine((string)null)
        /// sends nothing, not even the line break.
        /// </summary>
        private void WriteLineGeneric<T>(T value)
        {
            if (value != null && this.OnWrite != null)
            {
                this.OnWrite(value + Environment.NewLine);
            }
        }

        public override void WriteLine(char value)
        {
            this.WriteLineGeneric(value);
        }

        public override void WriteLine(string value)
        {
            this.WriteLineGeneric(value);
        }

        public override void WriteLine(bool value)
        {
            this.WriteLineGeneric(value);
        }

        public override void WriteLine(int value)
        {
            this.WriteLineGeneric(value);
        }

        public override void WriteLine(double value)
        {
            this.WriteLineGeneric(value);
        }

        public override void WriteLine(long value)
        {
            this.WriteLineGeneric(value);
        }
        
        /// <summary>
        /// base.Write runs first, so an out-of-range index or count throws before OnWrite is
        /// called; then the count chars starting at index are copied into a new string.
        /// </summary>
        public override void Write(char[] buffer, int index, int count)
        {
            base.Write(buffer, index, count);
            char[] process = new char[count];
            for (int i = 0; i < count; i++)
            {
                process[i] = buffer[index + i];
            }

            this.WriteGeneric(new string(process));
        }

        /// <summary>
        /// Stores the slice in the base buffer without a line break, then forwards it to OnWrite
        /// with Environment.NewLine appended.
        /// </summary>
        public override void WriteLine(char[] buffer, int index, int count)
        {
            base.Write(buffer, index, count);
            char[] process = new char[count];
            for (int i = 0; i < count; i++)
            {
                process[i] = buffer[index + i];
            }

            this.WriteLineGeneric(new string(process));
        }
    }
}
