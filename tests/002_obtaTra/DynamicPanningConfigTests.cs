using System;
using Xunit;
using Gui = obtaTra.Dialogs.DynamicPanningUI;
using Server = dorvoVel.Core;

namespace obtaTra.Tests
{
    /// <summary>The dynamic-panning dialog reads the config the DynPanning unit sends
    /// (GetConfigResp) and sends its own back with SetConfig; both ends must read each other.</summary>
    public class DynamicPanningConfigTests
    {
        [Fact]
        public void DialogConfigRoundTripsThroughTheServerFormat()
        {
            var unit = new Server.DynamicPanningConfig { StartTime = TimeSpan.Zero, Duration = TimeSpan.FromMinutes(10), SizeX = 510, SizeY = 425 };
            var dialog = new Gui.DynamicPanningConfig();
            dialog.Load(unit.Save());
            Assert.Equal(TimeSpan.FromMinutes(10), dialog.PanningDuration);
            Assert.Equal(510, dialog.SizeX);

            // What ShowConfig adds for a unit with one output and one input, the source moved.
            dialog.Speakers.Add("Speaker 1", new Gui.Speaker("Speaker 1") { x = 40, y = 20, Volume = 1.0 });
            var source = new Gui.Source("Source 1") { x = 120, y = 200, Range = 100 };
            source.Speakers.Add("Speaker 1");
            dialog.Sources.Add(source.Name, source);
            dialog.MTCStartTime = TimeSpan.FromSeconds(5);

            var back = new Server.DynamicPanningConfig();
            back.Load(dialog.Save());
            Assert.Equal(TimeSpan.FromSeconds(5), back.StartTime);
            Assert.Equal(40, back.Speakers["Speaker 1"].x);
            Assert.Equal(120, back.Sources["Source 1"].x);
            Assert.Equal(new[] { "Speaker 1" }, back.Sources["Source 1"].Speakers);
        }
    }
}
