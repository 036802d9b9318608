/*
 * Holds one shared, settable host name through a single instance that the static constructor
 * creates; the private constructor stops other code from making more.
 */
using System.Net.NetworkInformation;
using System.Windows;
using GUILink;

namespace obtaTra
{
    public sealed class HostInfo
    {
        static readonly HostInfo instance;
        /// <summary>
        /// Stays null until a caller sets Name.
        /// </summary>
        string name;

        static HostInfo()
        {
            instance = new HostInfo();
        }

        private HostInfo()
        {
        }

        public static HostInfo Instance
        {
            get
            {
                return instance;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
    }
}
