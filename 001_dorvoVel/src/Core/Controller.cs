/*
 * Runs the audio server's central control object, a single shared instance that owns the unit
 * manager (isas), the BASS audio engine setup, a control MasterLink plus one MasterLink per audio
 * unit, and any external iSConnect listeners. Commands reach it from three routes: the GUI through
 * Execute and the GLCommands table, MasterLink clients through GenericMLCommandHandler, and
 * listeners through Listener_DataReceived. Each is routed either to a controller-level handler or
 * to the named unit through the unit manager. Unit events flow back to the unit's MasterLink, to
 * every listener, and to the GUI via CoreEvent, CoreDataEvent and CoreConfigChanged. Init must run
 * once after construction, because it creates the collections, config, engine and links. Where
 * isasUnitListLock and the MLConnections lock are nested, the unit lock is taken first.
 */
using GUILink.Events;
using GUILink.Interfaces;
using dorvoVel.ASEventArgs;
using iSCommons.Connect;
using ML_Connection.Net;
using Un4seen.Bass;
using Un4seen.BassAsio;
using Un4seen.BassWasapi;
using iSObjects.Net;
using radio42.Multimedia.Midi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

using System.Globalization;
using dorvoVel;
using dorvoVel.Core;

namespace dorvoVel.Core {
/// <summary>
/// Object to hold complete audio serverlogic and interface to GUI and metalink
/// </summary>
internal sealed class Controller : IDisposable, GUILink.Interfaces.ICmdEvt, GUILink.Interfaces.IDataStream, GUILink.Interfaces.IXmlConfig {
  /// <summary>
  /// Holds single instance of Controller
  /// </summary>
  static readonly Controller instance = new Controller();
  /// <summary>
  /// Provides audio server instance
  /// </summary>
  internal static Controller Instance {
    // The instance is built by the static initializer, whose private constructor sets only the
    // user agent, the -1 card id and the unit lock; callers must still call Init before using any
    // other member.
    get { return instance; }
  }
  
  /// <summary>
  /// Handler for commands from GUI
  /// </summary>
  /// <param name="Commands">Command list</param>
  /// <returns>Result of command</returns>
  public bool Execute(List<string> Commands) {
    // Commands[0] selects the target: "Core" or "Controller" go to the controller's own command
    // table, and any other value is taken as a unit name. An empty list throws
    // ArgumentOutOfRangeException here.
    string Target = Commands[0];
    switch (Target) {
      case "Core":
      case "Controller":
        // Commands[1] names the handler, and an unknown name or a nonzero handler result both give
        // false. Example: ["Controller","ProjectIsModified"] runs GLProjectIsModified, which
        // returns 0, so Execute returns true. A list holding only the target throws on
        // Commands[1].
        return GLCommands.ContainsKey(Commands[1]) && GLCommands[Commands[1]](Commands) == 0;
      default:
        AudioUnitBase Unit;
        lock (isasUnitListLock) {
          // Only the lookup runs under the unit lock; ExecuteCommand below runs after the lock is
          // released. Its last argument is false here, whereas UnitsCommandHandler passes true for
          // MasterLink and listener commands.
          Unit = isas.GetUnitByName(Target);
        }
        // An unknown unit name yields false without raising any GUI event.
        if (Unit == null) return false;
        
        return isas.ExecuteCommand(Unit, Commands, false);
    }
  }

  /// <summary>
  /// Occures, when an event is sent to the GUI
  /// </summary>
  public event EventHandler<GUIEventArgs> CoreEvent;
  /// <summary>
  /// Occures, when data is sent to the GUI
  /// </summary>
  public event EventHandler<DataEventArgs> CoreDataEvent;
  /// <summary>
  /// Occures, when configuration has changed
  /// </summary>
  public event EventHandler<ConfigChangedEventArgs> CoreConfigChanged;
  /// <summary>
  /// Holds copyright and version information
  /// </summary>
  internal string AudioServerVersion {
    get { return mAudioServerVersion; }
    private set { mAudioServerVersion = value; }
  }
  string mAudioServerVersion;

  /// <summary>
  /// Holds Metalink API
  /// </summary>
  private MasterLink LicenseChannel;
  /// <summary>
  /// Name the control link was created with; it is updated when the link reports a name change, and
  /// that new name is also written to Config.ControlChannelName.
  /// </summary>
  private string LicenseChannelName;
  private List<ASCommand> MLCommands;
  private List<ASEventArgs.ASEvent> MLEvents;
  
  /// <summary>
  /// Handed to BASS as the network user agent; InitBass copies it into unmanaged memory.
  /// </summary>
  private string myUserAgent;
  [System.Runtime.CompilerServices.FixedAddressValueType]
  internal IntPtr myUserAgentPtr;

  /// <summary>
  /// Filled by Init from Soundcard.EnumerateCards, and CurrentCardID indexes into it.
  /// </summary>
  internal List<Soundcard> AllSounddevices;
  /// <summary>
  /// -1 means no card is selected; GLOpenASIOControl, GLSetAudioProperty and GLGetAudioProperty
  /// skip card access in that case.
  /// </summary>
  internal int CurrentCardID;

  /// <summary>
  /// Dictionary containing masterlink handles to various units
  /// </summary>
  private Dictionary<string, MasterLink> MLConnections;
  /// <summary>
  /// Dictionary containing command handles
  /// </summary>
  private Dictionary<string, Func<List<string>, int>> GLCommands;
  /// <summary>
  /// Mutex for units list
  /// </summary>
  private object isasUnitListLock;
  /// <summary>
  /// list of units provided by Controller
  /// </summary>
  private UnitManager isas { get; set; }
  /// <summary>
  /// List of available soundcards
  /// </summary>
  internal List<string> AvailableSoundcards { get; set; }
  /// <summary>
  /// List of available VST-plugins
  /// </summary>
  internal List<string> AvailableVSTPlugins { get; set; }
  /// <summary>
  /// Path to VSTs
  /// </summary>
  string _vstPluginPath;
  /// <summary>
  /// Set by RenameVSTPluginPath right before isas.InitVstPlugins is called.
  /// </summary>
  internal string _VstPluginPath {
    get {
      return _vstPluginPath;
    }

    set {
      _vstPluginPath = value;
    }
  }
  /// <summary>
  /// Managed application configuration
  /// </summary>
  Config mConfig;
  /// <summary>
  /// Created and loaded in Init before the engine starts. Several members read Samplerate from it,
  /// and GLSetAudioProperty rewrites its audio fields.
  /// </summary>
  internal Config Config {
    get {
      return mConfig;
    }

    set {
      mConfig = value;
    }
  }
  /// <summary>
  /// Currently displayed project
  /// </summary>
  Project CurrentProject;
  /// <summary>
  /// Path used for storing config file
  /// </summary>
  string ConfigFilePath;
  /// <summary>
  /// Filename to store custom config
  /// </summary>
  string ConfigFileName;
  /// <summary>
  /// Path to project files
  /// </summary>
  internal string ProjectFilesPath;
  /// <summary>
  /// Current protocol
  /// </summary>
  List<string> GUIProtocol;
  /// <summary>
  /// Time to poll
  /// </summary>
  System.Threading.Timer SysInfo_Poll_Timer;

  /// <summary>
  /// Native check called once from Init. It is given a path and a StringBuilder together with its
  /// capacity, and the text left in the builder is then parsed for a Channels entry. Its int return
  /// value is ignored.
  /// </summary>
  [DllImport("iSAsioLib.exp", EntryPoint = "Check", CharSet = CharSet.Ansi)]
  private static extern int Check(string data, StringBuilder buffer, int bufsize);

  /// <summary>
  /// constructor that initialize all objects and metalink configurations
  /// </summary>
  private Controller() {
    myUserAgent = "iSAS2";
    CurrentCardID = -1;
    // The unit lock is created here so that it exists even before Init runs; everything else is
    // created in Init.
    isasUnitListLock = new object();
  }

  internal void Init() {
    // Read audioserver version
    Assembly AudioServerAssembly = Assembly.GetExecutingAssembly();
    FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(AudioServerAssembly.Location);
    AudioServerVersion = fileVersionInfo.FileVersion + " (" + AudioServerAssembly.GetName().Version.ToString() + ")";

    // The listener dictionary and the command table must exist before the unit manager and the
    // links are created below, because their handlers and Execute use them.
    externalListeners = new Dictionary<IiSConnectData, StringBuilder>();
    MLCommands = new List<ASCommand>();
    MLEvents = new List<ASEventArgs.ASEvent>();
    MLConnections = new Dictionary<string, MasterLink>();
    GLCommands = new Dictionary<string, Func<List<string>, int>>();
    FillGLCommands();
    GUIProtocol = new List<string>();
    AvailableSoundcards = new List<string>();
    AvailableVSTPlugins = new List<string>();

    // Read custom configuration
    Config = new Config();
    // Config directory: the user's application-data folder plus two fixed subfolder names.
    ConfigFilePath = Path.Combine(iSObjects.Net.Win32.GetFolderPath(iSObjects.Net.Win32.CSIDL.APPDATA), "obraFen" + Path.DirectorySeparatorChar + "obteLor");
    string LauncherName = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().ProcessName);
    // The config file is named after the running process. Example: a process named "obteLor" uses
    // "obteLor.cfg" in ConfigFilePath.
    ConfigFileName = Path.Combine(ConfigFilePath, LauncherName + ".cfg");
    // ReadConfig must come before InitBass and isas.ChangeSamplerate, because both use
    // Config.Samplerate.
    ReadConfig();

