/*
 * Exception type that carries only a message and is marked serializable.
 */
using System;

namespace WaveEditor.Exporter.Utils
{
    [Serializable]
    class OutOfSpaceException : Exception
    {
        public OutOfSpaceException(string message) : base(message)
        {
        }
    }
}
