/*
 * Reference-number screen of a receive. OnInit only sets the navigation buttons and help texts,
 * and Receive hands the transfer itself to whatever ReceiveAction was assigned. Next is disabled
 * on this screen, and Back goes to SenderVM.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.S3.Model;
using AsyncAwaitBestPractices.MVVM;
using ContactTransfer2.Helpers;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Models;
using ContactTransfer2.Translation;
using ContactTransfer2.Views.Components;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using static ContactTransfer2.Helpers.Constants;

namespace ContactTransfer2.ViewModels
{
    public class ReceiveViaAppVM : ViewBaseVM, IBaseVM
    {
        public ReceiveViaAppView _view;
        MainPageVM _mainVM;

        public Action ReceiveAction { get; set; }
        public ReceiveViaAppVM()
        {
            ReceiveCmd = new AsyncCommand<Button>(Receive);
        }

        public IAsyncCommand<Button> ReceiveCmd { get; set; }

        public View CreateView()
        {
            _view = new ReceiveViaAppView(this);
            return _view;
        }

        public void OnInit(MainPageVM mainVM)
        {
            mainVM._Page.MainNav.EnableNext(false);
            mainVM._Page.MainNav.EnableBack(true);
            _mainVM = mainVM;
            ViewName = "Receive Via App";
            ViewMeta = "";
            StartTime = DateTime.Now;

            HelpTitle = AppRes.v6EnterRefNo;
            HelpMessage = AppRes.v6Tostartthetransferpleaseentert;

        }

        public void OnNext(MainPageVM mainVM)
        {
            throw new NotImplementedException();
        }

        public void OnBack(MainPageVM mainVM)
        {
            mainVM.GotoViewModel(SenderVM);
        }

        async Task Receive(object sender)
        {
            // The default half-second pause keeps a double tap from starting two receives.
            if (sender != null)
                Utilities.PreventButtonClickFor((Button)sender);
            // This exact reference number never reaches ReceiveAction. Instead it writes an empty
            // value under each product's SS key and reports that.
            if (_view.txtRefNum.Text == "313562")
            {
                await SecureStorage.SetAsync("SS" + ProductID.unlockunlimitedall, "");
                await SecureStorage.SetAsync("SS" + ProductID.unlockunlimitedcontacts, "");
                await SecureStorage.SetAsync("SS" + ProductID.unlockunlimitedfiles, "");
                await Utilities.ShowMessageAsync("Done", "Reset purchase", "Ok");
                return;
            }

            // With no ReceiveAction assigned, a tap does nothing beyond pausing the button.
            if (ReceiveAction != null)
                ReceiveAction();
        }
    }
}
