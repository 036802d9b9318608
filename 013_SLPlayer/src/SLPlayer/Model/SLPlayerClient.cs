/*
 * Manages a polling-duplex connection to the control service on the page's host and passes text
 * both ways. Connect builds the generated duplex proxy on a thread-pool worker and hooks its
 * channel events. SendData encodes a string as UTF-8 and sends it through BeginSendData. Text
 * pushed by the service is decoded and broadcast as a NotificationMessage through the MVVM Light
 * Messenger. When the channel closes, Channel_Closed drops the proxy and sets ChannelClosed, and
 * the next send reconnects with the stored host and port.
 */
namespace SLPlayer.Model
{
    using System;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.Runtime.Serialization;
    using GalaSoft.MvvmLight.Messaging;

    [DataContract]
    class FaultExceptionCarrier
    {
        [DataMember]
        public string Message { get; set; }
    }

    public class SLPlayerClient
    {
        /// <summary>
        /// HostName and WebServicePort are kept so that a reconnect from BeginSendData can reuse
        /// them.
        /// </summary>
        string HostName;
        int WebServicePort;
        /// <summary>
        /// Set only by Channel_Closed and cleared by BeginSendData when it starts a reconnect.
        /// </summary>
        bool ChannelClosed;
        InstanceContext context;
        IiSConnectDataServiceContractClient iSConnectDataServiceClient;
        string EpAddress;
        /// <summary>
        /// Set true once the proxy is built and its handlers are attached; nothing here opens the
        /// channel before that.
        /// </summary>
        public bool IsConnected { get; set; }
        public bool EnableAuthentication { get; set; }

        public event EventHandler Connected;
        public event EventHandler Disconnected;

        public SLPlayerClient()
        {
            IsConnected = false;
            EnableAuthentication = false;
        }

        /// <summary>
        /// Returns true at once, before the proxy exists. The setup runs later on a pool thread,
        /// and Connected is raised on that thread, not on the caller's.
        /// </summary>
        public bool Connect(string HostName, int WebServicePort)
        {
            this.HostName = HostName;
            this.WebServicePort = WebServicePort;

            ThreadPool.QueueUserWorkItem((state) =>
            {
                PollingDuplexHttpBinding binding = new PollingDuplexHttpBinding();
                binding.InactivityTimeout = TimeSpan.FromSeconds(20);

                // For example, host h and port 4502 give an http endpoint at h:4502 with the
                // /control path.
                EpAddress = "http://" + HostName + ":" + WebServicePort.ToString();
                EndpointAddress address = new EndpointAddress(EpAddress + "/control");
                iSConnectDataServiceClient = new IiSConnectDataServiceContractClient(binding, address);
                // Allowed because the binding constructor installs the generated callback; with a
                // caller-supplied InstanceContext, VerifyCallbackEvents would throw on the first
                // send.
                iSConnectDataServiceClient.Send2ClientReceived += new EventHandler<Send2ClientReceivedEventArgs>(iSConnectDataServiceClient_Send2ClientReceived);

                iSConnectDataServiceClient.InnerChannel.Opening += new EventHandler(Channel_Opening);
                iSConnectDataServiceClient.InnerChannel.Opened += new EventHandler(Channel_Opened);
                iSConnectDataServiceClient.InnerChannel.Faulted += new EventHandler(Channel_Faulted);
                iSConnectDataServiceClient.InnerChannel.Closing += new EventHandler(Channel_Closing);
                iSConnectDataServiceClient.InnerChannel.Closed += new EventHandler(Channel_Closed);
                IsConnected = true;
                OnConnected();
            });
            return true;
        }

        /// <summary>
        /// Decodes only the first DataSize bytes and hands the text on to the view model.
        /// </summary>
        void iSConnectDataServiceClient_Send2ClientReceived(object sender, Send2ClientReceivedEventArgs e)
        {
            UTF8Encoding enc = new UTF8Encoding();
            string data = enc.GetString(e.Data, 0, e.DataSize);
            Messenger.Default.Send(new NotificationMessage(this, data));
        }

        /// <summary>
        /// DataSize is the encoded byte count, not the string length: "U1=Play" is 7 bytes, but
        /// each "é" adds 2.
        /// </summary>
        public void SendData(String s)
        {
            UTF8Encoding enc = new UTF8Encoding();
            Byte[] data = enc.GetBytes(s);
            BeginSendData(data, data.Length);
        }

        /// <summary>
        /// The proxy is null until the worker in Connect has run, and again after the channel
        /// closes. A send without a proxy is dropped; after a close it starts a fresh Connect.
        /// </summary>
        private void BeginSendData(byte[] Data, int DataSize)
        {
            // The field is read once into a local, so a Channel_Closed that nulls it between the
            // check and the call cannot cause a null dereference.
            IiSConnectDataServiceContractClient client = iSConnectDataServiceClient;
            if (client == null)
            {
                if (ChannelClosed)
                {
                    // The flag is cleared first, so later sends made before the new proxy exists
                    // are dropped instead of each starting another Connect.
                    ChannelClosed = false;
                    Connect(HostName, WebServicePort);
                }
                return;
            }
            client.Send2ServiceAsync(Data, DataSize);
        }

        void OnConnected()
        {
            if (Connected != null)
            {
                Connected(this, EventArgs.Empty);
            }
        }

        void OnDisconnected()
        {
            if (Disconnected != null)
            {
                Disconnected(this, EventArgs.Empty);
            }
        }


        void Channel_Opening(object sender, EventArgs e)
        {
        }

        void Channel_Opened(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Aborting moves the channel to the Closed state, which raises Closed and so runs
        /// Channel_Closed to reset the proxy.
        /// </summary>
        void Channel_Faulted(object sender, EventArgs e)
        {
            IChannel senderChannel = sender as IChannel;
            senderChannel.Abort();
            senderChannel.Close();
        }

        void Channel_Closing(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Dropping the proxy here means the next send starts a fresh Connect.
        /// </summary>
        void Channel_Closed(object sender, EventArgs e)
        {
            // State is reset before OnDisconnected, so Disconnected handlers already see
            // IsConnected as false.
            iSConnectDataServiceClient = null;
            IsConnected = false;
            ChannelClosed = true;
            OnDisconnected();
        }

        /// <summary>
        /// The close is asynchronous; its Closed event then runs Channel_Closed, which clears the
        /// proxy and marks the channel closed.
        /// </summary>
        public void Dispose()
        {
            if (iSConnectDataServiceClient != null)
            {
                iSConnectDataServiceClient.CloseAsync();
            }
        }
    }
}