    // Sound driver setup
    InitBass();

    // Handlers are attached before isas.Init so that events raised from Init onward reach the
    // controller: unit events go to MasterLinks, GUI events to CoreEvent, and data to
    // CoreDataEvent.
    isas = new UnitManager();
    isas.Event += new EventHandler<ASEventArgs.UnitManagerEventArgs>(isas_MLEvent);
    isas.GUIEvent += new EventHandler<ASEventArgs.GUIUnitManagerEventArgs>(isas_GUIEvent);
    isas.GUIDataEvent += new EventHandler<ASEventArgs.GUIDataStreamEventArgs>(isas_GUIDataEvent);
    isas.Init();
    isas.ChangeSamplerate(Config.Samplerate);

    // Read licensed channels
    int LicensedChannels = 0;
    // Any failure while loading the native helper, calling Check or parsing the count leaves
    // LicensedChannels at 0.
    try {
      NativeLibraryHelper.Prepare("");
      NativeLibraryHelper.Load("");
      string CheckFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "" + LauncherName + "";
      StringBuilder CheckResult = new StringBuilder(200);
      Check(CheckFile, CheckResult, CheckResult.Capacity);
      iSObjects.Net.Win32.FixFPU();
      string[] Lines = CheckResult.ToString().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
      if (Lines.Length != 0 && Lines[0] == "") {
        // The first line starting with "Channels" supplies the count as the text after its first
        // '='. For "Channels=16" this gives 16, and a non-numeric value throws into the catch
        // below.
        string Channels = Lines.FirstOrDefault(l => l.StartsWith("Channels"));
        if (!string.IsNullOrEmpty(Channels)) {
          Channels = Channels.Substring(Channels.IndexOf('=') + 1);
          LicensedChannels = int.Parse(Channels);
        }
      }
    } catch {
      LicensedChannels = 0;
    }

    // count starts at minus the licensed channels and grows by each card's inputs plus outputs, so
    // it ends as the number of channels beyond the licence, clamped at 0 below. Example: cards
    // with 2+2 and 8+8 channels against 16 licensed give -16+4+16 = 4.
    int count = -LicensedChannels;
    AllSounddevices = Soundcard.EnumerateCards(Config.Samplerate).ToList();
    foreach (var item in AllSounddevices) {
      count += item.InputCount + item.OutputCount;
      // Each entry is tab-separated as name, inputs, outputs and card id; GLGetAvailableSoundcards
      // sends these strings unchanged.
      AvailableSoundcards.Add(item.CardName + "\t" + item.InputCount + "\t" + item.OutputCount + "\t" + item.CardID);
    }

    if (count < 0) {
      count = 0;
    }

    LicenseChannelName = Config.ControlChannelName;
    // The third argument packs count from bit 8 upward with 32 in the low bits. Count 4 gives
    // 4<<8|32 = 1056, and count 0 gives plain 32.
    LicenseChannel = new MasterLink(LicenseChannelName, "iSAud", count << 8 | 32, false);
    // Handlers, commands and events are all set up before AttachMasterlink, so the link is
    // complete when it is attached.
    InitML(LicenseChannel);
    Add_LC_Commands();
    Add_LC_Events();
    LicenseChannel.AttachMasterlink();

    // Needs isas, created above, because the plugin scan goes through the unit manager.
    RenameVSTPluginPath(Config.VstPluginPath);
    CurrentProject = new Project();
    // Project files live in the same folder as the config file.
    ProjectFilesPath = ConfigFilePath;

    // A failed load of the last project is only traced; start-up continues with the empty project
    // created above.
    try {
      if (!string.IsNullOrEmpty(Config.LastProjectFile)) LoadProject(Config.LastProjectFile);
    } catch (Exception ex) {
      Trace.WriteLine(ex.Message);
    }

    LimitFunctionality();

    // SysInfo helper
    SysInfo.Init();

    // Setup polling of sysinfo
    SysInfo_Poll_Timer = new System.Threading.Timer(SysInfo_Poll);
    // The first poll comes after 10 s and then every second. Each tick runs on a thread-pool
    // thread and raises CoreDataEvent from there.
    SysInfo_Poll_Timer.Change(10000, 1000);
  }

