/*
 * Draws a media-style button as one of many icon Viewboxes, chosen by ButtonType and shown in a
 * red variant while Active is true. Setting Active reruns the ButtonType setter, which hides the
 * previously shown Viewbox, shows the new one and sets the tooltip. Some types also turn on
 * ToggleRed. For those, pressing the left button sets Active true and releasing sets it false, so
 * the icon is red only while held. A press always raises Click. StartStopBlink drives a timer that
 * flips the Blink element's visibility.
 */
namespace obtaTra.UserControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Windows.Input;

    public partial class PlayerButton : UserControl
    {
        /// <summary>
        /// Created on the first StartStopBlink(true) and reused after that, so the Tick handler is
        /// attached only once.
        /// </summary>
        private DispatcherTimer Timer1 = null;

        /// <summary>
        /// Read by the ButtonType setter to pick the normal or red Viewbox.
        /// </summary>
        private bool active;

        // Ver 1.2.4.1 Add to indicate if each button has been toggled red.
        private bool _toggleRed;

        public PlayerButton()
        {
            InitializeComponent();
        }

        // Ver 1.1.0 Timer to blink the record button when it is recording
        private void Timer1_Tick(object sender, EventArgs e)
        {
            // Each tick flips Blink between Hidden and Visible. With the 500 ms interval it is
            // shown for half a second, then hidden for half a second, one full blink per second.
            if (Blink.Visibility == Visibility.Hidden)
            {
                Blink.Visibility = Visibility.Visible;
            }
            else
            {
                Blink.Visibility = Visibility.Hidden;
            }
        }

        public bool Active
        {
            set 
            { 
                // The value is stored before the redraw because the ButtonType setter reads
                // Active. Reassigning ButtonType to itself hides the current icon and shows the
                // matching one. For example, Play with Active true swaps play for play_red.
                this.active = value;

                // Ver 1.2.4.1 Redraw button with active settings on - normally used to highlight toggle buttons
                this.ButtonType = this.ButtonType;

            }
            get { return this.active; }
        }

        // Ver 1.2.4.1 
        public bool ToggleRed
        {
            // The ButtonType setter sets this to true for Next, Prev, FF, RF, Delete, TableBig,
            // TableSmall and Update. It never sets it back to false, so a later change to another
            // type keeps the toggling.
            set
            {
                this._toggleRed = value;
            }
            get
            {
                return this._toggleRed;
            }
        }

        // Ver 1.1.0 Timer to blink the record button when it is recording
        public void StartStopBlink(bool bStart)
        {
            // True starts or restarts blinking, and false stops it.
            if(bStart)
            {
                if (Timer1 == null)
                {
                    // Only a start call creates the timer.
                    this.Timer1 = new DispatcherTimer();
                    this.Timer1.Tick += new EventHandler(Timer1_Tick);
                }

                // Blink.Visibility is not reset on start; after a stop it is hidden, so the first
                // tick shows it.
                this.Timer1.Interval = TimeSpan.FromMilliseconds(500);
                this.Timer1.Start();
            }
            else
            {
                // Timer1 is only created by a start call, so stopping before any start only hides
                // Blink. Stopping always leaves Blink hidden.
                if (this.Timer1 != null)
                {
                    this.Timer1.Stop();
                }

                Blink.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Each member has its own case in the ButtonType setter. It maps to a normal and a red
        /// Viewbox and a tooltip.
        /// </summary>
        public enum Buttontype
        {
            Play,
            Pause,
            Stop,
            Next,
            Prev,
            FF,
            RF,
            Mute,
            Random,
            Continue,
            Loop,
            Normalise,
			Open,
            Delete,

            // Ver 1.2.4.1
            TableBig,
            TableSmall,
            Update,

            // Ver 1.2.7
            Record
        }

        /// <summary>
        /// The Viewbox last made visible by the ButtonType setter. It is null before the first
        /// assignment, so nothing is hidden that time.
        /// </summary>
        Viewbox currentpath = null;

        /// <summary>
        /// Defaults to Play, the first member, but no icon is shown until ButtonType is assigned.
        /// </summary>
        Buttontype buttontype;

        public Buttontype ButtonType
        {
            // Only currentpath is hidden before the new icon is shown, so at most one icon is
            // hidden by each call. Any other Viewbox keeps whatever visibility it already had.
            set
            {
                buttontype = value;

                if (currentpath != null)
                {
                    currentpath.Visibility = Visibility.Hidden;
                }

                // The tooltip is cleared first, so a value outside the enum's members ends with an
                // empty tooltip and no icon shown.
                this.ToolTip = "";

                // Each case stores the chosen Viewbox in currentpath before showing it, so the
                // next call can hide it. Without that, icons would pile up as the type or Active
                // changes.
                switch (buttontype)
                {
                    case (Buttontype.Play):

                        if (this.Active == true)
                        {
                            this.currentpath = this.play_red;

                            this.play_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.play;

                            this.play.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Play";

                        break;

                    case (Buttontype.Pause):

                        if (this.Active == true)
                        {
                            this.currentpath = this.pause_red;

                            this.pause_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.pause;

                            this.pause.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Pause";

                        break;

                    case (Buttontype.Stop):

                        if (this.Active == true)
                        {
                            this.currentpath = this.stop_red;

                            this.stop_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.stop;

                            this.stop.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Stop";

                        break;

                    case (Buttontype.Next):

                        if (this.Active == true)
                        {
                            this.currentpath = this.next_red;

                            this.next_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.next;

                            this.next.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Next Title";

                        // Ver 1.2.4.1
                        this.ToggleRed = true;

                        break;

                    case (Buttontype.Prev):

                        if (this.Active == true)
                        {
                            this.currentpath = this.prev_red;

                            this.prev_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.prev;

                            this.prev.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Previous Title";

                        // Ver 1.2.4.1
                        this.ToggleRed = true;

                        break;

                    case (Buttontype.FF):

                        if (this.Active == true)
                        {
                            this.currentpath = this.FF_red;

                            this.FF_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.FF;

                            this.FF.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Forward 5s";

                        // Ver 1.2.4.1
                        this.ToggleRed = true;

                        break;

                    case (Buttontype.RF):

                        if (this.Active == true)
                        {
                            this.currentpath = this.RF_red;

                            this.RF_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.RF;

                            this.RF.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Rewind 5s";

                        // Ver 1.2.4.1
                        this.ToggleRed = true;

                        break;

                    // Mute does not set ToggleRed, so pressing it does not turn it red. It shows
                    // muteflag_red only when Active is set from outside. Play, Pause, Stop,
                    // Random, Continue, Loop, Normalise, Open and Record behave the same way.
                    case (Buttontype.Mute):

                        if (this.Active == true)
                        {
                            this.currentpath = this.muteflag_red;

                            this.muteflag_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.muteflag;

                            this.muteflag.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Mute";

                        break;

                    case (Buttontype.Random):

                        if (this.Active == true)
                        {
                            this.currentpath = this.randomflag_red;

                            this.randomflag_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.randomflag;

                            this.randomflag.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Random";

                        break;

                    case (Buttontype.Continue):

                        if (this.Active == true)
                        {
                            this.currentpath = this.continueflag_red;

                            this.continueflag_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.continueflag;

                            this.continueflag.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Continue";

                        break;

                    case (Buttontype.Loop):

                        if (this.Active == true)
                        {
                            this.currentpath = this.loopflag_red;

                            this.loopflag_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.loopflag;

                            this.loopflag.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Loop";

                        break;

                    case (Buttontype.Normalise):

                        if (this.Active == true)
                        {
                            this.currentpath = this.normaliseflag_red;

                            this.normaliseflag_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.normaliseflag;

                            this.normaliseflag.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Normalization";

                        break;

                    case (Buttontype.Open):

                        if (this.Active == true)
                        {
                            this.currentpath = this.open_red;

                            this.open_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.open;

                            this.open.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Open";

                        break;

                    case (Buttontype.Delete):

                        if (this.Active == true)
                        {
                            this.currentpath = this.delete_red;

                            this.delete_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.delete;

                            this.delete.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Delete";

                        // Ver 1.2.4.1
                        this.ToggleRed = true;

                        break;

                        // Ver 1.2.4.1
                    case (Buttontype.TableBig):

                        if (this.Active == true)
                        {
                            this.currentpath = this.tablebig_red;

                            this.tablebig_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.tablebig;

                            this.tablebig.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Show Tags";

                        // TableBig and TableSmall both toggle red while pressed, just like the
                        // playback-step buttons.
                        this.ToggleRed = true;

                        break;

                    case(Buttontype.TableSmall):

                        if (this.Active == true)
                        {
                            this.currentpath = this.tablesmall_red;

                            this.tablesmall_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.tablesmall;

                            this.tablesmall.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Hide Tags";

                        this.ToggleRed = true;

                        break;

                    case(Buttontype.Update):

                        if (this.Active == true)
                        {
                            this.currentpath = this.update_red;

                            this.update_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.update;

                            this.update.Visibility = Visibility.Visible;
                        }

                        this.ToolTip = "Update selected playlist rows";

                        // Ver 1.2.7
                        this.ToggleRed = true;

                        break;

                    // Ver 1.2.7
                    case(Buttontype.Record):

                        if (this.Active == true)
                        {
                            this.currentpath = this.record_red;

                            this.record_red.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.currentpath = this.record;

                            this.record.Visibility = Visibility.Visible;
                        }

                        // Record has no ToggleRed, so its red icon comes only from Active.
                        this.ToolTip = "Record";

                        break;
                }
            }

            get
            {
                return buttontype;
            }
        }

        /// <summary>
        /// For a ToggleRed button, a press sets Active true on the sender, which redraws the red
        /// icon. The sender must be a PlayerButton here.
        /// </summary>
        void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ver 1.2.4.1 Show buttons red when selected
            if (this.ToggleRed)
            {
                PlayerButton pb = sender as PlayerButton;

                // Toggle on the selected toggle button
                pb.Active = true;
            }

            // Click is raised on press, not release, and also for buttons without ToggleRed. It
            // passes the original sender and the mouse event args.
            if (this.Click != null)
            {
                this.Click(sender, e);
            }
        }

        /// <summary>
        /// Release sets Active false for a ToggleRed button, which redraws the normal icon. It
        /// raises no event of its own.
        /// </summary>
        void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.ToggleRed)
            {
                PlayerButton pb = (PlayerButton)sender;

                // If a toggle button toggle it off now
                pb.Active = false;
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Raised only from the left-button-down handler, with MouseButtonEventArgs as its
        /// RoutedEventArgs.
        /// </summary>
        public event RoutedEventHandler Click;
    }
}
