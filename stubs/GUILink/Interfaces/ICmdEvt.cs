// Replacement of the product's own GUI link library: the contracts between the audio server core
// (001) and its GUIs (002, 004).
using System;
using System.Collections.Generic;
using GUILink.Events;

namespace GUILink.Interfaces
{
    /// <summary>Commands to the core and events from it. A command is a list of strings:
    /// [0] target ("Core"/"Controller" or a unit name), [1] command, then parameters.</summary>
    public interface ICmdEvt
    {
        bool Execute(List<string> Commands);
        event EventHandler<GUIEventArgs> CoreEvent;
    }

    /// <summary>Data sent to the GUI (meters, positions, system information).</summary>
    public interface IDataStream
    {
        event EventHandler<DataEventArgs> CoreDataEvent;
    }

    /// <summary>Configuration (the "GUI" element of a project) handed to the GUI when it changes.</summary>
    public interface IXmlConfig
    {
        event EventHandler<ConfigChangedEventArgs> CoreConfigChanged;
    }
}
