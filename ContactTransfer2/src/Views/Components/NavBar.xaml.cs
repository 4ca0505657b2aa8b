/*
 * Navigation bar control exposing two bindable commands, next and back, that its button click
 * handlers run after calling PreventButtonClickFor on the clicked button. Execute runs a command
 * only when it is non-null and its CanExecute returns true. EnableNext and EnableBack tie each
 * button grid's visibility to its enabled state.
 */
using ContactTransfer2.Helpers.Utils;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ContactTransfer2.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavBar
    {
        /// <summary>
        /// Registered TwoWay with a null default, so a page that binds nothing leaves the next
        /// button inert.
        /// </summary>
        public static BindableProperty CommandNextProperty =
       BindableProperty.Create(nameof(CommandNext), typeof(ICommand), typeof(NavBar), null,
           BindingMode.TwoWay);

        public ICommand CommandNext
        {
            get => (ICommand)GetValue(CommandNextProperty);
            set => SetValue(CommandNextProperty, value);
        }

        public static BindableProperty CommandBackProperty =
       BindableProperty.Create(nameof(CommandBack), typeof(ICommand), typeof(NavBar), null,
           BindingMode.TwoWay);

        public ICommand CommandBack
        {
            get => (ICommand)GetValue(CommandBackProperty);
            set => SetValue(CommandBackProperty, value);
        }

        public NavBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes null as the parameter to both CanExecute and Execute; a missing or refusing
        /// command is silently skipped.
        /// </summary>
        public static void Execute(ICommand command)
        {
            if (command == null)
                return;

            if (command.CanExecute(null))
                command.Execute(null);

        }

        private void BtnNext_Clicked(object sender, EventArgs e)
        {
            ((Button)sender).PreventButtonClickFor();
            // Reads the bound value at click time, so rebinding the command later takes effect.
            Execute(CommandNext);
        }

        private void BtnBack_Clicked(object sender, EventArgs e)
        {
            ((Button)sender).PreventButtonClickFor();
            Execute(CommandBack);
        }

        public void EnableNext(Boolean enable)
        {
            // Chained assignment: false both hides and disables the grid, true shows and enables
            // it.
            gridNextBtn.IsEnabled = gridNextBtn.IsVisible = enable;
        }

        public void EnableBack(Boolean enable)
        {
            gridBackBtn.IsEnabled = gridBackBtn.IsVisible = enable;
        }
    }
}
