using System.Collections.Generic;
using iSObjects.Net;
using ML_Connection.Net;
using Xunit;

namespace Tests.ML_Connection
{
    public class MasterLinkTests
    {
        [Fact]
        public void SplitKeepsQuotedSlashesAndRejectsOpenQuotes()
        {
            MLCommandArgs args = new MLCommandArgs();
            SplitParams.SplitMLCommand("Play/\"a/b\\\"c\"/'00:00:05:00'/3", args);
            Assert.Equal(new[] { "Play", "\"a/b\\\"c\"", "'00:00:05:00'", "3" }, args);
            Assert.Equal("a/b\"c", args[1].QDeSlash());
            Assert.Equal("a/b\"c", "a/b\"c".QSlash().QDeSlash());

            SplitParams.SplitMLCommand("Play/\"open", args);
            Assert.Empty(args);
        }

        [Fact]
        public void CommandsGoToTheHandlerOfTheirNameAndCountAndErrorsBecomeOneNackLine()
        {
            using (FakeMaster master = new FakeMaster())
            {
                List<string> calls = new List<string>();
                MasterLink link = new MasterLink("dev", "Test v1.0", 1, false);
                link.AddCommand(new MLCommand(null, "Add", "/[STRING]", "", (s, a) => { calls.Add("one " + a[1]); return 0; }));
                link.AddCommand(new MLCommand(null, "Add", "[STRING]/[INTEGER]", "", (s, a) => { calls.Add("two " + a[2]); return 0; }));
                link.AddCommand(new MLCommand(null, "Fail", null, "", (s, a) => { a.Error = "no/way\nat x"; return -1; }));
                link.Registered += (s, e) => link.Connect();
                link.AttachMasterlink();

                master.SendCommand("dev", "Add/\"x\"/5");
                master.SendCommand("dev", "Add/\"y\"");
                master.SendCommand("dev", "Fail");
                master.SendCommand("dev", "Nope/1");
                master.WaitFor(l => l == "dev: event\tNack/\"Unknown command Nope\"");
                master.WaitFor(l => l == "dev: event\tNack/\"no/way at x\"");
                Assert.Equal(new[] { "two 5", "one \"y\"" }, calls);
                Assert.True(link.IsConnected);
                Assert.Equal("FakeMaster", link.Master);
                link.DetachMasterlink();
            }
        }
    }
}
