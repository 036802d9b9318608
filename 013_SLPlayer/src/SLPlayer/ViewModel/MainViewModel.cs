/*
 * Backs the main view: it reads the service port and unit name from the page query string,
 * connects an SLPlayerClient to the host that served the application, and exposes Play, Pause and
 * Stop commands. Each command sends a text message built from the unit name. Text pushed back by
 * the service reaches the view model through the Messenger and becomes CurrentTitle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SLPlayer.Model;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using System;
using SLPlayer.Properties;
using System.Threading;
using System.Windows.Resources;
using System.Windows.Browser;

namespace SLPlayer.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Stays null if the constructor stops at a failed query-string check.
        /// </summary>
        SLPlayerClient client;
        /// <summary>
        /// Both setters skip unchanged values, so PropertyChanged fires only on a real change.
        /// </summary>
        private string lastError = "";
        public const string LastErrorPropertyName = "LastError";
        public string LastError
        {
            get
            {
                return lastError;
            }
            set
            {
                if (lastError == value)
                    return;
                lastError = value;
                RaisePropertyChanged(LastErrorPropertyName);
            }
        }

        private string currentTitle = "";
        public const string CurrentTitlePropertyName = "CurrentTitle";
        public string CurrentTitle
        {
            get
            {
                return currentTitle;
            }
            set
            {
                if (currentTitle == value)
                    return;
                currentTitle = value;
                RaisePropertyChanged(CurrentTitlePropertyName);
            }
        }

        System.Threading.SynchronizationContext syncContext;
        ushort servicePort;
        string unitName;

        /// <summary>
        /// Each failed check stores a reason in LastError and returns before the client and
        /// commands are created, so the command properties remain null.
        /// </summary>
        public MainViewModel()
        {
            SilverlightHost host = Application.Current.Host;
            Settings settings = host.Settings;

            IDictionary<string, string> queryString = HtmlPage.Document.QueryString;

            if (!queryString.ContainsKey("ServicePort"))
            {
                LastError = "Initialization aborted - ServicePort missing";
                return;
            }
            // Parsing as ushort limits the port to 0–65535; "70000" or "-1" fails and gives the
            // "invalid" message.
            if (!ushort.TryParse(queryString["ServicePort"], out servicePort))
            {
                LastError = "Initialization aborted - ServicePort invalid";
                return;
            }
            if (!queryString.ContainsKey("UnitName"))
            {
                LastError = "Initialization aborted - UnitName missing";
                return;
            }
            unitName = queryString["UnitName"];

            
            // The service is reached on the host the application was loaded from, using the port
            // taken from the query string.
            Uri uri = Application.Current.Host.Source;

            client = new SLPlayerClient();
            // Every NotificationMessage, whatever its sender, replaces CurrentTitle with its text.
            Messenger.Default.Register<NotificationMessage>(this, message => CurrentTitle = message.Notification);
            client.Connect(uri.Host, servicePort);

            CreateCommands();
        }

        void CreateCommands()
        {
            // With UnitName "U1", Play sends "U1=Play"; Pause and Stop follow the same
            // unitName=verb form.
            PlayCommand = new RelayCommand(() =>
            {
                client.SendData(unitName + "=Play");
            });
            PauseCommand = new RelayCommand(() =>
            {
                client.SendData(unitName + "=Pause");
            });
            StopCommand = new RelayCommand(() =>
            {
                client.SendData(unitName + "=Stop");
            });
        }

        public RelayCommand PlayCommand { get; private set; }
        public RelayCommand PauseCommand { get; private set; }
        public RelayCommand StopCommand { get; private set; }


        public override void Cleanup()
        {
            base.Cleanup();
        }
    }
}
