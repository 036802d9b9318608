using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace dorvoVel.Tests
{
    /// <summary>The timer of the MIDI and network timecode senders.</summary>
    public class MMTimerTests
    {
        [Fact]
        public void Stop_ReturnsWhileATickWaits_AndARestartLeavesOneTimerThread()
        {
            var gate = new object();
            var ticked = new ManualResetEventSlim();
            var threads = new ConcurrentQueue<int>();
            using (var timer = new MMTimer.Timer { Period = 5 })
            {
                timer.Tick += (s, e) => { threads.Enqueue(Thread.CurrentThread.ManagedThreadId); ticked.Set(); lock (gate) { } };
                int first;
                lock (gate)
                {
                    // The tick waits for a lock held here, as a player's tick waits for its track
                    // list while Player.Stop holds it and stops the timer.
                    timer.Start();
                    Assert.True(ticked.Wait(5000));
                    Assert.True(Task.Run(() => { timer.Stop(); timer.Start(); }).Wait(5000));
                    threads.TryPeek(out first);
                }
                SpinWait.SpinUntil(() => threads.Count(t => t != first) >= 5, 5000);
                Assert.True(threads.Count(t => t != first) >= 5);
                Assert.Equal(1, threads.Count(t => t == first));
            }
        }
    }
}
