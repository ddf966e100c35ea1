/*
 * Runs one of two commands with the cell's binding context as parameter: a tap runs Command, and
 * the one destructive context action runs CancelCommand, each only when CanExecute allows.
 * CommandText becomes the action's label. CellName is set as the automation name of the cell's
 * view and is applied again whenever View is replaced.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.Pages
{
    /// <summary>
    /// A list cell for an item that can be cancelled: a tap runs Command, and the cell's context
    /// action (labelled CommandText) runs CancelCommand, both with the cell's item. CellName names
    /// the cell's view for screen readers.
    /// </summary>
    public class ViewCellWithCancel : ViewCell
    {
        public static readonly BindableProperty CommandTextProperty =
            BindableProperty.Create(nameof(CommandText), typeof(string), typeof(ViewCellWithCancel), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ViewCellWithCancel)bindable)._cancelAction.Text = (string)newValue);

        public static readonly BindableProperty CellNameProperty =
            BindableProperty.Create(nameof(CellName), typeof(string), typeof(ViewCellWithCancel), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ViewCellWithCancel)bindable).UpdateName());

        public static readonly BindableProperty CancelCommandProperty =
            BindableProperty.Create(nameof(CancelCommand), typeof(ICommand), typeof(ViewCellWithCancel));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ViewCellWithCancel));

        /// <summary>
        /// The one menu item this cell adds to ContextActions; IsDestructive marks it as
        /// destructive.
        /// </summary>
        private readonly MenuItem _cancelAction = new MenuItem { IsDestructive = true };

        public ViewCellWithCancel()
        {
            _cancelAction.Clicked += (sender, args) => Execute(CancelCommand);
            ContextActions.Add(_cancelAction);
            // Both handlers read the command when the event fires, so a command rebound later is
            // the one that runs.
            Tapped += (sender, args) => Execute(Command);
        }

        public string CommandText
        {
            get => (string)GetValue(CommandTextProperty);
            set => SetValue(CommandTextProperty, value);
        }

        public string CellName
        {
            get => (string)GetValue(CellNameProperty);
            set => SetValue(CellNameProperty, value);
        }

        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // View may be set before or after CellName, so the name is applied on either change.
            if (propertyName == nameof(View))
            {
                UpdateName();
            }
        }

        private void UpdateName()
        {
            // Without a view the name waits until View is set.
            if (View != null)
            {
                AutomationProperties.SetName(View, CellName);
            }
        }

        private void Execute(ICommand command)
        {
            var item = BindingContext;
            // A null command, or one whose CanExecute returns false for the item, does nothing.
            if (command != null && command.CanExecute(item))
            {
                command.Execute(item);
            }
        }
    }
}