  private void InitBass() {
    BassNet.Registration("licensee@vendor.example", "REGISTRATION_KEY");
    // An update period of 0 turns off BASS's automatic playback-buffer updating.
    Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_UPDATEPERIOD, 0);
    Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_NET_PLAYLIST, 1);
    // The agent is passed as an unmanaged pointer that stays allocated until Dispose frees it with
    // FreeHGlobal. Each call of InitBass allocates a new block.
    myUserAgentPtr = Marshal.StringToHGlobalAnsi(myUserAgent);
    Bass.BASS_SetConfigPtr(BASSConfig.BASS_CONFIG_NET_AGENT, myUserAgentPtr);
    // DSP processing works on floating-point samples.
    Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_FLOATDSP, true);
    // setup output - default is "no sound", you need to power it up by other means
    Bass.BASS_Init(0, Config.Samplerate, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero);
  }

  private void DisposeBass() {
    // Shutdown order: stop the main output, stop and free every ASIO device, then each WASAPI
    // device that is enabled and initialized, and free BASS last.
    Bass.BASS_Stop();
    for (int i = 0; i < BassAsio.BASS_ASIO_GetDeviceCount(); i++) {
      BassAsio.BASS_ASIO_SetDevice(i);
      BassAsio.BASS_ASIO_Stop();
      BassAsio.BASS_ASIO_Free();
    }

    int deviceCount = BassWasapi.BASS_WASAPI_GetDeviceCount();
    var info = new BASS_WASAPI_DEVICEINFO();
    for (int i = 0; i < deviceCount; i++) {
      // One info object is reused for every device, and devices whose info cannot be read are
      // skipped.
      var result = BassWasapi.BASS_WASAPI_GetDeviceInfo(i, info);
      if (result && info.IsEnabled && info.IsInitialized) {
        BassWasapi.BASS_WASAPI_SetDevice(i);
        BassWasapi.BASS_WASAPI_Stop(true);
        BassWasapi.BASS_WASAPI_Free();
      }
    }
    Bass.BASS_Free();
  }

  private void SysInfo_Poll(object state) {
    SysInfo.Update();
    // Message layout is "GUI", "SysInfo", total CPU, then one value per CPU entry. All values use
    // the invariant culture, so the GUI always gets '.' as decimal separator.
    List<string> GUIData = new List<string>() { "GUI", "SysInfo", SysInfo.CPU_t.ToString(CultureInfo.InvariantCulture) };
    foreach (var item in SysInfo.CPU) {
      GUIData.Add(item.ToString(CultureInfo.InvariantCulture));
    }
    OnGUIDataEvent(GUIData);
  }

  private void FillGLCommands() {
    // Keys are the Commands[1] values that Execute looks up; Dictionary.Add throws on a repeated
    // name, so each name can appear only once.
    GLCommands.Add("CreateUnit", GLCreateUnit);
    GLCommands.Add("RenameUnit", GLRenameUnit);
    GLCommands.Add("ConnectPins", GLConnectPins);
    GLCommands.Add("DisconnectPins", GLDisconnectPins);
    GLCommands.Add("DeleteUnit", GLDeleteUnit);
    GLCommands.Add("ProjectNew", GLProjectNew);
    GLCommands.Add("ProjectLoad", GLProjectLoad);
    GLCommands.Add("ProjectSave", GLProjectSave);
    GLCommands.Add("ProjectsGetAvailable", GLProjectsGetAvailable);
    GLCommands.Add("ProjectIsModified", GLProjectIsModified);
    GLCommands.Add("ProjectGetView", GLProjectGetView);
    GLCommands.Add("QuerySystemInformation", GLQuerySystemInformation);
    GLCommands.Add("GetAvailableSoundcards", GLGetAvailableSoundcards);
    GLCommands.Add("GetAvailableVSTPlugins", GLGetAvailableVSTPlugins);
    GLCommands.Add("OpenASIOControl", GLOpenASIOControl);
    GLCommands.Add("SetAudioProperty", GLSetAudioProperty);
    GLCommands.Add("GetAudioProperty", GLGetAudioProperty);
    GLCommands.Add("GetPresets", GLGetPresets);
    GLCommands.Add("GetUnitsOfPreset", GLGetUnitsOfPreset);
    GLCommands.Add("NewPreset", GLNewPreset);
    GLCommands.Add("DeletePreset", GLDeletePreset);
    GLCommands.Add("LoadPreset", GLLoadPreset);
    GLCommands.Add("GetAllMidiDevices", GLGetAllMidiDevices);
    GLCommands.Add("GetUnitsWithMTCSupport", GLGetUnitsWithMTCSupport);
    GLCommands.Add("SetMidiDevtoUnit", GLSetMidiDevtoUnit);
    GLCommands.Add("GetAllMidiConnections", GLGetAllMidiConnections);
  }

  /// <summary>
  /// Loads customized configuration from XML
  /// </summary>
  internal void ReadConfig() {
    // Depends on Init having created Config and set ConfigFileName.
    Config.Load(ConfigFileName);
  }
  /// <summary>
  /// Saved customized configuration to XML
  /// </summary>
  internal void WriteConfig() {
    Config.Save(ConfigFileName);
  }
  
  /// <summary>
  /// Sends data to GUI ( + MetaLink clients connected to controller )
  /// </summary>
  /// <param name="sender">Sender object</param>
  /// <param name="e">event data ( unit-name + GUI-command )</param>
  private void isas_GUIDataEvent(object sender, ASEventArgs.GUIDataStreamEventArgs e) {
    OnGUIDataEvent(e.EventParam.UnitEvent);
  }

  /// <summary>
  /// Sends events to GUI ( + MetaLink clients connected to controller )
  /// </summary>
  /// <param name="sender">Sender object</param>
  /// <param name="e">event data ( unit-name + GUI-command )</param>
  private void isas_GUIEvent(object sender, ASEventArgs.GUIUnitManagerEventArgs e) {
    OnGUIEvent(e.EventParam.GUIEventOfUnit);
  }

  /// <summary>
  /// Sends events to MetaLink clients connected to controller
  /// </summary>
  /// <param name="sender">Sender object</param>
  /// <param name="e">event data ( unit-name + event )</param>
  private void isas_MLEvent(object sender, ASEventArgs.UnitManagerEventArgs e) {
    // Goes to the unit's own MasterLink; SendEvent drops the event when the unit has no link.
    SendEvent(e.UnitName, e.EventParam.EventOfUnit);
  }

  /// <summary>
  /// Subscribed only while at least one listener exists. Each listener gets "unit=event" followed
  /// by its ETX.
  /// </summary>
  private void isas_ListenerEvent(object sender, ASEventArgs.UnitManagerEventArgs e) {
    lock (externalListeners) {
      foreach (var item in externalListeners.Keys) {
        SendEvent(item, e.UnitName, e.EventParam.EventOfUnit);
      }
    }
  }

  private void AppendTraffic(string s) {
    // Traffic is only traced.
    Trace.WriteLine(s);
  }

  /// <summary>
  /// Dictionary of external listeners
  /// </summary>
  Dictionary<IiSConnectData, StringBuilder> externalListeners;

  /// <summary>
  /// Adds listener to controller
  /// </summary>
  /// <param name="Listener">Listener</param>
  internal void AddListener(IiSConnectData Listener) {
    // The unit-manager subscription is added only for the first listener, so each unit event is
    // fanned out once per listener rather than once per subscription. Adding the same listener
    // twice makes Dictionary.Add throw.
    lock (externalListeners) {
      if (externalListeners.Count == 0) {
        isas.Event += new EventHandler<ASEventArgs.UnitManagerEventArgs>(isas_ListenerEvent);
      }
      externalListeners.Add(Listener, new StringBuilder());
      Listener.DataReceived += Listener_DataReceived;
    }
  }

  /// <summary>
  /// Removes given listener from controller
  /// </summary>
  /// <param name="Listener">Listener</param>
  internal void RemoveListener(IiSConnectData Listener) {
    lock (externalListeners) {
      // The subscription is dropped when the last listener leaves, mirroring AddListener's
      // first-listener check.
      if (externalListeners.Count == 1) {
        isas.Event -= new EventHandler<ASEventArgs.UnitManagerEventArgs>(isas_ListenerEvent);
      }
      externalListeners.Remove(Listener);
      Listener.DataReceived -= Listener_DataReceived;
    }
  }

  /// <summary>
  /// Handles commands received by listener
  /// </summary>
  /// <param name="sender">iSConnect object which received data</param>
  /// <param name="e">Event arguments</param>
  private void Listener_DataReceived(object sender, iSConnectDataEventArgs e) {
    IiSConnectData Listener = sender as IiSConnectData;
    List<string> PDUs = new List<string>();
    lock (externalListeners) {
      // A sender that is not a registered listener, for example one already removed, is ignored.
      if (!externalListeners.ContainsKey(Listener)) return;
      string s = Listener.Encoding.GetString(e.Data, 0, e.DataSize);
      // Incoming text is appended to the listener's buffer, so a PDU split across several receives
      // is rebuilt.
      externalListeners[Listener].Append(s);
      switch (Listener.ProtocolDelim) {
        case iSConnectProtocolDelim.RAW:
          // In RAW mode each received chunk is one PDU as it stands.
          PDUs.Add(s);
          break;
        case iSConnectProtocolDelim.ETX:
          // Cuts every complete PDU off the front of the buffer. Example, with ETX written as <E>:
          // the buffer "A=x<E>B=" yields the PDU "A=x" and leaves "B=" for the next receive.
          while (true) {
            s = externalListeners[Listener].ToString();
            int ETXpos = s.IndexOf(Listener.ETX);
            if (ETXpos < 0) break;
            string PDU = s.Substring(0, ETXpos);
            externalListeners[Listener].Remove(0, ETXpos + Listener.ETX.Length);
            PDUs.Add(PDU);
          }
          break;
        default:
          // Only RAW and ETX framing are handled.
          throw new NotImplementedException("Listener_DataReceived - " + Listener.ProtocolDelim.ToString());
      }
    }
    // Handled outside the lock: a unit command takes the unit list's lock, under which the units'
    // events take this one.
    foreach (string PDU in PDUs) HandleListenerPDU(Listener, e.ID, PDU);
  }

  /// <summary>
  /// Handles PDU received by given listener
  /// </summary>
  /// <param name="Listener">Listener</param>
  /// <param name="PDU">PDU</param>
  private void HandleListenerPDU(IiSConnectData Listener, object ListenerChannel, string PDU) {
    // A PDU containing ESC (0x1b) is refused with a Nack.
    if (PDU.Contains((char)0x1b)) {
      SendEvent(Listener, ListenerChannel, "Nack/" + Slash.QSlash("PDU contains invalid ESC character probably due to terminal emulation"));
      return;
    }
    // The PDU has the form Branch=commands and is split at the first '='. For example, "U1 =
    // Cmd/1" gives Branch "U1" and command text "Cmd/1" after trimming.
    int EqualsPos = PDU.IndexOf("=");
    if (EqualsPos < 0) {
      SendEvent(Listener, ListenerChannel, "Nack/" + Slash.QSlash("Invalid PDU"));
    } else {
      string Branch = PDU.Substring(0, EqualsPos).Trim();
      string CmdList = PDU.Substring(EqualsPos + 1).Trim();
      MLCommandArgs MLCmdArgs = new MLCommandArgs();

      SplitParams.SplitMLCommand(CmdList, MLCmdArgs);
      if (MLCmdArgs.Count == 0) {
        SendEvent(Listener, ListenerChannel, "Nack/" + Slash.QSlash("Invalid command or interpreter error"));
      } else {
        // Handle PDU
        int RetVal = 0;
        try {
          // Branch "System" goes to the controller commands with the listener as sender, so
          // replies go back to it; any other branch is treated as a unit name.
          if (Branch == "System") {
            RetVal = ControllerCommandHandler(Listener, MLCmdArgs);
          } else {
            RetVal = UnitsCommandHandler(Branch, MLCmdArgs);
          }
        } catch (Exception ex) {
          // An exception becomes a Nack carrying its type, message and throwing method. RetVal
          // stays 0, so no second Nack follows.
          Debug.WriteLine(ex.InnerException);
          SendEvent(Listener, ListenerChannel, "Nack/" + Slash.QSlash(ex.GetType().ToString() + ": " + ex.Message + " (" + ex.TargetSite + ")"));
        }
        // A negative result, such as -1 for an unknown unit, sends the Error text set on the
        // arguments.
        if (RetVal < 0) {
          SendEvent(Listener, ListenerChannel, "Nack/" + Slash.QSlash(MLCmdArgs.Error));
        }
      }
    }
  }

  /// <summary>
  /// Enables passive data pull of all units known to unit manager
  /// </summary>
  internal void EnablePassiveDataPull() {
    isas.EnablePassiveDataPull();
  }

  /// <summary>
  /// Disables passive data pull of all units known to unit manager
  /// </summary>
  internal void DisablePassiveDataPull() {
    isas.DisablePassiveDataPull();
  }

  /// <summary>
  /// Notifies sinks ready to pull data
  /// </summary>
  /// <param name="length">Requested length</param>
  /// <returns>Max length of data pulled by sinks</returns>
  internal int PerformPassivePinDataPull(int length) {
    // The result comes straight from the unit manager.
    return isas.PerformPassivePinDataPull(length);
  }
  #region internal functions to manipulate the network
  /// <summary>
  /// Deletes all units
  /// </summary>
  internal void NewProject() {
    // Deletion goes through DeleteUnit so that each unit's MasterLink is removed too. The list is
    // copied first because deleting changes isas.Units. DeleteUnit takes the same lock again,
    // which Monitor allows on the same thread.
    lock (isasUnitListLock) {
      foreach (AudioUnitBase Unit in new List<AudioUnitBase>(isas.Units)) {
        DeleteUnit(Unit.Name);
      }
    }
    // null tells the GUI that the configuration changed without giving it a new view.
    OnGUIConfigChanged(null);
  }

  /// <summary>
  /// Loads project from file
  /// </summary>
  /// <param name="FileName">Project file</param>
  internal void LoadProject(string FileName) {
    // Only the project object loads the file; Config.LastProjectFile is not updated here, unlike
    // in GLProjectLoad.
    CurrentProject.Load(FileName);
    // Setting the console title can fail, for example when there is no console, and that failure
    // is ignored.
    try { Console.Title = "obteLor - " + CurrentProject.PrjName; } catch { }
  }

  /// <summary>
  /// Saves current configuration to project
  /// </summary>
  /// <param name="FileName">Project file</param>
  internal void SaveProject(string FileName) {
    CurrentProject.Save(FileName);
  }

  internal void SaveConfig() {
    // Fps and connection design live on the unit manager, so they are copied into the project
    // before it is written. Nothing is written when no project file has been set.
    CurrentProject.PrjFPS = isas.Fps;
    CurrentProject.PrjConnectionDesign = isas.ConnectionDesignRect;

    if (Config.LastProjectFile != null)
      CurrentProject.Save(Config.LastProjectFile);
  }

  /// <summary>
  /// Clean up after failed load
  /// </summary>
  private void LoadError() {
    // Units are deleted through the unit manager directly; Load calls this while it holds the unit
    // lock.
    foreach (AudioUnitBase Unit in new List<AudioUnitBase>(isas.Units)) {
      Trace.WriteLine("delete unit " + Unit.Name);
      isas.DeleteUnit(Unit);
    }
    try { Console.Title = "obteLor - Failed to load " + CurrentProject.PrjName; } catch { }
  }

  /// <summary>
  /// Loads current configuration and audioserver protocol from project
  /// </summary>
  /// <returns>Controller configuration</returns>
  internal bool Load(XmlElement Config) {
    bool iAmHappy = false;

    // Each load adds a timestamped line to GUIProtocol, which ProjectGetView returns to the GUI.
    GUIProtocol.Add(DateTime.Now + ": Load new project");

    // Request exclusive access to units
    lock (isasUnitListLock) {
      try {
        // A false result and an exception are treated alike: the partly loaded units are removed
        // and false is returned.
        iAmHappy = isas.Load(Config, GUIProtocol);
      } catch (Exception ex) {
        iAmHappy = false;
        Trace.WriteLine("controller load exception: " + ex.ToString());
      }
      if (!iAmHappy) {
        Trace.WriteLine("controller failed to load project - closing");
        LoadError();
        return false;
      }
      Trace.WriteLine("controller finished loading ok");
      // MasterLinks are created on a background task, which waits for this lock until Load
      // releases it, so the GUI can be notified before the links exist. The task's results are
      // only traced and do not change Load's return value.
      Task.Factory.StartNew(() => {
	        Trace.WriteLine("creating ml");

        lock (this.isasUnitListLock) foreach (AudioUnitBase Unit in this.isas.Units) {
          Trace.Write("ml 4 " + Unit.Name);

          iAmHappy = this.CreateML(Unit);
          Trace.WriteLine(" => " + iAmHappy.ToString());
        }
      });
    }

    Trace.WriteLine("loading finished - signaling GUI");
    // The view is built after the unit lock is released; ProjectGetView takes the lock again.
    OnGUIConfigChanged(ProjectGetView());
    return true;
  }

  /// <summary>
  /// Converts controller configuration into XML
  /// </summary>
  /// <returns>Configuration</returns>
  private XmlElement ProjectGetView() {
    XmlDocument Doc = new XmlDocument();
    // Layout: a <GUI> element with project attributes and the child elements Units, Conns, MLConns
    // and Protocol. MLConns stays empty, and link state is given per unit in MLConnected.
    XmlNode GUIElement = Doc.AppendChild(Doc.CreateElement("GUI"));
    XmlNode UnitsElement = GUIElement.AppendChild(Doc.CreateElement("Units"));
    XmlNode ConnsElement = GUIElement.AppendChild(Doc.CreateElement("Conns"));
    XmlNode MLConnsElement = GUIElement.AppendChild(Doc.CreateElement("MLConns"));
    XmlNode ProtElement = GUIElement.AppendChild(Doc.CreateElement("Protocol"));
    XmlAttribute GUIAttribute;

    // Construct GUI element ...
    GUIAttribute = GUIElement.Attributes.Append(Doc.CreateAttribute("ProjectName"));
    GUIAttribute.Value = CurrentProject.PrjName;
    GUIAttribute = GUIElement.Attributes.Append(Doc.CreateAttribute("SampleRate"));
    // SampleRate, Bitrate, FPS and ConnectionDesign use ToString with the current culture, while
    // Left and Top below use the invariant culture.
    GUIAttribute.Value = Config.Samplerate.ToString();
    GUIAttribute = GUIElement.Attributes.Append(Doc.CreateAttribute("Bitrate"));
    GUIAttribute.Value = Config.BitrateMS.ToString();
    GUIAttribute = GUIElement.Attributes.Append(Doc.CreateAttribute("FPS"));
    GUIAttribute.Value = CurrentProject.PrjFPS.ToString();
    GUIAttribute = GUIElement.Attributes.Append(Doc.CreateAttribute("ConnectionDesign"));
    GUIAttribute.Value = CurrentProject.PrjConnectionDesign.ToString();


    lock (isasUnitListLock) {
      // GUI units ...
      foreach (AudioUnitBase Unit in isas.Units) {
        XmlNode UnitElement = UnitsElement.AppendChild(Doc.CreateElement("Unit"));
        GUIAttribute = UnitElement.Attributes.Append(Doc.CreateAttribute("Name"));
        GUIAttribute.Value = Unit.Name;
        GUIAttribute = UnitElement.Attributes.Append(Doc.CreateAttribute("Type"));
        GUIAttribute.Value = Unit.Type;
        GUIAttribute = UnitElement.Attributes.Append(Doc.CreateAttribute("InPins"));
        GUIAttribute.Value = XmlConvert.ToString(Unit.CountOfInputs);
        GUIAttribute = UnitElement.Attributes.Append(Doc.CreateAttribute("OutPins"));
        GUIAttribute.Value = XmlConvert.ToString(Unit.CountOfOutputs);
        GUIAttribute = UnitElement.Attributes.Append(Doc.CreateAttribute("FreeParam"));
        GUIAttribute.Value = Unit.FreeParam;
        GUIAttribute = UnitElement.Attributes.Append(Doc.CreateAttribute("MLConnected"));
        // MLConnections is locked inside the unit lock, the same order that DeleteUnit, RenameUnit
        // and Dispose use. A unit without a link reports false.
        lock (MLConnections) {
          bool IsUnitMLConnected = MLConnections.ContainsKey(Unit.Name) ? MLConnections[Unit.Name].IsConnected : false;
          GUIAttribute.Value = XmlConvert.ToString(IsUnitMLConnected);
        }
        GUIAttribute = UnitElement.Attributes.Append(Doc.CreateAttribute("Left"));
        GUIAttribute.Value = Unit.GUILeft.ToString(CultureInfo.InvariantCulture);
        GUIAttribute = UnitElement.Attributes.Append(Doc.CreateAttribute("Top"));
        GUIAttribute.Value = Unit.GUITop.ToString(CultureInfo.InvariantCulture);
      }

      // GUI connections ...
      foreach (AudioUnitBase Unit in isas.Units) {
        foreach (PinHandle SourcePin in Unit.GetPinHandles()) {
          // One Conn element is written per output pin that has entries in SourcePins. Only the
          // first entry is used, so any further entries do not appear in the view.
          if (SourcePin.PinType == PinTyp.Out && SourcePin.SourcePins.Count != 0) {
            XmlNode ConnElement = ConnsElement.AppendChild(Doc.CreateElement("Conn"));
            GUIAttribute = ConnElement.Attributes.Append(Doc.CreateAttribute("SourceName"));
            GUIAttribute.Value = SourcePin.OwnerUnit;
            GUIAttribute = ConnElement.Attributes.Append(Doc.CreateAttribute("SourcePin"));
            GUIAttribute.Value = SourcePin.PinName;
            GUIAttribute = ConnElement.Attributes.Append(Doc.CreateAttribute("SinkName"));
            GUIAttribute.Value = SourcePin.SourcePins[0].OwnerUnit;
            GUIAttribute = ConnElement.Attributes.Append(Doc.CreateAttribute("SinkPin"));
            GUIAttribute.Value = SourcePin.SourcePins[0].PinName;
          }
        }
      }

      // Protocol ...
      for (int i = 0; i < GUIProtocol.Count; i++) {
        // Every protocol line is written in the order it was added, as a ProtLine element.
        XmlNode ProtocolElement = ProtElement.AppendChild(Doc.CreateElement("ProtLine"));
        GUIAttribute = ProtocolElement.Attributes.Append(Doc.CreateAttribute("Data"));
        GUIAttribute.Value = GUIProtocol[i];
      }
    }

    return Doc.DocumentElement;
  }
  /// <summary>
  /// Saves current configuration in XML
  /// </summary>
  /// <returns>Configuration</returns>
  internal void Save(XmlElement Config) {
    // Units are serialized under the lock, so the unit list cannot change during the write.
    lock (isasUnitListLock) {
      isas.Save(Config);
    }
  }
  #endregion
    #region MetaLink methods
  /// <summary>
  /// Prepares Metalink handle with all event handlers
  /// </summary>
  /// <param name="Masterlink">Metalink clienthandle for unit</param>
  private void InitML(MasterLink Masterlink) {
    // Every link, whether control or unit, shares the same handlers; the handlers tell them apart
    // by comparing the sender with LicenseChannel.
    Masterlink.Registered += new EventHandler<MLEventArgs>(myML_Registered);
    Masterlink.Connected += new EventHandler<MLEventArgs>(myML_Connected);
    Masterlink.Disconnected += new EventHandler<MLEventArgs>(myML_Disconnected);
    Masterlink.NameChanged += new EventHandler<MLEventArgs>(myML_NameChanged);
    Masterlink.ConnectionClosed += new EventHandler(myML_ConnectionClosed);
    Masterlink.HostChanged += new EventHandler<MLEventArgs>(myML_HostChanged);
    Masterlink.DataReceived += new EventHandler<MLDataReceivedArgs>(myML_DataReceived);
    Masterlink.PresentationStarted += new EventHandler(myML_PresentationStarted);
    Masterlink.PresentationStopped += new EventHandler(myML_PresentationStopped);
  }

  /// <summary>
  /// Remove all event handlers from Metalink client
  /// </summary>
  /// <param name="Masterlink">Metalink client handler for unit</param>
  private void DeinitML(MasterLink Masterlink) {
    // Must remove the same methods that InitML attached. Delegate removal matches by target and
    // method, so removing by method group undoes the additions.
    Masterlink.Registered -= myML_Registered;
    Masterlink.Connected -= myML_Connected;
    Masterlink.Disconnected -= myML_Disconnected;
    Masterlink.NameChanged -= myML_NameChanged;
    Masterlink.ConnectionClosed -= myML_ConnectionClosed;
    Masterlink.HostChanged -= myML_HostChanged;
    Masterlink.DataReceived -= myML_DataReceived;
    Masterlink.PresentationStarted -= myML_PresentationStarted;
    Masterlink.PresentationStopped -= myML_PresentationStopped;
  }

  /// <summary>
  /// All four commands route to GenericMLCommandHandler, which passes control-link commands on to
  /// ControllerCommandHandler. "/[STRING]" is the parameter pattern for the preset name.
  /// </summary>
  private void Add_LC_Commands() {
    LicenseChannel.AddCommand(new MLCommand(null, "SaveConfig", String.Empty, "Saves the current configuration to the project file", new MLCommand.MLCommandHandler(GenericMLCommandHandler)));
    LicenseChannel.AddCommand(new MLCommand(null, "GetPresets", String.Empty, "Provides a list of available preset configurations", new MLCommand.MLCommandHandler(GenericMLCommandHandler)));
    LicenseChannel.AddCommand(new MLCommand(null, "LoadPreset", "/[STRING]", "Loads the specified preset configuration", new MLCommand.MLCommandHandler(GenericMLCommandHandler)));
    LicenseChannel.AddCommand(new MLCommand(null, "SavePreset", "/[STRING]", "Saves the specified preset configuration", new MLCommand.MLCommandHandler(GenericMLCommandHandler)));
  }

  /// <summary>
  /// Adds events to metalink client 
  /// </summary>
  private void Add_LC_Events() {
    // Nack and Preset are the events ControllerCommandHandler sends back on this link.
    LicenseChannel.AddEvent(new MLEvent(null, "Nack", "/[STRING]", "Reports a failure and the possible reason"));
    LicenseChannel.AddEvent(new MLEvent(null, "Preset", "/[STRING]", "One item from the list of presets"));
  }

  private void LimitFunctionality() {
  }

  private void ActivateUnlimitedFunctionality() {
  }

  /// <summary>
  /// Renames path where VST plugins are located
  /// </summary>
  /// <param name="path">Path name</param>
  private void RenameVSTPluginPath(string path) {
    // The path is stored first, then the unit manager rescans and the list is rebuilt. Each entry
    // holds plugin, inputs and outputs, separated by tabs.
    _VstPluginPath = path;
    isas.InitVstPlugins();
    AvailableVSTPlugins.Clear();
    foreach (InitVSTPlugins Item in isas.InitVST) {
      AvailableVSTPlugins.Add(Item.plugin + "\t" + Item.inputs + "\t" + Item.outputs);
    }
  }

  /// <summary>
  /// Creates metalink instance for given unit
  /// </summary>
  /// <param name="aUnit">Unit which has a metalink instance</param>
  /// <returns>state of operation</returns>
  private bool CreateML(AudioUnitBase aUnit) {
    MasterLink Actual;

    // Unit links identify themselves as "obteLor|" + unit type + " v2.0" and pass 32, the same
    // low-bit value the control link uses.
    Actual = new MasterLink(aUnit.Name, "obteLor|" + aUnit.Type + " v2.0", 32, false);

    // Commands and events are read from the unit by its name, so the unit must already be in the
    // unit manager.
    InitML(Actual); // Init event handlers
    CreateCommandList(Actual, aUnit.Name); // Init unit specific commands
    CreateEventList(Actual, aUnit.Name); // Init unit specific events

    // Add unit to crossreference hash ...
    lock (MLConnections) {
      try {
        // A name already present in MLConnections makes Add throw, and false is returned before
        // RegisterMLEvent and AttachMasterlink run.
        MLConnections.Add(aUnit.Name, Actual);
      } catch {
        return false;
      }
    }

    // Register units event ...
    isas.RegisterMLEvent(aUnit);

    // Init Metalink-handler ...
    Actual.AttachMasterlink();
    return true;
  }

  /// <summary>
  /// Creates a new unit
  /// </summary>
  /// <param name="UnitTyp">Type of unit</param>
  /// <param name="UnitName">Name of unit</param>
  /// <param name="UnitDevice">Device/Filename the unit is working on</param>
  /// <param name="NumInChans">Number of incoming channels<</param>
  /// <param name="NumOutChans">Number of outgoing channels</param>
  /// <returns>state of operation</returns>
  internal bool CreateUnit(string UnitTyp, string UnitName, string UnitFreeParam, string UnitDevice, int NumInChans, int NumOutChans) {
    // Request exclusive access to units ...
    lock (isasUnitListLock) {
      Trace.WriteLine("create unit " + UnitName + " (" + UnitTyp + ")");
      // CreateML runs only when the unit manager returned a unit; the method returns true in both
      // cases.
      AudioUnitBase Unit = isas.CreateUnit(UnitTyp, UnitName, UnitFreeParam, UnitDevice, NumInChans, NumOutChans);
      if (Unit != null) CreateML(Unit);
    }
    return true;
  }

  /// <summary>
  /// Deletes an existing unit
  /// </summary>
  /// <param name="UnitName">Unit to delete</param>
  /// <returns>state of operation</returns>
  internal bool DeleteUnit(string UnitName) {
    MasterLink ActualML = null;
    // Request exclusive access to units ...
    lock (isasUnitListLock) {
      // Order: unregister the unit's events, take its link out of MLConnections, detach that link,
      // then delete the unit. The unit is deleted whether or not it had a link.
      AudioUnitBase Actual = isas.GetUnitByName(UnitName);     

      // Unregister event ...
      isas.UnregisterMLEvent(Actual);
      // Clean up crossreference hash ...
	    
	    // Always delete unit!!!
	    
      lock (MLConnections) {
        if (MLConnections.ContainsKey(UnitName)) {
          ActualML = MLConnections[UnitName];
          MLConnections.Remove(UnitName);
        }
      }

      // Destroy Metalink-handler ...
      if (!(ActualML is null)) {
        DeinitML(ActualML);
        // Detaching runs on a background task, so DeleteUnit returns without waiting for it. The
        // handlers are removed first, so events the link raises while detaching no longer reach
        // this class.
        Task.Factory.StartNew(() => ActualML.DetachMasterlink());
      }

	    Trace.WriteLine("delete unit " + UnitName);
	    isas.DeleteUnit(Actual);
	    
    }
    return true;
  }

  /// <summary>
  /// Renames an existing unit
  /// </summary>
  /// <param name="UnitName">Old name of unit</param>
  /// <param name="newName">New name of unit</param>
  /// <param name="reconnect">Inform external clients about new unit name</param>
  /// <returns>State of operation</returns>
  internal bool RenameUnit(string UnitName, string newName, bool reconnect) {
    MasterLink ActualML = null;

    // Request exclusive access to units ...
    lock (isasUnitListLock) {
      AudioUnitBase Unit = isas.GetUnitByName(UnitName);

      // Unregister event ...
      isas.UnregisterMLEvent(Unit);
      // Check if unit is connected to MLOld
      lock (MLConnections) {
        // Three cases. With no link yet, reconnect is forced and CreateML builds a link under the
        // new name. With reconnect and a link, the link is detached synchronously and a new one is
        // built. Without reconnect, the existing link is kept and rekeyed under newName.
        if (MLConnections.ContainsKey(UnitName)) {
          ActualML = MLConnections[UnitName];
          MLConnections.Remove(UnitName);
        } else {
          reconnect = true;
        }
      }
      if (reconnect && (ActualML != null)) {
        // Destroy Metalink-handler ...
        DeinitML(ActualML);
        ActualML.DetachMasterlink();
      }

      // Rename unit ...
      isas.RenameUnit(Unit, newName);

      // Recreate Metalink connection ...
      if (reconnect) {
        // Unit is renamed and was connected to some MLClient -> rebuild connection
        CreateML(Unit);
      } else {
        lock (MLConnections) {
          // Unit is renamed and has never been connected -> create new connection and keep it off
          MLConnections.Add(newName, ActualML);
        }
        // Register units event ...
        isas.RegisterMLEvent(Unit);
      }
    }
    return true;
  }

  /// <summary>
  /// Sends event from unit
  /// </summary>
  /// <param name="UnitName">Unit to address for</param>
  /// <param name="Event">Event</param>
  internal void SendEvent(string UnitName, string Event) {
    lock (MLConnections) {
      MasterLink Connection;

      // An unknown unit name throws KeyNotFoundException, which is caught, so the event is
      // dropped.
      try { Connection = MLConnections[UnitName]; }
      catch { Connection = null; }

      if (Connection != null) {
        AppendTraffic("<- (" + UnitName + ")" + Event);
        Connection.SendEvent(Event);
      }
    }
  }

  private void SendEvent(IiSConnectData Listener, string UnitName, string Event) {
    // Listener events carry the unit name as a prefix, "unit=event", followed by the listener's
    // ETX.
    Listener.SendData(UnitName + "=" + Event + Listener.ETX);
  }

  private void SendEvent(IiSConnectData Listener, object ListenerChannel, string Event) {
    // Replies to a single listener channel carry no unit prefix.
    Listener.SendData(ListenerChannel, Event + Listener.ETX);
  }

  #endregion

  #region events sent to clients ( GUi/MetaLink )

  private void OnGUIEvent(List<string> RecommitEventParam) {
    // Raised synchronously on whichever thread calls it, such as a MasterLink, unit-manager or
    // task thread.
    if (CoreEvent != null) {
      CoreEvent(this, new GUIEventArgs(RecommitEventParam));
    }
  }

  private void OnGUIDataEvent(List<string> RecommitEventParam) {
    if (CoreDataEvent != null) {
      CoreDataEvent(this, new DataEventArgs(RecommitEventParam));
    }
  }

  private void OnGUIConfigChanged(XmlElement GUIConfig) {
    if (CoreConfigChanged != null) {
      CoreConfigChanged(this, new ConfigChangedEventArgs(GUIConfig));
    }
  }

  #endregion

  #region metalink handling

  #region event handler for masterlink connection

  private void myML_Registered(object sender, MLEventArgs e) {
    MasterLink Actual = sender as MasterLink;
    Trace.WriteLine("=> " + Actual.Name + " registered");
    // Reads as (sender is the control link and the control link is not connected) or (the control
    // link is connected). So the control link always connects when it registers, and a unit link
    // connects on registration only if the control link is already up.
    if (Actual == LicenseChannel && !LicenseChannel.IsConnected || LicenseChannel.IsConnected) {
      Actual.Connect();
    }
  }

  private void myML_Connected(object sender, MLEventArgs e) {
    MasterLink Actual = sender as MasterLink;
    Trace.WriteLine("=> " + Actual.Name + " connected");

    // GUI event layout: link name, "RespMLConnectState", and "true" in XML form.
    List<string> GUIParams = new List<string>() { Actual.Name, "RespMLConnectState" };
    GUIParams.Add(XmlConvert.ToString(true));
    OnGUIEvent(GUIParams);

    // When the control link comes up, all unit links are connected as well; this covers unit links
    // that registered while it was down.
    if (Actual == LicenseChannel) { // connect all MLs
      lock (MLConnections) {
        foreach (var item in MLConnections.Values)
          item.Connect();
      }
    }
  }

  private void myML_Disconnected(object sender, MLEventArgs e) {
    AppendTraffic("Disconnected: " + (e.Data ?? String.Empty));

    MasterLink Actual = sender as MasterLink;
    Trace.WriteLine("=> " + Actual.Name + " disconnected");

    List<string> GUIParams = new List<string>() { Actual.Name, "RespMLConnectState" };
    GUIParams.Add(XmlConvert.ToString(false));
    OnGUIEvent(GUIParams);

    // Losing the control link disconnects every unit link.
    if (Actual == LicenseChannel) { // disconnect all MLs
      lock (MLConnections) {
        foreach (var item in MLConnections.Values)
          item.Disconnect();
      }
    }
  }

  private void myML_ConnectionClosed(object sender, EventArgs e) {
    // Handled like Disconnected: the GUI gets the false state, and a closed control link
    // disconnects all unit links.
    AppendTraffic("Connection closed");

    MasterLink Actual = sender as MasterLink;
    Trace.WriteLine("=> " + Actual.Name + " connection closed");

    List<string> GUIParams = new List<string>() { Actual.Name, "RespMLConnectState" };
    GUIParams.Add(XmlConvert.ToString(false));
    OnGUIEvent(GUIParams);

    if (Actual == LicenseChannel) { // disconnect all MLs
      lock (MLConnections) {
        foreach (var item in MLConnections.Values)
          item.Disconnect();
      }
    }
  }

  private void myML_NameChanged(object sender, MLEventArgs e) {
    MasterLink Actual = sender as MasterLink;
    Trace.WriteLine("=> " + Actual.Name + " name changed");
    // OldName is read from the link before any rename, and e.Data carries the new name.
    string OldName = Actual.Name;
    string NewName = e.Data;

    // A control-link rename is saved to the config file. A unit-link rename renames the unit with
    // reconnect false, so this same link stays in MLConnections under the new name.
    if (Actual == LicenseChannel) {
      LicenseChannelName = NewName;
      Config.ControlChannelName = NewName;
      WriteConfig();
    }
else {
      RenameUnit(OldName, NewName, false);

      List<string> GUIParams = new List<string>() { Actual.Name, "RespNewUnitName" };
      GUIParams.Add(e.Data);
      OnGUIEvent(GUIParams);
    }
    AppendTraffic("Name of " + OldName + " changed to " + NewName);
  }

  private void myML_HostChanged(object sender, MLEventArgs e) {
    AppendTraffic("Host changed to " + e.Data);
    MasterLink Actual = sender as MasterLink;
    Trace.WriteLine("=> " + Actual.Name + " host changed");
  }

  private void myML_PresentationStarted(object sender, EventArgs e) {
    AppendTraffic("PresentationStarted");
    MasterLink Actual = sender as MasterLink;
    Trace.WriteLine("=> " + Actual.Name + " presentation started");
    // Only the control link switches between ActivateUnlimitedFunctionality and
    // LimitFunctionality; presentation events from unit links are only logged.
    if (Actual == LicenseChannel) {
      ActivateUnlimitedFunctionality();
    }
  }

  private void myML_PresentationStopped(object sender, EventArgs e) {
    AppendTraffic("PresentationStopped");
    MasterLink Actual = sender as MasterLink;
    Trace.WriteLine("=> " + Actual.Name + " presentation stopped");
    if (Actual == LicenseChannel) {
      LimitFunctionality();
    }
  }

  private void myML_DataReceived(object sender, MLDataReceivedArgs e) {
    MasterLink Actual = sender as MasterLink;
    AppendTraffic("-> (" + Actual.Name + ")" + e.Data);
    // Received data is only logged here.
    Trace.WriteLine(Actual.Name + " DataReceived");
  }
  #endregion

  #region event handlers for metalink-commands
  private int GenericMLCommandHandler(MasterLink sender, MLCommandArgs MLCommandArgs) {
    // Commands on the control link go to the controller; for any other link, its name is used as
    // the unit name.
    if (sender == LicenseChannel) {
      return ControllerCommandHandler(sender, MLCommandArgs);
    } else {
      return UnitsCommandHandler(sender.Name, MLCommandArgs);
    }
  }

  private int ControllerCommandHandler(object sender, MLCommandArgs MLCommandArgs) {
    Trace.WriteLine("ControllerCommandHandler");
    MasterLink MLSender = sender as MasterLink;
    // sender is either a MasterLink (from GenericMLCommandHandler) or a listener (from
    // HandleListenerPDU). Exactly one of these casts succeeds, and replies go to whichever it is.
    IiSConnectData ListenerSender = sender as IiSConnectData;

    // MLCommandArgs[0] is the command name. Unknown names fall through and still return 0.
    switch (MLCommandArgs[0]) {
      case "SaveConfig":
        SaveConfig();
        break;
      case "GetPresets":
      {
        List<string> Presets = new List<string>();
        GetPresets(Presets);
        foreach (string Preset in Presets) {
            // Each preset goes out as its own Preset event; listeners receive it with the prefix
            // "System=".
            if (MLSender != null) MLSender.SendEvent("Preset/" + Slash.QSlash(Preset));
            if (ListenerSender != null) SendEvent(ListenerSender, "System", "Preset/" + Slash.QSlash(Preset));
        }
      }

        break;
      case "LoadPreset":
      {
          string Preset = Slash.QDeSlash(MLCommandArgs[1]);
          List<string> Presets = new List<string>();
          GetPresets(Presets);
          // Only existing presets can be loaded or saved, so SavePreset cannot create one; new
          // presets are made through GLNewPreset.
          if (Presets.Contains(Preset)) {
              lock (isasUnitListLock) {
                  isas.LoadPreset(Preset, GUIProtocol);
              }
          } else {
              if (MLSender != null) MLSender.SendEvent("Nack/" + Slash.QSlash("Preset not found"));
              if (ListenerSender != null) SendEvent(ListenerSender, "System", "Nack/" + Slash.QSlash("Preset not found"));
          }
      }
        break;
      case "SavePreset":
      {
          string Preset = Slash.QDeSlash(MLCommandArgs[1]);
          List<string> Presets = new List<string>();
          GetPresets(Presets);
          if (Presets.Contains(Preset)) {
              lock (isasUnitListLock) {
                  isas.SavePreset(Preset);
              }
          } else {
              if (MLSender != null) MLSender.SendEvent("Nack/" + Slash.QSlash("Preset not found"));
              if (ListenerSender != null) SendEvent(ListenerSender, "System", "Nack/" + Slash.QSlash("Preset not found"));
          }
        }
        break;
    }
    // Errors here are reported as Nack events and never through the return value.
    return 0;
  }

  private int UnitsCommandHandler(string UnitName, MLCommandArgs MLCommandArgs) {
    // Build commandset
    List<string> Commands = new List<string> { UnitName };
    // Builds [unit, command, params...]. For example, unit "U1" with the args Cmd, TRUE becomes
    // ["U1","Cmd","true"] after LowerBooleanInCommand.
    Commands.AddRange(MLCommandArgs);
    LowerBooleanInCommand(Commands);

    // Request exclusive access to units
    lock (isasUnitListLock) {
      Trace.WriteLine(UnitName + " UnitsCommandHandler 1");

      AudioUnitBase Actual = isas.GetUnitByName(UnitName);
      // Request for unknown unit ...
      if (Actual == null) {
        Trace.WriteLine(UnitName + " UnitsCommandHandler 2");

        // HandleListenerPDU picks up this Error text for its Nack.
        MLCommandArgs.Error = "Unknown unit";
        return -1;
      }

      // Passes true where Execute passes false. The result of ExecuteCommand is not used, so only
      // an unknown unit returns -1.
      isas.ExecuteCommand(Actual, Commands,true);
    }

    Trace.WriteLine(UnitName + " UnitsCommandHandler 3");

    return 0;
  }

  private void LowerBooleanInCommand(List<string> Commands) {
    for (int i = 0; i < Commands.Count; i++) {
      // Only the exact upper-case TRUE and FALSE are rewritten, so "True" or "tRUE" pass
      // unchanged. The unit name at index 0 is checked as well.
      if (Commands[i] == "TRUE") {
        Commands[i] = "true";
      }

      if (Commands[i] == "FALSE") {
        Commands[i] = "false";
      }
    }
  }

  private int GetPresets(List<string> Presets) {
    // Clears the list first, so it holds only the current presets; the return value is their
    // count.
    Presets.Clear();
    lock (isasUnitListLock) {
      isas.GetPresets(Presets);
    }
    return Presets.Count;
  }

  #endregion

  #region helpermethods for Controller / Metalink

  private void CreateCommandList(MasterLink Actual, string UnitName) {
    ASCommand aCmd;
    AudioUnitBase Unit = isas.GetUnitByName(UnitName);
    if (Unit == null) return;
    foreach (ASCommand Command in Unit.GetCommands()) {
      // Only commands flagged UseAsMLCommand are exposed on the link, and their branch is dropped
      // (null).
      if (Command.UseAsMLCommand) {
        aCmd = new ASCommand(null, Command.Command, Command.Params, Command.Help, true, null);
        AddCommand(Actual, aCmd);
      }
    }
  }
  private bool AddCommand(MasterLink Actual, ASCommand Command) {
    Actual.AddCommand(new MLCommand(Command.Branch, Command.Command, Command.Params, Command.Help, new MLCommand.MLCommandHandler(GenericMLCommandHandler)));
    return true;
  }

  private void CreateEventList(MasterLink Actual, string UnitName) {
    ASEventArgs.ASEvent aEvent;
    AudioUnitBase Unit = isas.GetUnitByName(UnitName);
    if (Unit == null) return;
    foreach (ASEventArgs.ASEvent Event in Unit.GetEvents()) {
        aEvent = new ASEventArgs.ASEvent(null, Event.Event, Event.Params, Event.Help);
      AddEvent(Actual, aEvent);
    }

    // Every unit link also gets two Nack forms: a message alone, and a message with details.
    aEvent = new ASEventArgs.ASEvent(null, "Nack", "/[STRING]", "Fehlermeldung");
    AddEvent(Actual, aEvent);
    aEvent = new ASEventArgs.ASEvent(null, "Nack", "/[STRING]/[STRING]", "Fehlermeldung, Details");
    AddEvent(Actual, aEvent);
  }
  private bool AddEvent(MasterLink Actual, ASEventArgs.ASEvent Event) {
    Actual.AddEvent(new MLEvent(Event.Branch, Event.Event, Event.Params, Event.Help));
    return true;
  }

  private void ShowError(string Caption, string Message) {
    // GUI event layout: "GUI", the message kind, the caption, then the message.
    OnGUIEvent(new List<string>() { "GUI", "ShowErrorMessage", Caption, Message });
  }

  private void ShowInfo(string Caption, string Message) {
    OnGUIEvent(new List<string>() { "GUI", "ShowInfoMessage", Caption, Message });
  }

  #endregion

  #endregion

  #region handlers for gui-commands
  private int GLCreateUnit(List<string> Params) {
    // Params = Target | Command | UnitType | UnitName | UnitFreeParam | UnitDevice | iInChannels | iOutChannels
    CreateUnit(Params[2], Params[3], Params[4], Params[5], int.Parse(Params[6]), int.Parse(Params[7]));
    // int.Parse throws on non-numeric channel counts, and the exception propagates out of Execute.
    return 0;
  }
  private int GLRenameUnit(List<string> Params) {
    // Params = Target | Command | oldName | NewName
    RenameUnit(Params[2], Params[3], true);
    // reconnect true always rebuilds the unit's MasterLink under the new name, whether or not it
    // had one.
    return 0;
  }
  private int GLConnectPins(List<string> Params) {
    lock (isasUnitListLock) {
      // Params[2] and Params[3] are passed unchanged to the unit manager as the two pin
      // identifiers.
      isas.ConnectPins(Params[2], Params[3]);
    }
    return 0;
  }
  private int GLDisconnectPins(List<string> Params) {
    lock (isasUnitListLock) {
      isas.DisconnectPins(Params[2], Params[3]);
    }
    return 0;
  }
  private int GLDeleteUnit(List<string> Params) {
    // Params = Target | Command | UnitName
    DeleteUnit(Params[2]);
    return 0;
  }
  private int GLProjectNew(List<string> Params) {
    // The file name is only recorded in the config; nothing here writes the project file.
    string FileName = Path.Combine(ProjectFilesPath, Params[2] + ".asz");
    CurrentProject.New();
    Config.LastProjectFile = FileName;
    WriteConfig();
    return 0;
  }
  private int GLProjectLoad(List<string> Params) {
    string FileName;
    // Params[2] names a project in ProjectFilesPath, so "Show" gives <ProjectFilesPath>/Show.asz.
    // Without it the last project file is used, and with neither the GUI gets an error and -1 is
    // returned.
    if (Params.Count > 2) {
      FileName = Path.Combine(ProjectFilesPath, Params[2] + ".asz");
    } else if (!string.IsNullOrEmpty(Config.LastProjectFile)) {
      FileName = Config.LastProjectFile;
    } else {
      List<string> GUIParams = new List<string>() { "GUI", "Error", "No filename given" };
      OnGUIEvent(GUIParams);
      return -1;
    }
    // DirectoryNotFoundException and FileNotFoundException derive from IOException, so they must
    // be caught before it; XmlException covers unreadable project content.
    try {
      CurrentProject.Load(FileName);
      try { Console.Title = "obteLor - " + CurrentProject.PrjName; } catch { }
    } catch (DirectoryNotFoundException) {
      List<string> GUIParams = new List<string>() { "GUI", "Error", "Directory not found" };
      OnGUIEvent(GUIParams);
      return -1;
    } catch (FileNotFoundException) {
      List<string> GUIParams = new List<string>() { "GUI", "Error", "File not found" };
      OnGUIEvent(GUIParams);
      return -1;
    } catch (IOException) {
      List<string> GUIParams = new List<string>() { "GUI", "Error", "File already opened by another process" };
      OnGUIEvent(GUIParams);
      return -1;
    } catch (XmlException) {
      List<string> GUIParams = new List<string>() { "GUI", "Error", "Invalid project file" };
      OnGUIEvent(GUIParams);
      return -1;
    }
    // LastProjectFile changes only after a successful load, so a failed load keeps the previous
    // file.
    Config.LastProjectFile = FileName;
    WriteConfig();
    return 0;
  }
  private int GLProjectSave(List<string> Params) {
    string FileName;
    if (Params.Count > 2) {
      FileName = Path.Combine(ProjectFilesPath, Params[2] + ".asz");
    } else if (!string.IsNullOrEmpty(Config.LastProjectFile)) {
      FileName = Config.LastProjectFile;
    } else {
      List<string> GUIParams = new List<string>() { "GUI", "Error", "No filename given" };
      OnGUIEvent(GUIParams);
      return -1;
    }
    try {
      CurrentProject.Save(FileName);
      // On success the GUI gets the saved name without folder or extension.
      List<string> GUIParams = new List<string>() { "GUI", "ProjectSaved", Path.GetFileNameWithoutExtension(FileName) };
      OnGUIEvent(GUIParams);
    } catch (UnauthorizedAccessException) {
      List<string> GUIParams = new List<string>() { "GUI", "Error", "Access denied" };
      OnGUIEvent(GUIParams);
      return -1;
    } catch (IOException) {
      List<string> GUIParams = new List<string>() { "GUI", "Error", "File already opened by another process" };
      OnGUIEvent(GUIParams);
      return -1;
    }
    // As with loading, LastProjectFile is updated only after a successful save.
    Config.LastProjectFile = FileName;
    WriteConfig();
    return 0;
  }
  private int GLProjectsGetAvailable(List<string> Params) {
    if (CoreEvent == null) // Only GUI uses this command
      return 0;
    string[] FileNames;
    try {
      FileNames = Directory.GetFiles(ProjectFilesPath, "*.asz", SearchOption.TopDirectoryOnly);
    } catch (DirectoryNotFoundException) {
      // A missing project folder is created and reported as containing no projects.
      Directory.CreateDirectory(ProjectFilesPath);
      FileNames = new string[0];
    }
    // The reply starts with the current project name, followed by one name per project file.
    List<string> GUIParams = new List<string>() { "GUI", "ProjectsAvailable", CurrentProject.PrjName };
    foreach (string FileName in FileNames) {
      // GetFiles with a three-letter extension pattern also matches longer extensions such as
      // ".aszx", so the exact extension is checked again.
      if (Path.GetExtension(FileName) == ".asz") {
        GUIParams.Add(Path.GetFileNameWithoutExtension(FileName));
      }
    }
    OnGUIEvent(GUIParams);
    return 0;
  }
  private int GLProjectIsModified(List<string> Params) {
    List<string> GUIParams = new List<string>() { "GUI", "ProjectIsModified" };
    // Sends "True" or "False" literally, not the lower-case XmlConvert form used elsewhere.
    GUIParams.Add(CurrentProject.IsModified ? "True" : "False");
    OnGUIEvent(GUIParams);
    return 0;
  }
  private int GLProjectGetView(List<string> Params) {
    OnGUIConfigChanged(ProjectGetView());
    return 0;
  }
  private int GLQuerySystemInformation(List<string> Params) {
    List<string> GUIParams = new List<string>() { "GUI", "RespSystemInformation" };
    GUIParams.Add(AudioServerVersion);
    OnGUIEvent(GUIParams);
    return 0;
  }
  private int GLGetAvailableSoundcards(List<string> Params) {
    List<string> GUIParams = new List<string>() { "GUI", "AvailableSoundcards" };
    GUIParams.AddRange(AvailableSoundcards);
    OnGUIEvent(GUIParams);
    return 0;
  }
  private int GLGetAvailableVSTPlugins(List<string> Params) {
    List<string> GUIParams = new List<string>() { "GUI", "AvailableVSTPlugins" };
    GUIParams.AddRange(AvailableVSTPlugins);
    OnGUIEvent(GUIParams);
    return 0;
  }
  private int GLOpenASIOControl(List<string> Params) {
    if (CurrentCardID >= 0) {
      AllSounddevices[CurrentCardID].OpenControlPanel();
    }
    return 0;
  }
  private int GLSetAudioProperty(List<string> Params) {
    // Params = Target | Command | SampleRate | SampleBufferSize | Framerate | ConnectionDesign | bitrate
    // emergency setup
    if (Params.Count < 7) return 0;

    // first handle any changes that require resetting the server
    bool Reconfigure = false;
    // A change of sample rate, buffer size, connection design or bitrate requires a full engine
    // restart; a frame-rate change alone does not.
    if (Config.Samplerate != XmlConvert.ToInt32(Params[2])
        || Config.Samplebuffer != XmlConvert.ToInt32(Params[3])
        || isas.ConnectionDesignRect != XmlConvert.ToBoolean(Params[5])
        || Config.BitrateMS != XmlConvert.ToInt32(Params[6])) {
      Reconfigure = true;
    }

    // New values are stored before the restart because InitBass and ChangeSamplerate read
    // Config.Samplerate.
    Config.Samplerate = XmlConvert.ToInt32(Params[2]);
    if (CurrentCardID >= 0)
      AllSounddevices[CurrentCardID].Samplerate = Config.Samplerate;
    Config.Samplebuffer = XmlConvert.ToInt32(Params[3]);
    isas.Fps = XmlConvert.ToInt32(Params[4]);
    isas.ConnectionDesignRect = XmlConvert.ToBoolean(Params[5]);
    Config.BitrateMS = XmlConvert.ToInt32(Params[6]);

    // Restart order: save the project, delete all units and their links, free and re-create the
    // engine, retune the unit manager, then reload the project by name. The reload resolves to
    // <ProjectFilesPath>/<PrjName>.asz.
    if (Reconfigure) {
      SaveConfig();     // first save config as we need to do this here not at project level

      NewProject();     // empty project to force disconnection etc before doing global reset

      DisposeBass();    // free bass engine

      // reinit bass
      InitBass();

      isas.ChangeSamplerate(Config.Samplerate);   // adjust filter designs

      // reload and completely redesign the project
      GLProjectLoad(new List<string>() { "Controller", "ProjectLoad", CurrentProject.PrjName });
    } else {
      // inform clients to reload project to apply changes
      GLProjectLoad(new List<string>() { "Controller", "ProjectLoad", CurrentProject.PrjName });
    }

    return 0;
  }
  private int GLGetAudioProperty(List<string> Params) {
    // The first reply follows SetAudioProperty's order: sample rate, buffer, fps, connection
    // design, bitrate.
    List<string> GUIParams = new List<string>() { "GUI", "GetAudioPropertyResp" };
    GUIParams.Add(XmlConvert.ToString(Config.Samplerate));
    GUIParams.Add(XmlConvert.ToString(Config.Samplebuffer));
    GUIParams.Add(XmlConvert.ToString(isas.Fps));
    GUIParams.Add(XmlConvert.ToString(isas.ConnectionDesignRect));
    GUIParams.Add(XmlConvert.ToString(Config.BitrateMS));
    OnGUIEvent(GUIParams);

    // The second reply lists key/value pairs of the current card, or an empty key with a note when
    // no card is selected.
    GUIParams = new List<string>() { "GUI", "GetAudioDeviceInfos" };
    if (CurrentCardID >= 0) {
      foreach (var Item in AllSounddevices[CurrentCardID].GetDeviceInfos()) {
        GUIParams.Add(Item.Key);
        GUIParams.Add(Item.Value);
      }
    } else {
      GUIParams.Add("");
      GUIParams.Add("No applicable sound card");
    }
    OnGUIEvent(GUIParams);
    return 0;
  }
  private int GLGetPresets(List<string> Params) {
    List<string> Presets = new List<string>();
    GetPresets(Presets);
    List<string> GUIParams = new List<string>() { "GUI", "GetPresetsResp" };
    GUIParams.AddRange(Presets);
    OnGUIEvent(GUIParams);
    return 0;
  }
  private int GLGetUnitsOfPreset(List<string> Params) {
    List<string> UnitNames = new List<string>();
    lock (isasUnitListLock) {
      isas.GetPresets(Params[2], UnitNames);
    }
    List<string> GUIParams = new List<string>() { "GUI", "GetUnitsOfPresetResp" };
    GUIParams.AddRange(UnitNames);
    OnGUIEvent(GUIParams);
    return 0;
  }
  private int GLNewPreset(List<string> Params) {
    lock (isasUnitListLock) {
      // Deleting first makes NewPreset replace any preset of the same name. The Params entries
      // from index 3 on are the unit names.
      isas.DeletePreset(Params[2]);
      isas.NewPreset(Params[2], Params.Select(x => x).Skip(3).ToList());
    }
    return 0;
  }
  private int GLDeletePreset(List<string> Params) {
    lock (isasUnitListLock) {
      isas.DeletePreset(Params[2]);
    }
    return 0;
  }
  private int GLLoadPreset(List<string> Params) {
    lock (isasUnitListLock) {
      isas.LoadPreset(Params[2], GUIProtocol);
    }
    return 0;
  }
  private int GLGetAllMidiDevices(List<string> Params) {
    List<string> DeviceNames = new List<string>();
    // Reads the MIDI device list outside the unit lock, turning each device into its description.
    foreach (var Dev in isas._MidiDevices) {
      DeviceNames.Add(MidiInputDevice.GetDeviceDescription(Dev.DeviceID));
    }
    List<string> GUIParams = new List<string>() { "GUI", "GetAllMidiDevicesResp" };
    GUIParams.AddRange(DeviceNames);
    OnGUIEvent(GUIParams);
    return 0;
  }
  private int GLGetUnitsWithMTCSupport(List<string> Params) {
    List<string> UnitNames = new List<string>();
    lock (isasUnitListLock) {
      foreach (var Unit in isas.Units) {
        if (Unit is IMTCReader) {
          UnitNames.Add(Unit.Name);
        }
      }
    }
    List<string> GUIParams = new List<string>() { "GUI", "GetUnitsWithMTCSupportResp" };
    GUIParams.AddRange(UnitNames);
    OnGUIEvent(GUIParams);
    return 0;
  }
  private int GLSetMidiDevtoUnit(List<string> Params) {
    isas.ConnectMTC(Params);
    return 0;
  }
  private int GLGetAllMidiConnections(List<string> Params) {
    // One GUI event per MIDI input device, holding the device id, its description, then the names
    // of the units bound to it.
    foreach (var Con in isas._MidiConnections) {
      List<string> GUIParams = new List<string>() { "GUI", "GetAllMidiConnectionsResp" };
      GUIParams.Add(XmlConvert.ToString(Con.Key.DeviceID));
      GUIParams.Add(MidiInputDevice.GetDeviceDescription(Con.Key.DeviceID));
      foreach (var Dev in Con.Value) {
        AudioUnitBase Unit = Dev as AudioUnitBase;
        GUIParams.Add(Unit.Name);
      }
      OnGUIEvent(GUIParams);
    }
    return 0;
  }
  #endregion

  #region IDispose
  public void Dispose() {
    // Order: the control link first, then the agent string and the engine, then every unit link
    // and the unit manager under both locks, with the unit lock taken first.
    DeinitML(LicenseChannel);
    LicenseChannel.DetachMasterlink();
    Marshal.FreeHGlobal(myUserAgentPtr);
    DisposeBass();

    lock (isasUnitListLock) {
      lock (MLConnections) {
        foreach (var item in MLConnections.Values) {
          // Handlers are removed before detaching, so events a link raises while detaching no
          // longer reach this class.
          DeinitML(item);
          item.DetachMasterlink();
        }
        MLConnections.Clear();
      }
      isas.Dispose();
    }
  }

  #endregion
}
}
