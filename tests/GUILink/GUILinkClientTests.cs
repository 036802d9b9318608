using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml;
using GUILink.Client;
using GUILink.Events;
using GUILink.Interfaces;
using GUILink.Server;
using Xunit;

namespace GUILink.Tests
{
    /// <summary>The GUI's link client against the link's server end on 127.0.0.1.</summary>
    public class GUILinkClientTests
    {
        /// <summary>A core that answers "Controller Ping" with a GUI event and its project view.</summary>
        sealed class PingCore : ICmdEvt, IDataStream, IXmlConfig
        {
            public event EventHandler<GUIEventArgs> CoreEvent;
            public event EventHandler<DataEventArgs> CoreDataEvent;
            public event EventHandler<ConfigChangedEventArgs> CoreConfigChanged;

            public bool Execute(List<string> Commands)
            {
                if (Commands[0] != "Controller" || Commands[1] != "Ping") return false;
                CoreEvent(this, new GUIEventArgs(new List<string> { "GUI", "Pong", Commands[2] }));
                CoreDataEvent(this, new DataEventArgs(new List<string> { "GUI", "SysInfo", "12" }));
                var doc = new XmlDocument();
                doc.LoadXml("<GUI ProjectName=\"p1\"><Units/></GUI>");
                CoreConfigChanged(this, new ConfigChangedEventArgs(doc.DocumentElement));
                return true;
            }
        }

        [Fact]
        public void CommandReachesTheCore_AndItsRepliesComeBack()
        {
            var received = new BlockingCollection<string>();
            var core = new PingCore();
            using (var server = new GUILinkServer(core, core, core, 0))
            {
                server.Start();
                Environment.SetEnvironmentVariable("GUILINK_PORT", server.Port.ToString());
                using (var client = new GUILinkClient("127.0.0.1"))
                {
                    client.CoreEvent += (s, e) => received.Add(string.Join("/", e.RecommitEventParams));
                    client.CoreDataEvent += (s, e) => received.Add(string.Join("/", e.RecommitEventParams));
                    client.CoreConfigChanged += (s, e) => received.Add(e.GUIConfig.Name + ":" + e.GUIConfig.GetAttribute("ProjectName"));
                    client.Connect();

                    Assert.True(client.Execute(new List<string> { "Controller", "Ping", "42" }));
                    Assert.False(client.Execute(new List<string> { "NoSuchUnit", "Ping" }));

                    string item;
                    var got = new List<string>();
                    while (got.Count < 3 && received.TryTake(out item, 10000)) got.Add(item);
                    Assert.Equal(new[] { "GUI/Pong/42", "GUI/SysInfo/12", "GUI:p1" }, got);
                }
            }
        }
    }
}
