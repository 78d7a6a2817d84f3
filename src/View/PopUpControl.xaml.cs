/*
 * Turns a ComboBox into a picker whose drop-down is a GenericPopupControl grid rather than the
 * usual item list. The constructor creates a private GenericPopupViewModel and GenericPopupControl
 * and links them. PopupType set on this control is passed to the inner control, which passes it to
 * the view model; the view model's PopupType notification then sets this combo's ItemsSource,
 * DisplayMemberPath and SelectedValuePath. On the first drop-down opening, the template popup's
 * content is replaced with the grid. When the grid raises CanClose, the chosen record becomes
 * SelectedItem, the bound Command runs and the drop-down closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using SOLVOVIO.ViewModel;
using System.ComponentModel;
using System.Diagnostics;

namespace SOLVOVIO.View
{
    public partial class PopupControl : ComboBox, ICommandSource
    {
        /// <summary>
        /// Holds whatever is placed inside the drop-down; the constructor sets it to the inner grid
        /// control, and CreateCustomDropDown later casts it to IPopupView.
        /// </summary>
        public UserControl DropDownControl { get; set; }
        public GenericPopupTypes PopupType
        {
            get { return (GenericPopupTypes)GetValue(PopupTypeProperty); }
            set { SetValue(PopupTypeProperty, value); }
        }
        public static readonly DependencyProperty PopupTypeProperty = DependencyProperty.Register("PopupType",
                                                                                        typeof(GenericPopupTypes), typeof(PopupControl),
                                                                                        new FrameworkPropertyMetadata(GenericPopupTypes.SdoTaxCode,
                                                                                        OnPopupTypePropertyChanged));
        public static void OnPopupTypePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as PopupControl;
            var newPopupType = (GenericPopupTypes)e.NewValue;

            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return;

            Debug.Assert(control != null, "control != null");
            // This starts a chain: the inner control's own callback sets the view model's
            // PopupType, and ViewModelPropertyChanged then rebinds this combo.
            control._popupControl.SetValue(GenericPopupControl.PopupTypeProperty, newPopupType);
        }

        #region "Command" Property
        
        public ICommand Command
        {
            get { return GetValue(CommandProperty) as ICommand; }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty CommandProperty =
          DependencyProperty.Register("Command", typeof(ICommand), typeof(PopupControl),
            new PropertyMetadata(null, CommandChanged)
        );

        public IInputElement CommandTarget
        {
            get { return GetValue(CommandTargetProperty) as IInputElement; }
            set { SetValue(CommandTargetProperty, value); }
        }

        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(PopupControl),
                new PropertyMetadata((IInputElement)null));

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }


        // Using a DependencyProperty as the backing store for CommandParameter.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(PopupControl),
                new PropertyMetadata((object)null));

        private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (PopupControl)d;
            control.HookUpCommand((ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        /// <summary>
        /// Detaching comes before attaching, so changing Command from A to B leaves only B's
        /// CanExecuteChanged wired to this control.
        /// </summary>
        private void HookUpCommand(ICommand oldCommand, ICommand newCommand)
        {
            if (oldCommand != null)
            {
                RemoveCommand(oldCommand, newCommand);
            }
            AddCommand(oldCommand, newCommand);
        }

        private void RemoveCommand(ICommand oldCommand, ICommand newCommand)
        {
            // A new delegate for the same method and instance compares equal, so this removes the
            // handler that AddCommand attached.
            EventHandler handler = this.CanExecuteChanged;
            oldCommand.CanExecuteChanged -= handler;
        }

        private void AddCommand(ICommand oldCommand, ICommand newCommand)
        {
            EventHandler handler = new EventHandler(CanExecuteChanged);
            // The field keeps the handler referenced by this control, which matters for commands
            // that forward CanExecuteChanged to CommandManager.RequerySuggested, because that
            // event holds its handlers weakly.
            canExecuteChangedHandler = handler;
            if (newCommand != null)
            {
                newCommand.CanExecuteChanged += canExecuteChangedHandler;
            }
        }

        /// <summary>
        /// IsEnabled follows the command; for example, if CanExecute(CommandParameter) returns
        /// false, the whole combo is disabled. A RoutedCommand is evaluated against CommandTarget.
        /// </summary>
        private void CanExecuteChanged(object sender, EventArgs e)
        {
            if (this.Command != null)
            {
                RoutedCommand command = this.Command as RoutedCommand;

                // If a RoutedCommand.
                if (command != null)
                    IsEnabled = command.CanExecute(CommandParameter, CommandTarget);
                else
                    // If a not RoutedCommand.
                    IsEnabled = Command.CanExecute(CommandParameter);
            }
        }

        private EventHandler canExecuteChangedHandler;
        #endregion "Command" Property

        /// <summary>
        /// Runs the bound Command with CommandParameter, routed to CommandTarget for a
        /// RoutedCommand. It is called from the drop-down's CanClose handler, so it runs after both
        /// OK and Cancel.
        /// </summary>
        protected void OnValueChanged()
        {
            if (Command == null) return;

            var command = this.Command as RoutedCommand;
            if (command != null)
            {
                command.Execute(this.CommandParameter, this.CommandTarget);
            }
            else
            {
                Command.Execute(this.CommandParameter);
            }
        }

        readonly GenericPopupControl _popupControl;
        readonly GenericPopupViewModel _popupViewModel;
        private bool _dropDownCreated = false;

        public PopupControl()
        {
            InitializeComponent();
            // Keeps the combo's own selection from moving Records.CurrentItem, which the CanClose
            // handler reads as the chosen record.
            SetValue(IsSynchronizedWithCurrentItemProperty, false);
            
            // In the designer the constructor stops here, so _popupControl and _popupViewModel
            // stay null; the change callback checks for design mode for the same reason.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) return;

            _popupViewModel = new GenericPopupViewModel();
            _popupControl = new GenericPopupControl();

            // Subscribed before the inner control gets its data context and type, so the first
            // PopupType change on the view model already rebinds this combo.
            _popupViewModel.PropertyChanged += ViewModelPropertyChanged;
            
            _popupControl.SetValue(FrameworkElement.DataContextProperty, _popupViewModel);
            DropDownControl = _popupControl;
            _popupControl.SetValue(GenericPopupControl.PopupTypeProperty, PopupType);

            // This handler is attached before the one in CreateCustomDropDown, and handlers run in
            // the order they were added, so SelectedItem is set before OnValueChanged executes the
            // Command.
            _popupControl.CanClose += delegate
                                      {
                                          if (!_popupControl.Cancelled)
                                              SelectedItem = _popupViewModel.Records.CurrentItem;
                                      };
        }

        private void SetPopupData()
        {
            // Records serves as the list and also as the source of CurrentItem, so the combo shows
            // and selects the same records the grid displays.
            ItemsSource = _popupViewModel.Records;
            DisplayMemberPath = _popupViewModel.ListDef.DisplayMemberPath;
            SelectedValuePath = _popupViewModel.ListDef.SelectedValuePath;
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other notifications from the view model are ignored; only a type change redefines
            // the list and its display and value paths.
            if (e.PropertyName=="PopupType")
            SetPopupData();
        }

        /// <summary>
        /// Called when DropDown is opened
        /// </summary>
        protected override void OnDropDownOpened(EventArgs e)
        {
            // The replacement happens once. If PART_Popup is missing from the template, the flag
            // stays false and the next opening tries again.
            if (!_dropDownCreated)
            {
                var dropdown = GetTemplateChild("PART_Popup") as Popup;
                if (dropdown != null)
                {
                    CreateCustomDropDown(dropdown);
                    _dropDownCreated = true;
                }
            }
            base.OnDropDownOpened(e);
        }

        private void CreateCustomDropDown(Popup dropdown)
        {
            DropDownControl.Focusable = true;


            // The right and bottom margins of 5 leave room for the drop shadow, and an alpha of 71
            // out of 255 makes it about 28% opaque black.
            var b = new Border
            {
                Background = SystemColors.WindowBrush,
                BorderBrush = SystemColors.WindowFrameBrush,
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 5, 5),
                Effect = new DropShadowEffect
                {
                    Color = Color.FromArgb(71, 0, 0, 0)
                },
                Child = DropDownControl
            };

            // DropDownControl is cast directly, so a control that does not implement IPopupView
            // throws here.
            var clickableControl = (IPopupView)DropDownControl;
            if (clickableControl != null) clickableControl.CanClose += delegate
                                                                       {
                                                                           OnValueChanged();
                                                                           IsDropDownOpen = false;
                                                                       };

            // Replacing the popup's child removes the template's standard item list, so the grid
            // becomes the only way to choose a value.
            dropdown.Child = b;
        }
    }
}
