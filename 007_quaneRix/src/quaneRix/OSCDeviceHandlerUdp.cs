/*
 * Builds one OSC message at a time and sends it over UDP to the endpoint fixed in the constructor,
 * either on its own or wrapped in a bundle. StartNewMessage must be called first, since appending
 * or sending without an address throws. Arguments wait in an index-sorted map until CreateMessage
 * turns them into a message. The address and arguments stay after sending, so the same message can
 * be sent again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using Bespoke.Common.Osc;

namespace quaneRix
{
    class OSCDeviceHandlerUdp : IDisposable
    {
        private IPAddress IPAddress;
        private int Port;
        private Boolean Multicast;
        private IPEndPoint Destination;

        private String msgAddress;
        /// <summary>
        /// Keyed by argument position; the sorted order makes CreateMessage append values by
        /// ascending key, e.g. keys added as 2 then 0 go out as 0 then 2, and gaps leave no
        /// placeholder.
        /// </summary>
        private SortedDictionary<int, Object> msgParams;

        private static readonly TransportType TransportType = TransportType.Udp;

        public OSCDeviceHandlerUdp(IPAddress IPAddress, int Port, Boolean Multicast)
        {
            this.IPAddress = IPAddress;
            this.Port = Port;
            this.Multicast = Multicast;
            Destination = new IPEndPoint(IPAddress, Port);

            msgAddress = null;
            msgParams = new SortedDictionary<int, object>();
        }

        public void StartNewMessage(String msgAddress)
        {
            this.msgAddress = msgAddress;            
            // Clearing here drops the previous message's arguments so they don't carry over.
            msgParams.Clear();
        }

        public void ClearMessageParams()
        {
            msgParams.Clear();
        }

        public void AppendMessageParam(int idx, Object newData)
        {
            if (String.IsNullOrEmpty(msgAddress))
                throw new InvalidOperationException("Message not initialized");

            object oldData;
            // Reusing an index replaces its value instead of letting Add throw on a duplicate key.
            if (msgParams.TryGetValue(idx, out oldData))
                msgParams[idx] = newData;
            else
                msgParams.Add(idx, newData);
        }

        public void SendMessage()
        {
            OscMessage msg = CreateMessage();
            msg.Send(Destination);
        }

        public void SendMessageAsBundle()
        {
            OscMessage msg = CreateMessage();

            // The bundle reuses the message's source endpoint and holds only this one message.
            OscBundle bundle = new OscBundle(msg.SourceEndPoint);
            bundle.Append(msg);
            bundle.Send(Destination);
        }

        private OscMessage CreateMessage()
        {
            if (String.IsNullOrEmpty(msgAddress))
                throw new InvalidOperationException("Message not initialized");

            // The message's source endpoint is loopback on the destination port.
            IPEndPoint iep = new IPEndPoint(IPAddress.Loopback, this.Port);
            OscMessage msg = new OscMessage(iep, msgAddress);

            foreach (Object param in msgParams.Values)
                msg.Append(param);

            return msg;
        }

        public void Close()
        {
            ((IDisposable)this).Dispose();
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~OSCDeviceHandlerUdp()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool fDisposing)
        {
            if (fDisposing)
            {
                ;
            }
        }
    }
}
