/*
 * Offers a choice between the two sending screens and opens the one the user picks. Each command
 * builds a new screen model with SenderVM set to this instance, so that screen's Back returns
 * here. This screen's own Back goes to its SenderVM.
 */
using System;
using System.Windows.Input;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Translation;
using ContactTransfer2.Views.Components;
using Xamarin.Forms;

namespace ContactTransfer2.ViewModels
{
    /// <summary>
    /// Lets the user choose between sending contacts by reference number or by email.
    /// </summary>
    public class SelectSendMethodVM : ViewBaseVM, IBaseVM
    {
        private SelectSendMethodView _view;
        MainPageVM _mainVM;
		public View CreateView()
        {
            _view = new SelectSendMethodView(this);
            return _view;
        }

        /// <summary>
        /// Next is disabled because this screen moves forward only through its two commands. Back
        /// stays enabled.
        /// </summary>
        public void OnInit(MainPageVM mainVM)
        {
            mainVM._Page.MainNav.EnableNext(false);
            mainVM._Page.MainNav.EnableBack(true);
            _mainVM = mainVM;
            ViewName = "Select Send Method";
            ViewMeta = "";
            StartTime = DateTime.Now;

            HelpTitle = AppRes.v6SelectSendingMethod;
            // The translated text marks its line breaks with NL, which is turned into CRLF here.
            HelpMessage = AppRes.v6YoucanSendContactsintwoways_NL.Replace("NL", "\r\n");

        }

        public void OnBack(MainPageVM mainVM)
        {
            mainVM.GotoViewModel(SenderVM);
        }
		/// <summary>
		/// Each read of AppCmd or EmailCmd creates a new Command instance.
		/// </summary>
		public ICommand AppCmd => new Command(App);
		private void App(object sender)
		{
			// sender is null when the command runs without a button parameter. Otherwise the
			// button goes through PreventButtonClickFor before navigation.
			if (sender != null)
				Utilities.PreventButtonClickFor((Button)sender);
			_mainVM.GotoViewModel(new SendViaAppVM() { SenderVM = this });
		}
		public ICommand EmailCmd => new Command(Email);
		private void Email(object sender)
        {
            if (sender != null)
                Utilities.PreventButtonClickFor((Button)sender);
            _mainVM.GotoViewModel(new SendViaEmailVM() { SenderVM = this });
        }

        public void OnNext(MainPageVM mainVM)
        {
            throw new NotImplementedException();
        }
    }
}
