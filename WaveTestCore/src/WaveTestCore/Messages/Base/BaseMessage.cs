/*
 * Shared base for messages that carry a target Platform.
 */
using System;
using WaveTestCore.Model;

namespace WaveTestCore.Messages.Base
{
    public abstract class BaseMessage: MarshalByRefObject
    {
        public Platform Platform { get; set; }
    }
}
