/*
 * Keeps the project's audio units, wires their output pins to input pins, forwards unit events
 * outward and drives MIDI time code into units that implement IMTCReader. Units come from
 * UnitFactory through CreateUnit. Every output pin that is not connected is registered with
 * DevNull: ConnectPins takes it off and DisconnectPins puts it back. Init has to run before any
 * MIDI method, because it creates the MIDI maps. ChangeSamplerate creates the DevNull that
 * CreateUnit, DeleteUnit and the pin methods use, so it has to run before them. Load rebuilds
 * units, then connections, then MIDI links in that order, and Save writes the same sections back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Un4seen.Bass;
using dorvoVel.ASEventArgs;
using Un4seen.Bass.AddOn.Vst;
using System.IO;
using System.Diagnostics;
using dorvoVel.Core.Tools;
using radio42.Multimedia.Midi;


namespace dorvoVel.Core
{
	internal class UnitManager : IDisposable
	{
		#region Units Management

		#region Events
		#region MLEvent
		/// <summary>
		/// Raised once for each event of a unit that was attached through RegisterMLEvent, carrying
		/// that unit's name.
		/// </summary>
		internal event EventHandler<UnitManagerEventArgs> Event;
		private void OnEvent(string UnitName, UnitEventArgs RecommitEventParam)
		{
			if(Event != null)
				Event(this, new UnitManagerEventArgs(UnitName, RecommitEventParam));
		}
		#endregion

		#region GUIEvent
		/// <summary>
		/// Fed by every unit made in CreateUnit, which subscribes UnitGUIEvent to it.
		/// </summary>
		internal event EventHandler<GUIUnitManagerEventArgs> GUIEvent;
		private void OnGUIEvent(GUIUnitEventArgs RecommitEventParam)
		{
			if (GUIEvent != null)
				GUIEvent(this, new GUIUnitManagerEventArgs(RecommitEventParam));
		}
		#endregion

		#region GUIDataEvent
		/// <summary>
		/// Fed by every unit made in CreateUnit through UnitGUIDataEvent.
		/// </summary>
		internal event EventHandler<GUIDataStreamEventArgs> GUIDataEvent;
		private void OnGUIDataEvent(UnitGUIDataEventArgs REParam)
		{
			if (GUIDataEvent != null)
				GUIDataEvent(this, new GUIDataStreamEventArgs(REParam));
		}
		#endregion
		#endregion



		#region Properties

		/// <summary>
		/// Unit names are unique within this list, because CreateUnit refuses a name that
		/// GetUnitByName already finds.
		/// </summary>
		internal List<AudioUnitBase> Units { get; set; }
		internal List<Soundcard> InitSound { get; set; }
		/// <summary>
		/// Refilled by GetAvailableVSTPlugins and handed read-only to each unit that CreateUnit
		/// builds.
		/// </summary>
		internal List<InitVSTPlugins> InitVST { get; set; }
		internal List<MidiInputDevice> _MidiDevices { get; set; }
		/// <summary>
		/// Keys are the opened input devices, and values are the readers that receive their time
		/// code. Lookups by device number go through DeviceID.
		/// </summary>
		internal Dictionary<MidiInputDevice, List<IMTCReader>> _MidiConnections { get; set; }
		/// <summary>
		/// Holds one time-code accumulator per opened device, with the same keys as
		/// _MidiConnections.
		/// </summary>
		internal Dictionary<MidiInputDevice, iSTC> MidiTimeCodes { get; set; }
		/// <summary>
		/// Used to turn hours, minutes, seconds and frames into one frame count, and passed to each
		/// new unit.
		/// </summary>
		internal int Fps
		{
			get { return fps; }
			// Values below 1 are raised to 25, so the frame arithmetic never uses a rate of zero.
			set { fps = value < 1 ? 25 : value; }
		}
		internal bool ConnectionDesignRect
		{
			get { return connectionDesignRect; }
			set { connectionDesignRect = value; }
		}

		#endregion

		#region Startup
		/// <summary>
		/// The MIDI maps are created only in Init, and DevNull only in ChangeSamplerate.
		/// </summary>
		internal UnitManager()
		{
			Units = new List<AudioUnitBase>();
			InitSound = new List<Soundcard>();
			InitVST = new List<InitVSTPlugins>();
		}
		~UnitManager()
		{
			if (DevNull != null) DevNull.Close();
		}

		/// <summary>
		/// Creates one MidiInputDevice per input port present at call time and resets both MIDI
		/// maps. It always returns true.
		/// </summary>
		internal bool Init()
		{
			bool retVal = true;





			_MidiDevices = new List<MidiInputDevice>();
			_MidiConnections = new Dictionary<MidiInputDevice, List<IMTCReader>>();
			MidiTimeCodes = new Dictionary<MidiInputDevice, iSTC>();
			for (int i = 0; i < MidiInputDevice.GetDeviceCount(); i++)
			{
				_MidiDevices.Add(new MidiInputDevice(i));
			}



			return retVal;
		}

		/// <summary>
		/// Returns true even when the plugin folder does not exist and nothing was scanned.
		/// </summary>
		internal bool InitVstPlugins()
		{
			this.GetAvailableVSTPlugins(Controller.Instance._VstPluginPath);
			return true;
		}

		#endregion

		/// <summary>
		/// Does nothing if a device with this number is already a key. The map entries are added
		/// before Open, so they exist even when opening fails, and ConnectMTC's Single lookup still
		/// finds one.
		/// </summary>
		internal void OpenAndStartMidiDevice(int index)
		{
			var mid = _MidiConnections.Where(x => x.Key.DeviceID == index).Select(x => x.Key).SingleOrDefault();
			if (mid == null)
			{
				mid = new MidiInputDevice(index);
				_MidiConnections.Add(mid, new List<IMTCReader>());
				MidiTimeCodes.Add(mid, new iSTC());

				mid.AutoPairController = true;
				mid.MessageReceived += InDevice_MessageReceived;

				if (mid.Open())
				{
					mid.Start();
				}
			}
		}

		/// <summary>
		/// Only devices that report IsStarted are closed and dropped from both maps. A device that
		/// is in the map but not started stays there.
		/// </summary>
		internal void StopAndCloseMidiDevice(int index)
		{
			var o = from midiTC in _MidiConnections.Keys
					where (midiTC != null) &&
						(midiTC.DeviceID == index) &&
						(midiTC.IsStarted)
					select midiTC;
			foreach (var ot in o.ToList())
			{
				ot.Stop();
				ot.Close();
				ot.MessageReceived -= InDevice_MessageReceived;
				_MidiConnections.Remove(ot);
				MidiTimeCodes.Remove(ot);
			}
		}

		/// <summary>
		/// The argument is not read. Entries stay in both maps, and Load clears them itself after
		/// calling this.
		/// </summary>
		internal void StopAndCloseAllMidiDevices(List<string> param)
		{
			var o = from midiTC in _MidiConnections.Keys
					where (midiTC.IsStarted)
					select midiTC;
			foreach (var ot in o)
			{
				ot.Stop();
				ot.Close();
				ot.MessageReceived -= InDevice_MessageReceived;
			}
		}

		/// <summary>
		/// Expects [2] as the device number, [3] as its description and names of units from [4] on.
		/// For example, {"Controller","ConnectMTC","1","Desc","A","B"} opens device 1 only if its
		/// description is "Desc", then makes A and B its only readers. Names that match no unit are
		/// ignored.
		/// </summary>
		internal void ConnectMTC(List<string> param)
		{
			int _midiID = XmlConvert.ToInt32(param[2]);
			string _midiName = param[3];
			if (MidiInputDevice.GetDeviceDescription(_midiID) != _midiName) return;
			this.OpenAndStartMidiDevice(_midiID);
			var hs = new HashSet<string>(param.Skip(4));
			var m1 = _MidiConnections.Keys.Where(mid => mid.DeviceID == _midiID).Single();
			// Units that do not implement IMTCReader are skipped here.
			var imtcs = Units.Where(u => hs.Contains(u.Name)).OfType<IMTCReader>();
			// Clearing first makes each call replace the reader list instead of adding to it.
			_MidiConnections[m1].Clear();
			_MidiConnections[m1].AddRange(imtcs);
		}

		/// <summary>
		/// Here [1] is the device number and [2] the unit name, one position earlier than in
		/// ConnectMTC. The list is copied so that readers can be removed while looping.
		/// </summary>
		internal void DisconnectMTC(List<string> param)
		{
			var m1 = new MidiInputDevice(XmlConvert.ToInt32(param[1]));
			if (_MidiConnections.ContainsKey(m1))
			{
				foreach (var aUnit in _MidiConnections[m1].ToList())
				{
					if ((aUnit as AudioUnitBase).Name == param[2])
					{
						_MidiConnections[m1].Remove(aUnit);
					}
				}
			}
		}

		/// <summary>
		/// CurrTC is the accumulator of the device that sent the message being handled. _ffHour and
		/// fullframe hold the last full-frame time.
		/// </summary>
		iSTC CurrTC;
		int _ffHour, fullframe;
		/// <summary>
		/// Quarter-frame messages build the time code nibble by nibble. Each Single case assigns
		/// the low nibble and the matching Multiple case adds the high nibble, so the low one must
		/// arrive first in each cycle. For example, SingleF 5 and then MultipleF 1 give 5 + 16 = 21
		/// frames. The MultipleH value is never added, so Hours keeps only its low nibble, and that
		/// message only marks the time as complete.
		/// </summary>
		private void InDevice_MessageReceived(object sender, MidiMessageEventArgs e)
		{
			_senderDevice = sender as MidiInputDevice;
			CurrTC = MidiTimeCodes[_senderDevice];
			if (e.IsShortMessage)
			{
				var Value = e.ShortMessage.TimeCodeValue;
				switch (e.ShortMessage.TimeCodeType)
				{
					case MIDIMTCType.SingleF: CurrTC.Frames = Value; break;
					case MIDIMTCType.MultipleF: CurrTC.Frames += Value << 4; break;
					case MIDIMTCType.SingleS: CurrTC.Seconds = Value; break;
					case MIDIMTCType.MultipleS: CurrTC.Seconds += Value << 4; break;
					case MIDIMTCType.SingleM: CurrTC.Minutes = Value; break;
					case MIDIMTCType.MultipleM: CurrTC.Minutes += Value << 4; break;
					case MIDIMTCType.SingleH: CurrTC.Hours = Value; break;
					case MIDIMTCType.MultipleH: CurrTC.isComplete = true; break;
				}

				if (CurrTC.isComplete)
				{
					// Frames are capped below the frame rate before conversion, so a higher frame
					// number never moves past the next second.
					if (CurrTC.Frames >= this.fps) CurrTC.Frames = this.fps - 1;
					// At 25 fps, 01:02:03 frame 4 gives ((1*60+2)*60+3)*25+4 = 93079.
					var currFrame = (((CurrTC.Hours * 60) + CurrTC.Minutes) * 60 + CurrTC.Seconds) * this.fps + CurrTC.Frames;

					foreach (var aUnit in _MidiConnections[_senderDevice])
					{
						aUnit.UpdateMTC(currFrame);
					}
					// Only the flag is reset. The fields are overwritten by the next cycle.
					CurrTC.isComplete = false;
				}
			}
			else if (e.IsSysExMessage)
			{
				// Matches a MIDI full-frame SysEx, with 0x7F at [1] and sub-IDs 01 01 at [3] and
				// [4], and the hour, minute, second and frame in [5] to [8].
				byte[] data = e.SysExMessage.Message;
				if (e.EventType == MidiMessageEventType.SystemExclusive &&
					data != null && data.Length > 8 && data[1] == 0x7F && data[3] == 0x01 && data[4] == 0x01)
				{

					// The mask keeps the low five bits, which hold the hour. In the MIDI time-code
					// format the bits above them carry the frame rate. For example, 0x21 gives
					// hour 1.
					_ffHour = data[5] & 0x1F;
					fullframe = (((_ffHour * 60) + data[6]) * 60 + data[7]) * this.Fps + data[8];

					foreach (var aUnit in _MidiConnections[_senderDevice])
					{
						// Full-frame messages reach readers through SetMTC, while completed
						// quarter-frame sequences use UpdateMTC.
						aUnit.SetMTC(fullframe);
					}
				}
			}
		}

		/// <summary>
		/// Each matching file is attached as a DSP to handle 0 only long enough to read its input
		/// and output channel counts, and the handle is freed afterwards. The file name without its
		/// extension becomes the plugin name. If the folder is missing, it returns false and leaves
		/// InitVST as it was.
		/// </summary>
		private bool GetAvailableVSTPlugins(string path)
		{
			if (!Directory.Exists(path)) return false;

			string[] pluginDirectory = Directory.GetFiles(path, "*.dll*");
			this.InitVST.Clear();

			foreach (var plug in pluginDirectory)
			{
				int handle = BassVst.BASS_VST_ChannelSetDSP(0, plug, BASSVSTDsp.BASS_VST_DEFAULT, 1);
				var pluginInfo = new BASS_VST_INFO();
				BassVst.BASS_VST_GetInfo(handle, pluginInfo);
				var UnitParam = new InitVSTPlugins(Path.GetFileNameWithoutExtension(plug), pluginInfo.chansIn, pluginInfo.chansOut, plug);
				this.InitVST.Add(UnitParam);
				BassVst.BASS_VST_ChannelFree(handle);
			}
			return true;
		}

		/// <summary>
		/// The new DevNull starts empty. Streams that were added to the old one are not added to it
		/// here.
		/// </summary>
		internal void ChangeSamplerate(int sampleRate)
		{
			if (DevNull != null) DevNull.Close();
			DevNull = new DevNull(sampleRate);
		}


		#region Load/Save
		/// <summary>
		/// Units missing any of the six attributes, or with counts that are not integers, are
		/// skipped without error. A unit that cannot be created or fails its own Load ends the
		/// whole load with false, and units created before it stay in Units. Presets load only
		/// after the unit's settings loaded.
		/// </summary>
		internal bool Load(XmlElement Config, List<string> LoadProtocol)
		{
			bool bRetVal = false;
			XmlElement EleUnits = Config.GetXmlBranch("Units", false);
			XmlElement ProjectInfo = Config.GetXmlBranch("ProjectInfo", false);
			XmlElement EleConnections = Config.GetXmlBranch("Connections", false);

			Trace.WriteLine("unitmanager is loading project settings");
			foreach (XmlElement ele in ProjectInfo)
			{
				switch (ele.Name)
				{
					// This goes through the Fps setter, so values below 1 become 25. It is read
					// before any unit is created, so new units receive this rate.
					case "FPS": Fps = XmlConvert.ToInt32(ele.InnerText); break;
					// XmlConvert.ToBoolean accepts only lowercase literals, so lowering the text
					// lets "True" parse.
					case "ConnectionDesign": ConnectionDesignRect = XmlConvert.ToBoolean(ele.InnerText.ToLowerInvariant()); break;
				}
			}

			Trace.WriteLine("unitmanager is loading project");
			foreach (XmlElement ele in EleUnits.SelectNodes("Unit"))
			{
				XmlAttribute attr = ele.Attributes["Type"];
				if (attr == null) continue;
				string sTyp = attr.Value;

				attr = ele.Attributes["Name"];
				if (attr == null) continue;
				string UnitName = attr.Value;

				attr = ele.Attributes["FreeParam"];
				if (attr == null) continue;
				string sFParam = attr.Value;

				attr = ele.Attributes["Device"];
				if (attr == null) continue;
				string sDev = attr.Value;

				attr = ele.Attributes["CountOfInputs"];
				if (attr == null) continue;
				if (!int.TryParse(attr.Value, out int NumInChans)) continue;

				attr = ele.Attributes["CountOfOutputs"];
				if (attr == null) continue;
				if (!int.TryParse(attr.Value, out int NumOutChans)) continue;

				Trace.WriteLine("create unit " + UnitName + " (" + sTyp + ")");
				// CreateUnit returns null for a name already in use, so a duplicate unit in the
				// file fails the load.
				var unit = CreateUnit(sTyp, UnitName, sFParam, sDev, NumInChans, NumOutChans);

				if (unit != null)
				{
					Trace.WriteLine(UnitName + " is loading settings");
					bRetVal = unit.Load(ele, LoadProtocol);
					if (bRetVal)
					{
						var presets = ele["Presets"];
						if (presets != null)
						{
							Trace.WriteLine(UnitName + " is loading presets");
							unit.LoadPresets(presets);
						}
					}
				}
				else
				{
					Trace.WriteLine(UnitName + " could not be created");
					bRetVal = false;
				}

				if (!bRetVal)
				{
					Trace.WriteLine(UnitName + " failed to load");
					return false;
				}
			}

			#region Create new connections
			Trace.WriteLine("set up connections");
			foreach (XmlElement ele in EleConnections.SelectNodes("Connection"))
			{
				XmlAttribute attr = ele.Attributes["OutPin"];
				if (attr == null) continue;
				string sOutPin = attr.Value;

				attr = ele.Attributes["InPin"];
				if (attr == null) continue;
				string sInPin = attr.Value;

				Trace.WriteLine("connect " + sOutPin + " to " + sInPin);
				// Connections need both units to exist already, so this loop runs after every unit
				// is created. Any pin that cannot be connected aborts the load.
				bRetVal = this.ConnectPins(sOutPin, sInPin);
				if (!bRetVal)
				{
					Trace.WriteLine("failed");
					return false;
				}
			}
			#endregion

			#region Load MIDI TC Connections

			// MIDI connections come last because ConnectMTC looks up units by name. Devices that
			// were already open are closed before the maps are cleared.
			this.StopAndCloseAllMidiDevices(new List<string>());
			_MidiConnections.Clear();
			MidiTimeCodes.Clear();

			// init midi TC out from config file
			var device = Config.SelectNodes("MidiConnections/MidiDevice");
			foreach (XmlNode ele in device)
			{
				// Builds the same argument layout that ConnectMTC expects, with the unit names
				// following the device number and description.
				var param = new List<string>() { "Controller", "ConnectMTC" };
				param.Add(ele.Attributes["MidiDevID"].Value);
				param.Add(ele.Attributes["MidiDevName"].Value);

				foreach (XmlNode ele1 in ele.SelectNodes("IMTCUnit"))
				{
					param.Add(ele1.Attributes["UnitName"].Value);
				}
				this.ConnectMTC(param);
			}

			#endregion

			Trace.WriteLine("unitmanager loaded ok");
			return true;
		}

		/// <summary>
		/// Writes one Connection element for each output pin that feeds at least one input. An
		/// output pin's SourcePins holds the input pins that ConnectPins attached to it.
		/// </summary>
		internal void Save(XmlElement Config)
		{
			XmlElement EleXml;

			XmlElement EleUnits = Config.GetXmlBranch("Units", true);
			XmlElement EleConnections = Config.GetXmlBranch("Connections", true);

			XmlAttribute attr;



			foreach (AudioUnitBase aUnit in Units)
			{
				EleUnits.AppendChild(EleXml = EleUnits.OwnerDocument.CreateElement("Unit"));

				aUnit.Save(EleXml);
				aUnit.SavePresets(EleXml.GetXmlBranch("Presets", true));
				foreach (PinHandle outputPin in aUnit.GetPinHandles())
				{
					if (outputPin.PinType != PinTyp.Out) continue;
					if (outputPin.SourcePins.Count <= 0) continue;
					EleConnections.AppendChild(EleXml = EleConnections.OwnerDocument.CreateElement("Connection"));

					foreach (PinHandle inputPin in outputPin.SourcePins)
					{
						EleXml.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("OutPin"));
						attr.Value = outputPin.FullName;

						EleXml.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("InPin"));
						attr.Value = inputPin.FullName;
					}
				}
			}

			#region Save MIDI Connections
			// The device description is stored next to its number, so that ConnectMTC on load
			// skips the entry if a different device now has that number.
			var EleMidiConn = Config.OwnerDocument.CreateElement("MidiConnections");
			Config.AppendChild(EleMidiConn);

			foreach (var kvp in _MidiConnections)
			{
				XmlElement midiDev = Config.OwnerDocument.CreateElement("MidiDevice");
				EleMidiConn.AppendChild(midiDev);

				midiDev.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("MidiDevID"));
				attr.Value = XmlConvert.ToString(kvp.Key.DeviceID);

				midiDev.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("MidiDevName"));
				attr.Value = MidiInputDevice.GetDeviceDescription(kvp.Key.DeviceID);

				foreach (var imtcs in kvp.Value)
				{
					var imtcUnit = Config.OwnerDocument.CreateElement("IMTCUnit");
					midiDev.AppendChild(imtcUnit);

					var u = imtcs as AudioUnitBase;
					imtcUnit.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("UnitName"));
					attr.Value = u.Name;
				}
			}
			#endregion
		}
		#endregion

		#region Unit administration
		/// <summary>
		/// Returns the first unit with this exact name, or null.
		/// </summary>
		internal AudioUnitBase GetUnitByName(string UnitName)
		{
			return Units.Find(u => u.Name == UnitName);
		}

		#region Event Management
		/// <summary>
		/// Units report through Event only after being registered here. CreateUnit does not do
		/// this.
		/// </summary>
		internal void RegisterMLEvent(AudioUnitBase aUnit)
		{
			aUnit.Event += UnitEvent;
		}
		internal void UnregisterMLEvent(AudioUnitBase aUnit)
		{
			aUnit.Event -= UnitEvent;
		}
		private void UnitEvent(object sender, UnitEventArgs e)
		{
			OnEvent((sender as AudioUnitBase).Name, e);
		}

		private void UnitGUIEvent(object sender, GUIUnitEventArgs e)
		{
			OnGUIEvent(e);
		}

		private void UnitGUIDataEvent(object sender, UnitGUIDataEventArgs e)
		{
			OnGUIDataEvent(e);
		}
		#endregion

		#region Passive pin handling
		internal void EnablePassiveDataPull()
		{
			DevNull.EnablePassiveDataPull();
		}
		internal void DisablePassiveDataPull()
		{
			DevNull.DisablePassiveDataPull();
		}
		internal int PerformPassivePinDataPull(int length)
		{
			return DevNull.PerformPassivePinDataPull(length);
		}
		#endregion

		#region Autonomous unit management
		/// <summary>
		/// Returns null without creating anything if the name is taken. Sample rate and buffer size
		/// come from the Controller configuration, and frame rate and VST list from this manager.
		/// Every output pin of the new unit is handed to DevNull, so it is serviced until it is
		/// connected.
		/// </summary>
		internal AudioUnitBase CreateUnit(string TypString, string UnitName, string FreeParam, string Device, int NumInChans, int NumOutChans)
		{
			if (GetUnitByName(UnitName) != null)
				return null;

			UnitCreateParams param = new UnitCreateParams();
			param.UnitName = UnitName;
			param.FreeParam = FreeParam;
			param.Device = Device;
			param.NumInChans = NumInChans;
			param.NumOutChans = NumOutChans;
			param.SampleRate = Controller.Instance.Config.Samplerate;
			param.FPS = this.Fps;
			param.VSTPlugins = InitVST.AsReadOnly();
			param.SampleBuffer = Controller.Instance.Config.Samplebuffer;

			AudioUnitBase unit = UnitFactory.CreateUnit(TypString, param);

			foreach (PinHandle emptyPin in unit.GetPinHandles().Where(ph => ph.PinType == PinTyp.Out).ToList())
			{
				DevNull.AddStream(emptyPin.StreamID);
			}

			Units.Add(unit);
			unit.GUIEvent += UnitGUIEvent;
			unit.GUIDataEvent += UnitGUIDataEvent;

			return unit;
		}

		internal bool DeleteUnit(string UnitName)
		{
			Trace.WriteLine("delete unit " + UnitName);
			return DeleteUnit(GetUnitByName(UnitName));
		}
		/// <summary>
		/// The unit's output pins are taken off DevNull and the unit is removed from every MIDI
		/// reader list before it is told to destroy itself and dropped from Units. It returns false
		/// only for null.
		/// </summary>
		internal bool DeleteUnit(AudioUnitBase unit)
		{
			if (unit == null)
				return false;

			foreach (PinHandle emptyPin in unit.GetPinHandles().Where(ph => ph.PinType == PinTyp.Out).ToList())
			{
				DevNull.RemoveStream(emptyPin.StreamID);
			}

			// A unit that is not an IMTCReader casts to null. Reader lists hold no nulls, because
			// ConnectMTC filters with OfType, so that Remove finds nothing.
			foreach (var readers in _MidiConnections.Values) readers.Remove(unit as IMTCReader);

			unit.ExecuteCommand(new List<string>() { unit.Name, "Destroy" }, false);
			Units.Remove(unit);

			return true;
		}

		internal bool RenameUnit(string UnitName, string newName)
		{
			return RenameUnit(GetUnitByName(UnitName), newName);
		}
		/// <summary>
		/// Each pin keeps its pin part and takes the new unit name, so "Mixer.Out1" renamed to
		/// "Bus" becomes "Bus.Out1".
		/// </summary>
		internal bool RenameUnit(AudioUnitBase unit, string newName)
		{
			if (unit == null)
				return false;

			foreach (PinHandle pin in unit.GetPinHandles())
			{
				string sUnitName, sUnitPin;
				string oldPinName = pin.FullName;

				SplitPinName(oldPinName, out sUnitName, out sUnitPin);
				string newPinName = newName + "." + sUnitPin;
				pin.FullName = newPinName;
				pin.OwnerUnit = newName;
			}

			unit.RenameTo(newName);

			return true;
		}

		/// <summary>
		/// Always returns true, whatever the unit does with the command.
		/// </summary>
		internal bool ExecuteCommand(AudioUnitBase unit, List<string> Command, bool bFromMaster)
		{
			unit.ExecuteCommand(Command, bFromMaster);
			return true;
		}
		#endregion
		#endregion

		#region Pin administration
		/// <summary>
		/// Returns false as soon as any input pin of any unit reports outputPin through
		/// ContainsSourcePinHandle, and true otherwise.
		/// </summary>
		private bool OutputPinNotAlreadyAssigned(PinHandle outputPin)
		{
			foreach (AudioUnitBase u in this.Units)
			{
				foreach (PinHandle ph in u.GetPinHandles())
				{
					if ((ph.PinType == PinTyp.In) && ph.ContainsSourcePinHandle(outputPin))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Pin names have the form "Unit.Pin", and the unit part selects the owner. The source must
		/// be an Out pin and the destination an In pin. The output is taken off DevNull and rewound
		/// to position 0 before it is attached. The result is AddSourcePin's, because it replaces
		/// the RemoveStream result.
		/// </summary>
		internal bool ConnectPins(string source, string dest)
		{
			bool bRetVal = false;

			if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(dest))
				return bRetVal;

			string UnitName, UnitPin;
			SplitPinName(source, out UnitName, out UnitPin);
			string UnitInName, UnitInPin;
			SplitPinName(dest, out UnitInName, out UnitInPin);

			AudioUnitBase unit = GetUnitByName(UnitName);
			if (unit == null) return false;
			PinHandle opin = unit.GetPinHandle(source);
			if ((opin != null) && (opin.PinType == PinTyp.Out))
			{
				if (OutputPinNotAlreadyAssigned(opin))
				{
					AudioUnitBase unitIn = GetUnitByName(UnitInName);
					if (unitIn == null) return false;
					PinHandle ipin = unitIn.GetPinHandle(dest);
					if ((ipin != null) && (ipin.PinType == PinTyp.In))
					{
						bRetVal = DevNull.RemoveStream(opin.StreamID);
						Bass.BASS_ChannelSetPosition(opin.StreamID, 0d);
						bRetVal = opin.AddSourcePin(ipin);
					}
				}
			}
			return bRetVal;
		}
		/// <summary>
		/// Once both pins are found with the right types, the output goes back onto DevNull and the
		/// method returns true, whatever RemoveSourcePin did.
		/// </summary>
		internal bool DisconnectPins(string source, string dest)
		{
			bool bRetVal = false;

			if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(dest))
				return bRetVal;

			string UnitName, UnitPin;
			SplitPinName(source, out UnitName, out UnitPin);
			string UnitInName, UnitInPin;
			SplitPinName(dest, out UnitInName, out UnitInPin);

			AudioUnitBase unit = GetUnitByName(UnitName);
			if (unit == null) return false;
			PinHandle opin = unit.GetPinHandle(source);
			if ((opin != null) && (opin.PinType == PinTyp.Out))
			{
				AudioUnitBase unitIn = GetUnitByName(UnitInName);
				if (unitIn == null) return false;
				PinHandle ipin = unitIn.GetPinHandle(dest);
				if ((ipin != null) && (ipin.PinType == PinTyp.In))
				{
					opin.RemoveSourcePin(ipin);
					DevNull.AddStream(opin.StreamID);

					bRetVal = true;
				}
			}
			return bRetVal;
		}
		#endregion

		#region Preset administration
		/// <summary>
		/// Duplicate names across units collapse into one entry. The order comes from the HashSet,
		/// not from the units.
		/// </summary>
		internal void GetPresets(List<string> Presets)
		{
			HashSet<string> UniquePresetNames = new HashSet<string>();
			List<string> PresetNames = new List<string>();
			foreach (AudioUnitBase aUnit in Units)
			{
				aUnit.GetPresets(PresetNames);
				PresetNames.ForEach(p => UniquePresetNames.Add(p));
			}
			Presets.Clear();
			Presets.AddRange(UniquePresetNames);
		}
		internal void GetPresets(string PresetName, List<string> UnitNames)
		{
			var foundUnits =
				from foundUnit in Units
				where foundUnit.HasPreset(PresetName)
				select foundUnit;
			UnitNames.Clear();
			foundUnits.ToList().ForEach(u => UnitNames.Add(u.Name));
		}
		/// <summary>
		/// The parameter hides the Units property, which is why the query uses this.Units. Names
		/// that match no unit are skipped.
		/// </summary>
		internal void NewPreset(string PresetName, List<string> Units)
		{
			for (int i = 0; i < Units.Count; i++)
			{
				AudioUnitBase unit =
					(from u in this.Units
					 where u.Name == Units[i]
					 select u).FirstOrDefault();
				if (unit != null)
					unit.SavePreset(PresetName);
			}
		}
		internal void DeletePreset(string PresetName)
		{
			foreach (AudioUnitBase aUnit in Units)
			{
				aUnit.DeletePreset(PresetName);
			}
		}
		/// <summary>
		/// Every unit is asked, including those without this preset.
		/// </summary>
		internal void LoadPreset(string PresetName, List<string> LoadProtocol)
		{
			foreach (AudioUnitBase aUnit in Units)
			{
				aUnit.LoadPreset(PresetName, LoadProtocol);
			}
		}
		/// <summary>
		/// Only units that already hold this preset are updated, so no unit gains a new one here.
		/// </summary>
		internal void SavePreset(string PresetName)
		{
			foreach (AudioUnitBase aUnit in Units)
			{
				if (aUnit.HasPreset(PresetName))
				{
					aUnit.SavePreset(PresetName);
				}
			}
		}
		#endregion

		#region Helper
		/// <summary>
		/// Splits on '.' and keeps the first two parts. "A.B.C" gives "A" and "B", and a name
		/// without a dot throws IndexOutOfRangeException. It always returns true.
		/// </summary>
		private bool SplitPinName(string unitName, out string unitInName, out string unitInPin)
		{
			char[] sep = new char[] { '.' };
			string[] str = unitName.Split(sep);

			unitInName = str[0];
			unitInPin = str[1];
			return true;
		}
		#endregion

		#region destruction
		public void Dispose()
		{
			this.StopAndCloseAllMidiDevices(new List<string>());
			// DeleteUnit removes each unit from Units, so the loop runs over a copy.
			List<AudioUnitBase> tmp = new List<AudioUnitBase>(Units);
			foreach (AudioUnitBase aUnit in tmp)
			{
				Trace.WriteLine("delete unit " + aUnit.Name);
				DeleteUnit(aUnit);
			}
			tmp.Clear();
		}
		#endregion
		#endregion

		/// <summary>
		/// Sink for output streams that are not connected. It stays null until ChangeSamplerate
		/// runs.
		/// </summary>
		DevNull DevNull;
		int fps = 25;
		bool connectionDesignRect = true;
		/// <summary>
		/// The device whose message InDevice_MessageReceived is handling.
		/// </summary>
		private MidiInputDevice _senderDevice;
	}
}
