using System;
using System.Windows;

namespace SLPlayer
{
    /// <summary>
    /// The application object; its page is MainPage. The plug-in host hands in the address of the
    /// page that embeds the player, whose query carries ServicePort and UnitName.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            Startup += (sender, e) => RootVisual = new MainPage();
        }

        [STAThread]
        static void Main(string[] args)
        {
            Run(new App(), args.Length > 0 ? args[0] : "http://127.0.0.1/SLPlayer.html?ServicePort=4530&UnitName=Player1");
        }
    }
}
