/*
 * Provides a clickable menu icon that acts as a WPF command source, switching visual states as the
 * mouse enters, leaves, presses and releases. On release it runs the bound Command. A
 * RoutedCommand is run against CommandParameter and CommandTarget, and any other ICommand only
 * with the parameter. SetIcon picks which icon Grid inside IconGrid is visible. When Command is
 * assigned, the control subscribes to its CanExecuteChanged event, so the command can later switch
 * IsEnabled.
 */
namespace obtaTra.UserControls
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class ASMenuButton : UserControl, ICommandSource
    {
        /// <summary>
        /// SetIcon matches each value's name as text against the Name of the Grids in IconGrid.
        /// IconEmpty is 0, the default value.
        /// </summary>
        public enum MenuIcons
        {
            IconEmpty,
            IconOpen,
            IconNew,
            IconServer,
            IconSave,
            IconDeleteDevice,
            IconCopyDevice,
            IconCutDevice,
            IconPasteDevice,
            IconFileManager,
            IconHideConnection,
            IconShowConnection
        }
        #region Fields
        /// <summary>
        /// Backing value for SetIcon. It starts as IconEmpty, and IconGrid is not touched until
        /// SetIcon is assigned.
        /// </summary>
        MenuIcons MIcon;

        #endregion

        public ASMenuButton()
        {
            InitializeComponent();
        }

        void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseOverState", true);
        }

        void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseLeaveState", true);
        }

        /// <summary>
        /// Only the visual state changes on press. The command runs on release in the handler
        /// below.
        /// </summary>
        void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseDownState", true);
        }

        /// <summary>
        /// Releasing returns to MouseOverState, since the pointer is still over the control.
        /// Command, parameter and target are read at release time, and a null Command runs nothing.
        /// </summary>
        void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseOverState", true);
            base.OnMouseLeftButtonUp(e);

            ICommand command = Command;
            var parameter = CommandParameter;
            IInputElement target = CommandTarget;

            var routedcmd = command as RoutedCommand;
            // When a RoutedCommand cannot execute, nothing runs; the else branch below is only
            // for commands that are not a RoutedCommand.
            if (routedcmd != null && routedcmd.CanExecute(parameter, target))
            {
                routedcmd.Execute(parameter, target);
            }

            else if (routedcmd == null && command != null)
            {
                // normal command
                if (command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            }
        }


        /// <summary>
        /// The setter hides every child of IconGrid, then shows each Grid whose Name contains the
        /// enum name. For example, IconSave shows any Grid with "IconSave" in its name. Every child
        /// must be a Grid or the casts throw. Several grids show if several names match, and none
        /// shows if none match.
        /// </summary>
        [Category("iSProperties")]
        [Description("Set the Icon of the Button")]
        public MenuIcons SetIcon
        {
            get { return this.MIcon; }
            set
            {
                this.MIcon = value;

                foreach (var item in IconGrid.Children)
                {
                    ((Grid)item).Visibility = Visibility.Hidden;
                }

                foreach (Grid item in IconGrid.Children)
                {
                    if (item.Name.Contains(MIcon.ToString()))
                    {
                        item.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        #region ICommandSource Members

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        /// <summary>
        /// Only Command has a change callback. Changing CommandParameter or CommandTarget neither
        /// re-subscribes nor re-evaluates IsEnabled.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(
                      "Command",
                      typeof(ICommand),
                      typeof(ASMenuButton),
                      new PropertyMetadata((ICommand)null, CommandChanged));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(
                    "CommandParameter",
                    typeof(object),
                    typeof(ASMenuButton),
                    new UIPropertyMetadata((object)null));

        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register(
                    "CommandTarget",
                    typeof(IInputElement),
                    typeof(ASMenuButton),
                    new UIPropertyMetadata((IInputElement)null));

        private static void CommandChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((ASMenuButton)d).HookUpCommand(
                (ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        /// <summary>
        /// Keeps a reference to the most recently made handler for the lifetime of the control.
        /// </summary>
        private EventHandler CanExecuteChangedHandler;

        /// <summary>
        /// A fresh delegate is built on each call, yet removing it from oldCommand still works,
        /// because delegates over the same method and instance compare equal. IsEnabled is not set
        /// here. It changes only when the new command raises CanExecuteChanged.
        /// </summary>
        private void HookUpCommand(ICommand oldCommand, ICommand newCommand)
        {
            EventHandler handler = new EventHandler(CanExecuteChanged);
            this.CanExecuteChangedHandler = handler;

            if (oldCommand != null)
            {
                oldCommand.CanExecuteChanged -= handler;
            }

            if (newCommand != null)
            {
                newCommand.CanExecuteChanged += handler;
            }
        }

        /// <summary>
        /// Re-asks the current Command whether it can run, with the same parameter and target
        /// choice as the release handler. While Command is null, IsEnabled keeps its last value.
        /// </summary>
        private void CanExecuteChanged(object sender, EventArgs e)
        {
            if (this.Command != null)
            {
                RoutedCommand command = this.Command as RoutedCommand;

                // If a RoutedCommand.
                if (command != null)
                {
                    IsEnabled = command.CanExecute(
                      this.CommandParameter, this.CommandTarget);
                }
                else
                // If a not RoutedCommand.
                {
                    IsEnabled = Command.CanExecute(this.CommandParameter);
                }
            }
        }

        #endregion
    }
}
