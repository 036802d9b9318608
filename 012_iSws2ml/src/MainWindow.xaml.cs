/*
 * Hosts the WebSocket server behind the window and shows the state of each client's MasterLink
 * bridge in the UI. On load the server listens on every interface at the configured port and
 * service path. Each new session's handler is wired to the window's callbacks. Handlers are kept
 * in a list from open until their socket closes or the window shuts down, and are then disposed.
 * Connection events show or hide the indicator and the master's name, and a started presentation
 * minimizes the window.
 */
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace iSws2ml
{
    public partial class MainWindow : Window
    {
        private WebSocketServer wssv;

        /// <summary>
        /// Holds handlers whose socket has opened; an entry is removed when its socket closes.
        /// </summary>
        private List<WsMlSvcHandler> wsmlSvcHandlers = new List<WsMlSvcHandler>();

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            wssv = new WebSocketServer(IPAddress.Any, Properties.Settings.Default.wsPort);
            // websocket-sharp creates one handler per client session and passes each new one to
            // this initializer, so every session gets the same event wiring.
            wssv.AddWebSocketService<WsMlSvcHandler>(Properties.Settings.Default.wsService, newBehaviour => SetupServiceHandler(newBehaviour));
            wssv.Start();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The server is stopped first, so no new sessions arrive while the remaining handlers
            // are disposed.
            wssv.Stop();
            foreach (var wsmlSvcHandler in wsmlSvcHandlers)
            {
                wsmlSvcHandler.Dispose();
            }
        }

        private void SetupServiceHandler(WsMlSvcHandler newBehaviour)
        {
            newBehaviour.WSOpened += WsmlSvcHandler_WSOpened;
            newBehaviour.WSClosed += WsmlSvcHandler_WSClosed;
            newBehaviour.WSFailed += WsmlSvcHandler_WSFailed;
            newBehaviour.WSMessageReceived += WsmlSvcHandler_WSMessageReceived;
            newBehaviour.MLConnected += WsmlSvcHandler_MLConnected;
            newBehaviour.MLDisconnected += WsmlSvcHandler_MLDisconnected;
            newBehaviour.MLPresentationStarted += WsmlSvcHandler_MLPresentationStarted;
            newBehaviour.MLPresentationStopped += WsmlSvcHandler_MLPresentationStopped;
            newBehaviour.MLNameChanged += WsmlSvcHandler_MLNameChanged;
        }

        private void WsmlSvcHandler_WSOpened(object sender, System.EventArgs e)
        {
            var handler = sender as WsMlSvcHandler;
            // Replaces the socket's log output with a no-op, which silences websocket-sharp
            // logging for this connection.
            handler.SetLoggerOutput((data, s) => { });
            wsmlSvcHandlers.Add(handler);
        }

        private void WsmlSvcHandler_WSClosed(object sender, CloseEventArgs e)
        {
            var handler = sender as WsMlSvcHandler;
            // Dispose also detaches the MasterLink, which raises MLDisconnected and hides the
            // indicator.
            handler.Dispose();
            wsmlSvcHandlers.Remove(handler);
        }

        private void WsmlSvcHandler_WSFailed(object sender, ErrorEventArgs e)
        {

        }

        private void WsmlSvcHandler_WSMessageReceived(object sender, MessageEventArgs e)
        {

        }

        private void WsmlSvcHandler_MLConnected(object sender, EventArgs<string> e)
        {
            // BeginInvoke queues the change onto the window's UI thread, as WPF controls require,
            // without blocking the thread that raised the event.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                MLConnected.Visibility = Visibility.Visible;
                CurrentMaster.Text = e.Value;
            }));
        }

        private void WsmlSvcHandler_MLDisconnected(object sender, System.EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                MLConnected.Visibility = Visibility.Hidden;
                CurrentMaster.Text = "";
            }));
        }

        private void WsmlSvcHandler_MLPresentationStarted(object sender, System.EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                WindowState = WindowState.Minimized;
            }));
        }

        private void WsmlSvcHandler_MLPresentationStopped(object sender, System.EventArgs e)
        {

        }

        private void WsmlSvcHandler_MLNameChanged(object sender, EventArgs<string> e)
        {
        }
    }
}
