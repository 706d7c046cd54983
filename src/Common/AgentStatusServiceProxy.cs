/*
 * Lazily builds a single WCF channel factory for a named pipe to a fixed local endpoint, with pipe
 * security turned off, and hands out channels created from it. The factory is shared by every
 * GetProxy call on the instance. Dispose closes it and falls back to Abort if Close throws.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Common
{
    using System;
    using System.ServiceModel;
    using ElteLix.ManagedPrintServices.Client.Agent.Contracts;

    public sealed class AgentStatusServiceProxy : IDisposable
    {
        private ChannelFactory<IAgentStatusService> pipeFactory;

        /// <summary>
        /// Guards only the first creation of the factory; later reads skip the lock once the field
        /// is set.
        /// </summary>
        private readonly object factoryLocker = new object();

        public AgentStatusServiceProxy()
        {
        }

        public void Dispose()
        {
            if (pipeFactory == null)
            {
                return;
            }

            // Stays false when Close throws, so the finally block aborts the factory while the
            // exception still propagates.
            var channelClosed = false;

            try
            {
                pipeFactory.Close();
                channelClosed = true;
            }
            finally 
            {
                if (!channelClosed)
                {
                    pipeFactory.Abort();
                }
            }
        }

        public IAgentStatusService GetProxy()
        {
            // Each call creates a new channel from the shared factory, and the caller owns closing
            // it.
            return PipeFactory.CreateChannel();
        }

        private ChannelFactory<IAgentStatusService> PipeFactory
        {
            get
            {
                if (pipeFactory == null)
                {
                    // Double-checked: the second null test stops two threads that both passed the
                    // outer test from building two factories.
                    lock (factoryLocker)
                    {
                        if (pipeFactory == null)
                        {
                            var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                            var address = new EndpointAddress(@"net.pipe://localhost/ElteLix/Agent/Service/AgentStatus");
                            pipeFactory = new ChannelFactory<IAgentStatusService>(binding, address);
                        }
                    }
                }

                return pipeFactory;
            }
        }
    }
}
