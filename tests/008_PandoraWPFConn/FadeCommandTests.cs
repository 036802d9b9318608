extern alias PandoraWPFConn;

using System;
using System.Collections.Generic;
using System.Threading;
using PandoraWPFConn::PandoraWPFConn;
using Xunit;
using MMTimer = PandoraWPFConn::dorvoVel.MMTimer.Timer;
using TimerMode = PandoraWPFConn::dorvoVel.MMTimer.TimerMode;

namespace Tests.PandoraWPFConn
{
    /// <summary>
    /// FadeCommand as ML_DeviceFade queues it and fadeTimer_Tick advances it (20 ms periodic timer).
    /// </summary>
    public class FadeCommandTests
    {
        private static List<double> RunOnTimer(double from, double to, int durationMs)
        {
            var values = new List<double>();
            var fadeCommands = new List<FadeCommand>();
            var done = new ManualResetEventSlim();
            fadeCommands.Add(new FadeCommand(f => { lock (values) values.Add(f); return true; }, from, to, durationMs));

            var fadeTimer = new MMTimer();
            fadeTimer.Period = FadeCommand.FadeCommandInterval;
            fadeTimer.Resolution = 1;
            fadeTimer.Mode = TimerMode.Periodic;
            fadeTimer.Tick += (s, e) =>
            {
                lock (fadeCommands)
                {
                    for (int i = fadeCommands.Count - 1; i >= 0; i--)
                    {
                        fadeCommands[i].NextStep();
                        if (fadeCommands[i].IsFinished)
                            fadeCommands.RemoveAt(i);
                    }
                    if (fadeCommands.Count == 0)
                        done.Set();
                }
            };
            fadeTimer.Start();
            Assert.True(done.Wait(5000), "fade did not finish");
            fadeTimer.Stop();
            lock (values)
                return new List<double>(values);
        }

        [Fact]
        public void FadeOnTimerStepsFromStartToTarget()
        {
            List<double> values = RunOnTimer(0.0, 1.0, 200);

            Assert.Equal(11, values.Count); // start value + 200 ms / 20 ms steps
            Assert.Equal(0.0, values[0]);
            Assert.Equal(0.5, values[5], 6);
            Assert.Equal(1.0, values[10]);
        }

        [Fact]
        public void DownwardFadeEndsExactlyOnTarget()
        {
            var values = new List<double>();
            var fade = new FadeCommand(f => { values.Add(f); return true; }, 1.0, 0.3, 60);
            while (!fade.IsFinished)
                fade.NextStep();

            Assert.Equal(new[] { 1.0, 0.3 }, new[] { values[0], values[values.Count - 1] });
            Assert.Equal(4, values.Count);
            Assert.True(fade.NextStep());
            Assert.Equal(4, values.Count);
        }

        [Fact]
        public void ZeroDurationOrEqualStartAndTargetIsRejected()
        {
            Assert.Throws<ArgumentNullException>(() => new FadeCommand(f => true, 0.0, 1.0, 0));
            Assert.Throws<ArgumentException>(() => new FadeCommand(f => true, 0.5, 0.5, 1000));
        }
    }
}
