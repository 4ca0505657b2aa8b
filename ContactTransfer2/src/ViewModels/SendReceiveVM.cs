/*
 * Presents a Send/Receive choice and delegates it: each button runs the SendAction or
 * ReceiveAction its creator assigned and does nothing when that action is null. Back returns to
 * SenderVM through _mainVM, which OnInit sets. EnableBack has to be called before OnInit, because
 * OnInit reads the flag once to set the back button.
 */
using System;
using ContactTransfer2.Translation;
using ContactTransfer2.Views.Components;
using Xamarin.Forms;

namespace ContactTransfer2.ViewModels
{
    public class SendReceiveVM : ViewBaseVM, IBaseVM
    {
        MainPageVM _mainVM;
        public Action SendAction { get; set; }
        public Action ReceiveAction { get; set; }
        public View CreateView()
        {
            return new SendReceiveView(this);
        }

        public void OnBack(MainPageVM mainVM)
        {
            _mainVM.GotoViewModel(SenderVM);
        }

        bool _EnableBack;
        public void OnInit(MainPageVM mainVM)
        {
            mainVM._Page.MainNav.EnableNext(false);
            mainVM._Page.MainNav.EnableBack(_EnableBack);
            _mainVM = mainVM;
            ViewName = "Send/Receive";
            ViewMeta = "";
            StartTime = DateTime.Now;

            HelpTitle = AppRes.v6SendOrReceive;
            HelpMessage = AppRes.v6IfthisisthesendingphonechooseS;
        }
        public void EnableBack(bool en)
        {
            _EnableBack = en;
        }
        public void OnNext(MainPageVM mainVM)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A new Command is built on every read of these properties.
        /// </summary>
        public System.Windows.Input.ICommand SendCmd => new Command(Send);
        private void Send(object sender)
        {
            if (sender != null)
                Helpers.Utils.Utilities.PreventButtonClickFor((Button)sender);

            // A null action makes the press a no-op.
            if (SendAction != null)
                 SendAction();
        }

        public System.Windows.Input.ICommand ReceiveCmd => new Command(Receive);
        private void Receive(object sender)
        {
            if (sender != null)
                Helpers.Utils.Utilities.PreventButtonClickFor((Button)sender);

            if (ReceiveAction != null)
                 ReceiveAction();
        }


    }
}
