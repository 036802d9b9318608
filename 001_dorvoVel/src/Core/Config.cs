/*
 * Keeps the program's settings in memory and moves them to and from an XML file. The constructor
 * fills defaults from the application settings and makes sure the VSTPlugins and lame folders
 * exist under the startup folder. Load then overrides only the values whose elements are present
 * in the file, and Save writes the same values back under an obteLor root, so a file written by
 * Save can be read by Load. Samplebuffer and BitrateMS come only from the application settings;
 * neither Load nor Save touches them.
 */
using System;
using System.Runtime.CompilerServices;

using System.Xml;
using System.IO;

using System.Linq;
using System.Windows.Forms;

namespace dorvoVel.Core
{
    class Config
    {
        // holds the name of the last loaded project file; to be loaded on next start
        string _LastProjectFile;
        /// <summary>
        /// Written by Save as the text of the LastProjectFile element; stays null until Load finds
        /// that element or a caller sets it.
        /// </summary>
        internal string LastProjectFile
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _LastProjectFile;
            }
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _LastProjectFile = value;
            }
        }

        // holds the name of the NT ControlChannel instance
        string _ControlChannelName;
        /// <summary>
        /// Defaults to ControlChannel in the constructor; in the file it is the Name attribute of
        /// the ControlChannel element, not element text.
        /// </summary>
        internal string ControlChannelName
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _ControlChannelName;
            }
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _ControlChannelName = value;
            }
        }


        // holds the system wide vst plugin path
        string _VstPluginPath;
        /// <summary>
        /// Defaults to the VSTPlugins folder beside the executable; a path loaded from the file
        /// replaces it with no check that the folder exists.
        /// </summary>
        internal string VstPluginPath
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _VstPluginPath;
            }
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _VstPluginPath = value;
            }
        }

        // holds the samplerate
        int _Samplerate;
        /// <summary>
        /// Load resets this to the settings default when the file has no Samplerate element, so an
        /// earlier assignment is lost in that case.
        /// </summary>
        internal int Samplerate
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Samplerate;
            }
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Samplerate = value;
            }
        }
        /// <summary>
        /// this is the buffer count in ms,
        /// number of periods in ALSA (piA.Buffercount = SampleBufferCount)
        /// </summary>
        int _Samplebuffer;
        internal int Samplebuffer
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Samplebuffer;
            }
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Samplebuffer = value;
            }
        }
        /// <summary>
        /// Set only from the SampleBufferSize setting; with 48 frames per ms as in the summary
        /// below, a value of 2 gives 96 frames per period.
        /// </summary>
        int _BitrateMS;
        /// <summary>
        /// this is the sample buffer size in ms,
        /// frames per period in ALSA (piA.BufferSize = _BitrateMS * 48)
        /// </summary>
        internal int BitrateMS
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _BitrateMS;
            }
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _BitrateMS = value;
            }
        }

        // holds the default driver
        CardDriver _Driver;
        /// <summary>
        /// The constructor leaves this at the enum's zero value; Load sets ASIO before reading the
        /// file, so after a Load that gets past the file checks it is ASIO unless the file names
        /// another driver.
        /// </summary>
        internal CardDriver Driver
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Driver;
            }
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Driver = value;
            }
        }

        #region Constructor
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        internal Config()
        {
            // default channel name
            // in the future client needs to know what the name of the channel is
            ControlChannelName = "ControlChannel";

            // get the default samplerate from settings
            Samplerate = Properties.Settings.Default.SampleRate;

            // max sample buffers, specified by SoundCard
            Samplebuffer = Properties.Settings.Default.SampleBufferCount;
            // max sample buffer size in ms: this should be less than 5ms for sampleaccurate handling
            // this value is the one who sets the ALSA buffersize
            BitrateMS = Properties.Settings.Default.SampleBufferSize;
            // vst plugins path
            VstPluginPath = Path.Combine(Application.StartupPath, "VSTPlugins");

            // A failure to create the plugin folder is only written to the console; construction
            // goes on and VstPluginPath still points at that folder.
            try
            {
                if (!Directory.Exists(VstPluginPath))
                    Directory.CreateDirectory(VstPluginPath);
            }
            catch (Exception x)
            {
                Console.WriteLine("VST folder not accessible - may lead to unexpected, buggy behaviour");
                Console.WriteLine(x.Message);
            }

            //Lame Path for MP3 encoding
            try
            {
                // The lame folder path is built here and not stored in any property; failures are
                // logged the same way as for the VST folder.
                if (!Directory.Exists(Path.Combine(Application.StartupPath, "lame")))
                    Directory.CreateDirectory(Path.Combine(Application.StartupPath, "lame"));
            }
            catch (Exception x)
            {
                Console.WriteLine("LAME folder not accessible (lame.exe not correctly installed) - may lead to unexpected, buggy behaviour");
                Console.WriteLine(x.Message);
            }
        }
        #endregion

        #region Load and save the Configuration file
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        internal void Load(string FileName)
        {
            XmlDocument configdoc = new XmlDocument();
            // With no resolver, external DTDs or entities the file refers to are not fetched while
            // loading.
            configdoc.XmlResolver = null;
            // A missing file or folder leaves every value as the constructor set it; malformed XML
            // and access errors are not caught and reach the caller.
            try
            {
                configdoc.Load(FileName);
            }
            catch (DirectoryNotFoundException) { return; }
            catch (FileNotFoundException) { return; }

            // The root element has to be obteLor, otherwise the file is rejected with an
            // exception.
            if (configdoc["obteLor"] == null)
                throw new FileFormatException("invalid configuration");

            // Each element is looked up only among direct children of the root; an absent one
            // keeps the current value, except Samplerate and Driver, which fall back to defaults.
            XmlElement Element = configdoc.DocumentElement["LastProjectFile"];
            if (Element != null)
                LastProjectFile = Element.InnerText;

            Element = configdoc.DocumentElement["VSTPluginPath"];
            if (Element != null)      // might be not existent...
                VstPluginPath = Element.InnerText;

            Element = configdoc.DocumentElement["ControlChannel"];
            if (Element != null)
            {
                XmlAttribute NameAttribute = Element.Attributes["Name"];
                if (NameAttribute != null)
                    ControlChannelName = NameAttribute.Value;
            }

            Element = configdoc.DocumentElement["Samplerate"];
            if (Element != null)
            {
                // Text that is not an integer makes XmlConvert throw FormatException, after the
                // fields above have already been assigned.
                Samplerate = XmlConvert.ToInt32(Element.InnerText);
            }
            else
            {
                // load default
                Samplerate = Properties.Settings.Default.SampleRate;
            }

            Element = configdoc.DocumentElement["Driver"];
            this.Driver = CardDriver.ASIO;
            if (Element != null)
            {
                // Enum.Parse accepts a member name or a number and throws on other text; a number
                // with no matching member gets through parsing and IsDefined turns it back into
                // ASIO.
                this.Driver = (CardDriver)Enum.Parse(typeof(CardDriver), Element.InnerText);
                if (!Enum.IsDefined(typeof(CardDriver), this.Driver))
                    this.Driver = CardDriver.ASIO;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        internal void Save(String FileName)
        {
            // The document is built from scratch, so elements or attributes a loaded file had
            // beyond these five are not kept.
            XmlDocument configdoc = new XmlDocument();
            configdoc.AppendChild(configdoc.CreateXmlDeclaration("1.0", "utf-8", "yes"));
            configdoc.AppendChild(configdoc.CreateComment(" lordaRix obteLor v2 configuration "));
            configdoc.AppendChild(configdoc.CreateElement("obteLor"));

            // subnodes

            XmlElement Element = configdoc.CreateElement("LastProjectFile");
            configdoc.DocumentElement.AppendChild(Element);
            Element.InnerText = LastProjectFile;

            // VST Plugin Path
            Element = configdoc.CreateElement("VSTPluginPath");
            configdoc.DocumentElement.AppendChild(Element);
            Element.InnerText = VstPluginPath;

            Element = configdoc.CreateElement("ControlChannel");
            configdoc.DocumentElement.AppendChild(Element);
            XmlAttribute NewAttribute = configdoc.CreateAttribute("Name");
            Element.Attributes.Append(NewAttribute);
            NewAttribute.Value = ControlChannelName;

            Element = configdoc.CreateElement("Samplerate");
            configdoc.DocumentElement.AppendChild(Element);
            Element.InnerText = Samplerate.ToString();

            Element = configdoc.CreateElement("Driver");
            configdoc.DocumentElement.AppendChild(Element);
            // Format with G writes the member name, or the number if the value has no name; Load
            // parses both back.
            Element.InnerText = Enum.Format(typeof(CardDriver), Driver, "G");

            // The target folder is created first so that saving to a new location does not fail on
            // a missing directory.
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            configdoc.Save(FileName);
        }
        #endregion
    }
}
