/*
 * Serves as the shared base for audio units: text commands, split into a list whose second entry
 * is the command name, go through ExecuteCommand to handlers registered in Commands, under a lock
 * so one command runs at a time per unit. Output pins in Streams are looked up by name to set or
 * read volume, mute and lock state. Replies leave through OnEvent as slash-separated strings or
 * through OnGUIEvent as lists. Named presets are XML elements owned by a private document; saving
 * one calls the overridable Save, and loading one calls the abstract Stop and ClearParameter
 * before Load. Dispose cuts all pin connections, then calls the subclass's DestroyUnit and empties
 * Streams.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Un4seen.Bass;
using dorvoVel.ASEventArgs;
using System.Globalization;

namespace dorvoVel.Core
{
    /// <summary>
    /// Subclasses supply DestroyUnit, StartUpdate, StopUpdate, Stop and ClearParameter, fill
    /// Streams and Events, and can add their own entries to Commands after this constructor has
    /// registered the shared ones.
    /// </summary>
    internal abstract class AudioUnitBase:IDisposable
    {

        #region internal "Event"
        /// <summary>
        /// Raised with one slash-separated reply string such as "OutputVolume/&lt;pin&gt;/0.5000";
        /// the null check in OnEvent keeps a unit without subscribers from throwing.
        /// </summary>
        internal event EventHandler<UnitEventArgs> Event;
        internal void OnEvent(string EventData)
        {
            if (Event != null)
            {
                Event(this, new UnitEventArgs(EventData));
            }
        }
        
        /// <summary>
        /// Carries list-shaped replies for the GUI; GUISetPos sends its echoed parameter list
        /// through this event.
        /// </summary>
        internal event EventHandler<GUIUnitEventArgs> GUIEvent;
        internal void OnGUIEvent(List<string> EventData)
        {
            if (GUIEvent!=null)
            {
                GUIEvent(this, new GUIUnitEventArgs(EventData));
            }
        }

        /// <summary>
        /// Subclasses can raise this with list data via OnGUIDataEvent; like the other events it is
        /// skipped when nobody subscribed.
        /// </summary>
        internal event EventHandler<UnitGUIDataEventArgs> GUIDataEvent;
        internal void OnGUIDataEvent(List<string> EventData)
        {
            if (GUIDataEvent != null)
            {
                GUIDataEvent(this, new UnitGUIDataEventArgs(EventData));
            }
        }

        #endregion
        #region Wichtig  (Dispose)

        /// <summary>
        /// Owner document for every stored preset element; elements created or imported here stay
        /// bound to it, which is why SavePresets imports them again into the target document.
        /// </summary>
        private XmlDocument PresetXMLCreator;
        /// <summary>
        /// Maps preset name to its Preset element; since names are keys, each name holds at most
        /// one preset.
        /// </summary>
        private Dictionary<string, XmlElement> Presets;
        #region interne Dinge
        /// <summary>
        /// Serializes ExecuteCommand, so a unit runs one command at a time even when commands
        /// arrive from several threads.
        /// </summary>
        private object ExecutionSerializerLock;
        #region Dispose
        /// <summary>
        /// Set once by Dispose(bool); ExecuteCommand checks it under the lock and ignores every
        /// command afterwards, and a second Dispose does nothing.
        /// </summary>
        private bool disposed = false;
        protected abstract bool DestroyUnit();
        /// <summary>
        /// Suppressing finalization keeps the finalizer from running Dispose(false) after a proper
        /// teardown.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Managed cleanup runs only when called from Dispose(); from the finalizer only the flag
        /// is set. Connections are removed first, so other units' pins no longer point at this
        /// unit's pins by the time DestroyUnit runs.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    RemoveAllConnections();
                    //UnRegister
                    DestroyUnit();
                    Streams.Clear();
                }
                disposed = true;
            }
        }
        /// <summary>
        /// Runs only if Dispose was never called and touches no managed state.
        /// </summary>
        ~AudioUnitBase()
        {
            Dispose(false);
        }
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// The lists are created before the commands are registered because Commands.Add needs the
        /// list. delimiterChars holds the double quote, used by most pin lookups below to split a
        /// quoted name.
        /// </summary>
        internal AudioUnitBase(string name)
        {
            ExecutionSerializerLock = new object();
            Commands = new List<ASCommand>();
            Events = new List<ASEvent>();
            Streams = new List<PinHandle>();
            delimiterChars=new char[]{'"'};
            Name = name;

            Commands.Add(new ASCommand(null, "GUISetPos", "", "", false, GUISetPos));
            Commands.Add(new ASCommand(null, "StartUpdate", "", "Startet periodisches Update für die GUI", false, StartUpdate));
            Commands.Add(new ASCommand(null, "StopUpdate", "", "Stoppt periodisches Update für die GUI", false, StopUpdate));

            Commands.Add(new ASCommand(null, "LOCK", "/[STRING]", "Sperrt den aktuellen Stream", false, Lock));
            Commands.Add(new ASCommand(null, "UNLOCK", "/[STRING]", "Entsperrt den aktuellen Stream", false, Unlock));

            Presets = new Dictionary<string, XmlElement>();
            PresetXMLCreator = new XmlDocument();
        }

        #region Verbindungen aufheben
        //alle eigenen Streams werden von den Subscriptions getrennt und
        //alle Subscriptions, die sich für die eigenen Streams interessieren, werden gelöscht
        protected void RemoveAllConnections()
        {
            // Iterates a snapshot copy of Streams from GetPinHandles.
            foreach (PinHandle stream in GetPinHandles())
            {
                // An output pin clears its own source list; an input pin instead asks each of its
                // sources to drop it.
                if (stream.PinType == PinTyp.Out)						//Output
                {
                   stream.RemoveAllSourcePins(); 
                }
                else													//Input
                {
                    // Copied first so the loop still runs if removing a pin changes SourcePins.
                    List<PinHandle> Unpluglist = new List<PinHandle>(stream.SourcePins);
                    foreach (PinHandle source in Unpluglist)
                    {
                        source.RemoveSourcePin(stream); 
                    }
                }
            }
        }
        #endregion

        #region Ausführung
        /// <summary>
        /// Only FullCommand[1] is read for matching, case-sensitively; the first ASCommand with
        /// that name receives the whole list plus bFromMaster. An unknown name does nothing, and
        /// the handler's bool result is dropped.
        /// </summary>
        internal void ExecuteCommand(List<string> FullCommand, bool bFromMaster)
        {
            lock (ExecutionSerializerLock) //nur eine Instanz zur Zeit darf ausführen
            {
                if (disposed)
                {
                    return;
                }
                for (int i = 0; i < Commands.Count; i++)
                {
                    if (Commands[i].Command == FullCommand[1])
                    {
                        Commands[i].Handler(FullCommand, bFromMaster);
                        break;
                    }
                }
            }
        }

        #endregion

        #region Stream Management
        /// <summary>
        /// Compares against FullName, not PinName, and returns null when no pin matches, so callers
        /// must check.
        /// </summary>
        internal PinHandle GetPinHandle(string pinNameLocal)
        {
            PinHandle ph = null;
            for (int i = 0; i < Streams.Count; i++)
            {
                if (Streams[i].FullName.Equals(pinNameLocal))
                {
                    ph = Streams[i];
                    break;
                }
            }
            return ph;
        }
        /// <summary>
        /// Splits on '.', so "Unit.Out1" gives ["Unit","Out1"] and index 1 picks "Out1"; a name
        /// without a dot is used whole. Only output pins match, only the first match is changed,
        /// and false means no pin matched.
        /// </summary>
        internal bool SetVolume(string pinNameLocal, float vol)
        {
            int iIndex = 0;
            string[] Spl = pinNameLocal.Split('.');
            if(Spl.Length>=2)
            {
                iIndex = 1;
            }
            bool bRetVal = false;
            for (int i = 0; i < Streams.Count; i++)
            {
                if (Streams[i].PinType == PinTyp.Out && Streams[i].PinName.Equals(Spl[iIndex]))
                {
                    Streams[i].SetVolume(vol);
                    bRetVal = true;
                    break;
                }
            }
            return bRetVal;
        }
        /// <summary>
        /// Unlike SetVolume this splits on the double quote: "\"Out1\"" gives ["","Out1",""] and
        /// index 1 picks "Out1"; without a quote the whole string is compared.
        /// </summary>
        internal bool SetMute(string pinNameLocal)
        {
            int iIndex = 0;
            string[] Spl = pinNameLocal.Split(delimiterChars);
            if (Spl.Length >= 2)
            {
                iIndex = 1;
            }
            bool bRetVal = false;
            for (int i = 0; i < Streams.Count; i++)
            {
                if (Streams[i].PinType == PinTyp.Out && Streams[i].PinName.Equals(Spl[iIndex]))
                {
                    Streams[i].SetMute();
                    bRetVal = true;
                    break;
                }
            }
            return bRetVal;
        }
        /// <summary>
        /// Same lookup as SetMute: first output pin whose PinName equals the part after the first
        /// quote, or the whole string when there is no quote.
        /// </summary>
        internal bool SetUnMute(string pinNameLocal)
        {
            int iIndex = 0;
            string[] Spl = pinNameLocal.Split(delimiterChars);
            if (Spl.Length >= 2)
            {
                iIndex = 1;
            }
            bool bRetVal = false;
            for (int i = 0; i < Streams.Count; i++)
            {
                if (Streams[i].PinType == PinTyp.Out && Streams[i].PinName.Equals(Spl[iIndex]))
                {
                    Streams[i].SetUnMute();
                    bRetVal = true;
                    break;
                }
            }
            return bRetVal;
        }
        /// <summary>
        /// vol is written as soon as a pin matches, but success is reported only if that volume is
        /// 0 or more, so a negative value from the pin counts as failure while vol still holds it.
        /// </summary>
        internal bool GetVolume(string pinNameLocal, ref float vol)
        {
            int iIndex = 0;
            string[] Spl = pinNameLocal.Split(delimiterChars);
            if (Spl.Length >= 2)
            {
                iIndex = 1;
            }
            bool bRetVal = false;
            for (int i = 0; i < Streams.Count; i++)
            {
                if (Streams[i].PinType == PinTyp.Out && Streams[i].PinName.Equals(Spl[iIndex]))
                {
                    vol = Streams[i].GetVolume();
                    if (vol >= 0)
                    {
                        bRetVal = true;
                    }
                    break;
                }
            }
            return bRetVal;
        }
        /// <summary>
        /// Succeeds whenever a matching output pin exists; mute is left untouched otherwise.
        /// </summary>
        internal bool GetMute(string pinNameLocal, ref bool mute)
        {
            int iIndex = 0;
            string[] Spl = pinNameLocal.Split(delimiterChars);
            if (Spl.Length >= 2)
            {
                iIndex = 1;
            }
            bool bRetVal = false;
            for (int i = 0; i < Streams.Count; i++)
            {
                if (Streams[i].PinType == PinTyp.Out && Streams[i].PinName.Equals(Spl[iIndex]))
                {
                    mute = Streams[i].GetMute();
                    bRetVal = true;
                    break;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Always reads Spl[1], so the name must contain at least one double quote or indexing
        /// throws; unlike the volume lookups it matches input and output pins alike.
        /// </summary>
        internal bool SetLock(string pinNameLocal)
        {
            string[] Spl = pinNameLocal.Split(delimiterChars);
            bool bRetVal = false;
            for (int i = 0; i < Streams.Count; i++)
            {
                if (Streams[i].PinName.Equals(Spl[1]))
                {
                    Streams[i].Lock();
                    break;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Mirrors SetLock, calling Unlock on the first pin with that name; same quote requirement.
        /// </summary>
        internal bool RemoveLock(string pinNameLocal)
        {
            string[] Spl = pinNameLocal.Split(delimiterChars);
            bool bRetVal = false;
            for (int i = 0; i < Streams.Count; i++)
            {
                if (Streams[i].PinName.Equals(Spl[1]))
                {
                    Streams[i].Unlock();
                    break;
                }
            }
            return bRetVal;
        }
        #endregion
        #region GetInfoS:
        /// <summary>
        /// Returns copies, so callers can change the list without altering the unit's own Commands;
        /// the ASCommand objects themselves are shared.
        /// </summary>
        internal List<ASCommand> GetCommands()
        {
            return new List<ASCommand>(Commands);
        }
        internal List<ASEvent> GetEvents()
        {
            return new List<ASEvent>(Events);
        }
        /// <summary>
        /// Also used by RemoveAllConnections to loop over a snapshot.
        /// </summary>
        internal List<PinHandle> GetPinHandles()
        {
            return new List<PinHandle>(Streams);
        }
        #endregion
        #region MLApplikationsdefinierteMethoden (Command)
        
        /// <summary>
        /// param[2] is the pin name and param[3] the linear volume parsed by XmlConvert, so a dot
        /// decimal like "0.75" is expected. QDeSlash is tried first; if it throws, the raw text is
        /// used.
        /// </summary>
        private bool SetOutputVolume(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 2)
            {
                return false;
            }
            string pinNameLocal;
            try
            {
                pinNameLocal = iSObjects.Net.Slash.QDeSlash(param[2]);
            }
            catch
            {
                pinNameLocal = param[2];
            }
            float vol = XmlConvert.ToSingle(param[3]);
            return SetVolume(pinNameLocal, vol);
        }

        /// <summary>
        /// Same name handling as SetOutputVolume, then mutes the matching output pin.
        /// </summary>
        private bool SetOutputMute(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
            {
                return false;
            }
            string pinNameLocal;
            try
            {
                pinNameLocal = iSObjects.Net.Slash.QDeSlash(param[2]);
            }
            catch
            {
                pinNameLocal = param[2];
            }
            return SetMute(pinNameLocal);
        }
        /// <summary>
        /// Same name handling as SetOutputMute, then unmutes the matching output pin.
        /// </summary>
        private bool SetOutputUnMute(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
            {
                return false;
            }
            string pinNameLocal;
            try
            {
                pinNameLocal = iSObjects.Net.Slash.QDeSlash(param[2]);
            }
            catch
            {
                pinNameLocal = param[2];
            }
            return SetUnMute(pinNameLocal);
        }
        /// <summary>
        /// Maps decibels to a linear level: below -60 dB the pin is silenced (-70 gives 0), above 0
        /// dB it is capped (+3 gives 1), and in between Utils.DBToLevel with reference 1 converts
        /// it.
        /// </summary>
        private bool SetOutputVolumedB(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 2)
            {
                return false;
            }
            string pinNameLocal;
            try
            {
                pinNameLocal = iSObjects.Net.Slash.QDeSlash(param[2]);
            }
            catch
            {
                pinNameLocal = param[2];
            }
            float vol=1;
            double fdB = XmlConvert.ToDouble(param[3]);
            if (fdB < -60)
            {
                vol = 0;
            }
            else if (fdB > 0)
            {
                vol = 1;
            }
            else
            {
                vol = (float)Utils.DBToLevel(fdB, 1);
            }
            return SetVolume(pinNameLocal, vol);
        }

        /// <summary>
        /// Answers through OnEvent, not the return value: a level of 0.5 gives
        /// "OutputVolume/&lt;pin&gt;/0.5000", and a fourth parameter is appended as a further "/"
        /// field. The name is re-encoded with QSlash before it goes into the reply.
        /// </summary>
        private bool GetOutputVolume(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
            {
                return false;
            }
            string pinNameLocal;
            try
            {
                pinNameLocal = iSObjects.Net.Slash.QDeSlash(param[2]);
            }
            catch
            {
                pinNameLocal = param[2];
            }
            string UID = "";
            if (param.Count >= 4)
            {
                UID = param[3];
            }
            float vol = 1;
            if (GetVolume(pinNameLocal, ref vol))
            {
                pinNameLocal = iSObjects.Net.Slash.QSlash(pinNameLocal);
                if (param.Count >= 4)
                {
                    OnEvent("OutputVolume/" + pinNameLocal + "/" + vol.ToString("0.0000", CultureInfo.InvariantCulture) + "/" + UID);
                }
                else
                {
                    OnEvent("OutputVolume/" + pinNameLocal + "/" + vol.ToString("0.0000", CultureInfo.InvariantCulture));
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Replies "OutputMute/&lt;pin&gt;/TRUE" or ".../FALSE"; unlike the volume replies no
        /// fourth field is echoed.
        /// </summary>
        private bool GetOutputMute(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
            {
                return false;
            }
            string pinNameLocal;
            try
            {
                pinNameLocal = iSObjects.Net.Slash.QDeSlash(param[2]);
            }
            catch
            {
                pinNameLocal = param[2];
            }
            bool mute = false;
            if (GetMute(pinNameLocal, ref mute))
            {
                pinNameLocal = iSObjects.Net.Slash.QSlash(pinNameLocal);
                OnEvent("OutputMute/" + pinNameLocal + "/" + (mute ? "TRUE" : "FALSE"));
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Same as GetOutputVolume but converts the level with Utils.LevelToDB (reference 1) before
        /// formatting it with four decimals.
        /// </summary>
        private bool GetOutputVolumedB(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
            {
                return false;
            }
            string pinNameLocal;
            try
            {
                pinNameLocal = iSObjects.Net.Slash.QDeSlash(param[2]);
            }
            catch
            {
                pinNameLocal = param[2];
            }
            string UID = "";
            if (param.Count >= 4)
            {
                UID = param[3];
            }
            float vol = 0;
            if (GetVolume(pinNameLocal, ref vol))
            {
                pinNameLocal = iSObjects.Net.Slash.QSlash(pinNameLocal);
                float fdB = (float)Utils.LevelToDB(vol, 1);
                if (param.Count >= 4)
                {
                    OnEvent("OutputVolumedB/" + pinNameLocal + "/" + fdB.ToString("0.0000", CultureInfo.InvariantCulture) + "/" + UID);
                }
                else
                {
                    OnEvent("OutputVolumedB/" + pinNameLocal + "/" + fdB.ToString("0.0000", CultureInfo.InvariantCulture));
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Passes param[2] unchanged to SetLock, which needs a double quote in it; returns true
        /// even when no pin matched.
        /// </summary>
        private bool Lock(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 2)
            {
                return false;
            }
            SetLock(param[2]);
            return true;
        }

        /// <summary>
        /// Counterpart of Lock, with the same quote requirement and the same true result.
        /// </summary>
        private bool Unlock(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 2)
            {
                return false;
            }
            RemoveLock(param[2]);
            return true;
        }

        /// <summary>
        /// Expects exactly five entries, 3 and 4 being left and top in invariant culture (e.g.
        /// "12.5"); a bad number throws FormatException out of ExecuteCommand. The echo is the
        /// request with its name replaced by "RespGUISetPos".
        /// </summary>
        private bool GUISetPos(List<string> param, bool bFromMaster)
        {
            if (param.Count != 5)
            {
                return false;
            }
            double Left = double.Parse(param[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            double Top = double.Parse(param[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            GUILeft = Left;
            GUITop = Top;
            List<string> ReturnList = new List<string>(param);
            ReturnList[1] = "RespGUISetPos";
            OnGUIEvent(ReturnList);
            return true;
        }

        /// <summary>
        /// Counts clients that asked for periodic updates: the abstract StartUpdate runs only on 0
        /// to 1 and StopUpdate on 1 to 0, so two StartUpdate commands need two StopUpdate commands
        /// before updates stop.
        /// </summary>
        private int ClientUpdateCounter=0;
        protected List<ASCommand> Commands;

        protected abstract void StartUpdate();
        protected bool StartUpdate(List<string> param, bool bFromMaster)
        {
            if (ClientUpdateCounter == 0)
            {
                StartUpdate();
            }
            ClientUpdateCounter++;
            return true;
        }
        protected abstract void StopUpdate();
        /// <summary>
        /// A StopUpdate at zero is ignored, so the counter never goes negative.
        /// </summary>
        protected virtual bool StopUpdate(List<string> param, bool bFromMaster)
        {
            if (ClientUpdateCounter == 0)
            {
                return true;
            }
            ClientUpdateCounter--;
            if (ClientUpdateCounter == 0)
            {
                StopUpdate();
            }
            return true;
        }
        #endregion
        #region Interne Dinge
        protected List<ASEvent> Events;
        #region Events
        #endregion
        #region NamesPinStuff
        /// <summary>
        /// Called by LoadPreset before ClearParameter and Load.
        /// </summary>
        protected abstract bool Stop();
        protected abstract void ClearParameter();
        protected List<PinHandle> Streams;
        #endregion
        #region Event-Management
        #endregion
        #endregion

        #region Presets
        internal bool HasPreset(string PresetName)
        {
            return Presets.ContainsKey(PresetName);
        }

        /// <summary>
        /// The parameter shadows the field, so this.Presets is the dictionary; the caller's list is
        /// cleared, refilled with the names and its count returned.
        /// </summary>
        internal int GetPresets(List<string> Presets)
        {
            Presets.Clear();
            Presets.AddRange(this.Presets.Keys);
            return Presets.Count;
        }

        /// <summary>
        /// Overwriting reuses the stored element: RemoveAll drops its children and attributes, so
        /// the Name attribute is added back. Save then writes the unit's current state into a fresh
        /// Config child.
        /// </summary>
        internal bool SavePreset(string PresetName)
        {
            XmlElement Preset;
            if (Presets.ContainsKey(PresetName))
            {
                //überschreiben
                Preset = Presets[PresetName];
                Preset.RemoveAll();
            }
            else
            {
                //anlegen:
                Preset = PresetXMLCreator.CreateElement("Preset");
                Presets.Add(PresetName, Preset);
            }
            XmlAttribute attr = PresetXMLCreator.CreateAttribute("Name");
            attr.Value = PresetName;
            Preset.Attributes.Append(attr);

            XmlElement Config = PresetXMLCreator.CreateElement("Config");
            Preset.AppendChild(Config);
            Save(Config);
            return true;
        }

        /// <summary>
        /// Stop and ClearParameter run before Load, so a failing Load leaves the unit stopped and
        /// cleared. Preset["Config"] is the first child element named Config.
        /// </summary>
        internal bool LoadPreset(string PresetName, List<string> LoadProtocol)
        {
            if (!Presets.ContainsKey(PresetName))
            {
                return false;
            }
            XmlElement Preset = Presets[PresetName];
            XmlElement Config = Preset["Config"];
            Stop();
            ClearParameter();
            return Load(Config, LoadProtocol);
        }

        /// <summary>
        /// Replaces all presets; every child node must be an element with a Name attribute, and a
        /// duplicate name makes Dictionary.Add throw, keeping those added so far. Importing copies
        /// the nodes into PresetXMLCreator.
        /// </summary>
        internal bool LoadPresets(XmlElement xPresets)
        {
            Presets.Clear();
            foreach (XmlElement Preset in xPresets.ChildNodes)
            {
                XmlElement NewPreset = this.PresetXMLCreator.ImportNode(Preset, true) as XmlElement;
                XmlAttribute attr = NewPreset.Attributes["Name"];
                Presets.Add(attr.Value, NewPreset);
            }

            return true;
        }

        internal bool DeletePreset(string PresetName)
        {
            if (!Presets.ContainsKey(PresetName))
            {
                return false;
            }
            Presets.Remove(PresetName);
            return true;
        }

        /// <summary>
        /// Appends copies to xPresets without clearing it; the stored elements stay owned by
        /// PresetXMLCreator.
        /// </summary>
        internal void SavePresets(XmlElement xPresets)
        {
            foreach (XmlElement Preset in Presets.Values)
            {
                xPresets.AppendChild(xPresets.OwnerDocument.ImportNode(Preset, true));
            }
        }
        #endregion Presets
        #region Eigenschaften
        /// <summary>
        /// Set by GUISetPos and Load, written out by Save.
        /// </summary>
        internal double GUILeft
        {
            get;
            set;
        }
        internal double GUITop
        {
            get;
            set;
        }
        internal string Name
        {
            get;
            set;
        }
        internal string Type
        {
            get;
            set;
        }   //gibt an welcher Typ dieser Klasse instanziert wurde
        internal string Device
        {
            get;
            set;
        }   //gibt das Device an in dem diese Instanz läuft
        internal string FreeParam
        {
            get;
            set;
        }   //gibt die freie Eingabe an, die diese Instanz bekam/haben möchte
        /// <summary>
        /// Holds only the double quote, set in the constructor.
        /// </summary>
        internal char[] delimiterChars;
        internal int CountOfInputs
        {
            get;
            set;
        }                //gibt die max Anzahl der möglichen Eingänge an
        internal int CountOfOutputs
        {
            get;
            set;
        }               //gibt die max Anzahl der möglichen Ausgänge an
        #endregion Eigenschaften
        #region Save und Load
        /// <summary>
        /// Writes identity and layout as attributes; counts go through XmlConvert and positions
        /// through the invariant culture, so the text reads the same in any locale.
        /// </summary>
        internal virtual void Save(XmlElement Config)
        {
            XmlAttribute att;
            Config.Attributes.Append(att = Config.OwnerDocument.CreateAttribute("Name"));
            att.Value = Name;
            Config.Attributes.Append(att = Config.OwnerDocument.CreateAttribute("Type"));
            att.Value = Type;
            Config.Attributes.Append(att = Config.OwnerDocument.CreateAttribute("Device"));
            att.Value = Device;
            Config.Attributes.Append(att = Config.OwnerDocument.CreateAttribute("FreeParam"));
            att.Value = FreeParam;
            Config.Attributes.Append(att = Config.OwnerDocument.CreateAttribute("CountOfInputs"));
            att.Value = XmlConvert.ToString(CountOfInputs);
            Config.Attributes.Append(att = Config.OwnerDocument.CreateAttribute("CountOfOutputs"));
            att.Value = XmlConvert.ToString(CountOfOutputs);
            Config.Attributes.Append(att = Config.OwnerDocument.CreateAttribute("GUILeft"));
            att.Value = GUILeft.ToString(CultureInfo.InvariantCulture);
            Config.Attributes.Append(att = Config.OwnerDocument.CreateAttribute("GUITop"));
            att.Value = GUITop.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Only GUILeft and GUITop are read back; a missing or unparseable attribute becomes 0
        /// instead of failing, so this returns true. Name, Type and the counts written by Save are
        /// not restored here.
        /// </summary>
        internal virtual bool Load(XmlElement Config, List<string> LoadProtocol)
        {
            XmlAttribute att = Config.Attributes["GUILeft"];
            double val;
            if (att == null || !double.TryParse(att.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
            {
                val = 0;
            }
            GUILeft = val;
            att = Config.Attributes["GUITop"];
            if (att == null || !double.TryParse(att.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
            {
                val = 0;
            }
            GUITop = val;
            return true;
        }
        /// <summary>
        /// Only replaces Name; subclasses can override to extend it.
        /// </summary>
        internal virtual void RenameTo(string newName)
        {
            Name = newName;
        }
        #endregion Save und Load
    }
}
