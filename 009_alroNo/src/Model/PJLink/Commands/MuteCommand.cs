/*
 * Builds PJLink AVMT mute commands from a Mute choice and tracks the mute state that results.
 * getCommandString turns the choice into the text that is sent. processAnswerString then sets
 * status from the device reply for a query, or from the requested action for a set command. Status
 * exposes the last value, which stays UNKNOWN until an answer has been processed.
 */
using System;
namespace alroNo.Model.PJLink.Commands
{
    public class MuteCommand : Command
    {
        /// <summary>
        /// State reported through Status: UNKNOWN covers no answer yet, a rejected answer or a
        /// query reply that is not recognised.
        /// </summary>
        public enum MuteStatus
        {
            OFF = 0,
            VIDEO = 1,
            AUDIO = 2,
            AUDIOVIDEO = 3,
            UNKNOWN = 4
        }
        /// <summary>
        /// Action to send: QUERY asks for the current state, and each other value turns video,
        /// audio or both on or off.
        /// </summary>
        public enum Mute
        {
            QUERY = 0,
            VIDEOMUTEON = 1,
            VIDEOMUTEOFF = 2,
            AUDIOMUTEON = 3,
            AUDIOMUTEOFF = 4,
            AUDIOVIDEOMUTEON = 5,
            AUDIOVIDEOMUTEOFF = 6
        }
        /// <summary>
        /// Fixed at construction and reused by Clone, so a clone sends the same action but starts
        /// again with an UNKNOWN status.
        /// </summary>
        private Mute cmdDetail;
        MuteStatus status = MuteStatus.UNKNOWN;
        public MuteCommand(Mute cmd) :
            base()
        {
            this.cmdDetail = cmd;
        }
        public override Command Clone()
        {
            return new MuteCommand(cmdDetail);
        }
        internal override string getCommandString()
        {
            // The two-digit argument is the channel followed by the state. The channel is 1 for
            // video, 2 for audio and 3 for both, and the state is 1 for on and 0 for off, so
            // AUDIOMUTEON gives "%1AVMT 21".
            string cmd = "%1AVMT ";
            switch (cmdDetail)
            {
                case Mute.QUERY:
                    {
                        cmd += "?";
                        break;
                    }
                case Mute.VIDEOMUTEON:
                    {
                        cmd += "11";
                        break;
                    }
                case Mute.VIDEOMUTEOFF:
                    {
                        cmd += "10";
                        break;
                    }
                case Mute.AUDIOMUTEON:
                    {
                        cmd += "21";
                        break;
                    }
                case Mute.AUDIOMUTEOFF:
                    {
                        cmd += "20";
                        break;
                    }
                case Mute.AUDIOVIDEOMUTEON:
                    {
                        cmd += "31";
                        break;
                    }
                case Mute.AUDIOVIDEOMUTEOFF:
                    {
                        cmd += "30";
                        break;
                    }
            }
            return cmd;
        }
        internal override bool processAnswerString(string a)
        {
            if (!base.processAnswerString(a))
            {
                // A rejected answer also throws away any state recorded earlier.
                status = MuteStatus.UNKNOWN;
                return false;
            }
            if (cmdDetail == Mute.QUERY)
            {
                // Only the exact replies 11, 21, 31 and 30 are mapped: "%1AVMT=31" becomes "31"
                // and gives AUDIOVIDEO, while "10", "20" or any other text gives UNKNOWN.
                a = a.Replace("%1AVMT=", "");
                if (a == "11")
                {
                    status = MuteStatus.VIDEO;
                }
                else if (a == "21")
                {
                    status = MuteStatus.AUDIO;
                }
                else if (a == "31")
                {
                    status = MuteStatus.AUDIOVIDEO;
                }
                else if (a == "30")
                {
                    status = MuteStatus.OFF;
                }
                else
                {
                    status = MuteStatus.UNKNOWN;
                }
            }
            // QUERY has no case here, so the state parsed above is kept. For set commands the
            // state follows the action that was sent, not the reply text, and every off action
            // gives OFF whichever channel it names.
            switch (cmdDetail)
            {
                case Mute.VIDEOMUTEON:
                    {
                        status = MuteStatus.VIDEO;
                        break;
                    }
                case Mute.VIDEOMUTEOFF:
                    {
                        status = MuteStatus.OFF;
                        break;
                    }
                case Mute.AUDIOMUTEON:
                    {
                        status = MuteStatus.AUDIO;
                        break;
                    }
                case Mute.AUDIOMUTEOFF:
                    {
                        status = MuteStatus.OFF;
                        break;
                    }
                case Mute.AUDIOVIDEOMUTEON:
                    {
                        status = MuteStatus.AUDIOVIDEO;
                        break;
                    }
                case Mute.AUDIOVIDEOMUTEOFF:
                    {
                        status = MuteStatus.OFF;
                        break;
                    }
            }
            return true;
        }
        public MuteStatus Status { get { return status; } }

    }
}
