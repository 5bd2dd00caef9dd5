using System;
using System.Collections.Generic;
using System.Linq;
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Services
{
    /// <summary>
    /// Carries messages between the editor's parts: each recipient registers an action for a message
    /// type, and every message sent of that type reaches the actions registered for it, on the
    /// sender's thread, in the order they were registered.
    /// </summary>
    public class MessengerService
    {
        /// <summary>
        /// The registrations by message type.
        /// </summary>
        private readonly Dictionary<Type, List<Registration>> registrations = new Dictionary<Type, List<Registration>>();

        /// <summary>
        /// Registers an action of a recipient for a message type.
        /// </summary>
        /// <typeparam name="T">The message type.</typeparam>
        /// <param name="recipient">The recipient, the key of <see cref="Unregister{T}(object)"/>.</param>
        /// <param name="action">The action that receives each message.</param>
        /// <param name="keepTargetAlive">As the callers pass it: a registration holds its recipient
        /// until it is unregistered either way.</param>
        public void Register<T>(object recipient, Action<T> action, bool keepTargetAlive = false)
            where T : IMessage
        {
            lock (this.registrations)
            {
                List<Registration> list;
                if (!this.registrations.TryGetValue(typeof(T), out list))
                {
                    list = new List<Registration>();
                    this.registrations.Add(typeof(T), list);
                }

                list.Add(new Registration { Recipient = recipient, Action = message => action((T)message) });
            }
        }

        /// <summary>
        /// Removes every action of a recipient for a message type.
        /// </summary>
        /// <typeparam name="T">The message type.</typeparam>
        /// <param name="recipient">The recipient.</param>
        public void Unregister<T>(object recipient)
            where T : IMessage
        {
            lock (this.registrations)
            {
                List<Registration> list;
                if (this.registrations.TryGetValue(typeof(T), out list))
                {
                    list.RemoveAll(r => r.Recipient == recipient);
                }
            }
        }

        /// <summary>
        /// Sends a message to the actions registered for its type (the type of the message itself).
        /// </summary>
        /// <typeparam name="T">The message type.</typeparam>
        /// <param name="message">The message.</param>
        public void Send<T>(T message)
            where T : IMessage
        {
            Registration[] targets;
            lock (this.registrations)
            {
                List<Registration> list;
                if (!this.registrations.TryGetValue(message.GetType(), out list))
                {
                    return;
                }

                // A copy, so an action may register or unregister while the message goes round.
                targets = list.ToArray();
            }

            foreach (var target in targets)
            {
                target.Action(message);
            }
        }

        /// <summary>
        /// Sends a message on behalf of a sender; the sender receives it too when registered.
        /// </summary>
        /// <typeparam name="T">The message type.</typeparam>
        /// <param name="sender">The sender.</param>
        /// <param name="message">The message.</param>
        public void Send<T>(object sender, T message)
            where T : IMessage
        {
            this.Send(message);
        }

        /// <summary>
        /// One recipient's action for a message type.
        /// </summary>
        private class Registration
        {
            public object Recipient;

            public Action<object> Action;
        }
    }
}
