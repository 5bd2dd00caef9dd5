/*
 * Messenger message carrying a list of engine Service objects; the list reference is kept as given
 * and only the constructor sets it.
 */
using System.Collections.Generic;
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Common;

namespace WaveEditor.Core.Messages
{
    public class RefreshServicesMessage : IMessage
    {
        public List<Service> Services { get; private set; }

        public RefreshServicesMessage(List<Service> services)
        {
            this.Services = services;
        }
    }
}
