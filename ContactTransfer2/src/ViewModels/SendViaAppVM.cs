/*
 * Uploads the selected contacts as zipped JSON and shows the reference number the server returns.
 * CreateView must run before OnInit, since OnInit and Send write to _view. OnInit caps the
 * selection at SettingsProvider.LimitContacts unless either unlock product is owned, then shows
 * the count. Send uploads at most once per successful result; later presses only show the number
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using ContactTransfer2.Helpers;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Translation;
using ContactTransfer2.Views.Components;
using ContactTransfer2.Views.Contacts;
using CVData.Contracts.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Forms;
using static ContactTransfer2.Helpers.Constants;

namespace ContactTransfer2.ViewModels
{
    public class SendViaAppVM : ViewBaseVM, IBaseVM
    {
        SendViaAppView _view;

        string _ReferenceNumber;
        /// <summary>
        /// Counted from Statics.ContactsList on each read, so it reflects any cap applied in
        /// OnInit.
        /// </summary>
        public int ContactsNo { get => Statics.ContactsList.Where(x => x.Selected == true).Count(); }
        public string ReferenceNumber { get => _ReferenceNumber; set => SetField(ref _ReferenceNumber, value); }

        MainPageVM _mainVM;

		/// <summary>
		/// Set only after the upload returns, so a failed attempt leaves it false.
		/// </summary>
		bool sent;
		public SendViaAppVM()
        {
            SendCmd = new AsyncCommand<Button>(Send);
        }
        public IAsyncCommand<Button> SendCmd { get; set; }
        async Task Send(object sender)
        {
            if (sender != null)
                Utilities.PreventButtonClickFor((Button)sender);

            // After a success, pressing again shows the stored number instead of uploading again;
            // after a failure the next press retries.
            if (sent && !string.IsNullOrEmpty(ReferenceNumber))
            {
                await Utilities.ShowMessageAsync(ReferenceNumber, "Ref. No.", AppRes.v1Ok);
                return;
            }
            Busy = true;
            try
            {
                _view.gridInfo.IsVisible = false;
                List<ContactVM> toSend = Statics.ContactsList.Where(x => x.Selected).ToList();
                var contactsJson = JsonConvert.SerializeObject(toSend);
                ReferenceNumber = await CVDataClient.InsertBinaryFileAsync(new BinaryFiletransferData()
                {
					File = Zipper.Zip(contactsJson),
					FileName = "Contacts.Json",
					TimeAdded=  DateTime.Now
				});

                sent = true;

				// ContactsCategoryBy10 uses integer division: 37 contacts give "3" and 9 give "0".
				var dic = new Dictionary<string, string> 
				{
					{"ContactsNo", toSend.Count.ToString() }, 
					{"ContactsCategoryBy10", (toSend.Count / 10).ToString() }, 
				};
				Analytics.TrackEvent("Sent Contacts", dic);

                // Appended rather than assigned, so repeated sends accumulate; OnInit resets it.
                ViewMeta += ("Sent " + toSend.Count + " contacts ref:" + ReferenceNumber + ".");

                _view.gridSent.IsVisible = true;
			}
			catch (Exception ex)
            {
                // Failures are logged and shown. Busy is still cleared below, and the sent grid
                // remains hidden.
                Crashes.TrackError(ex, Utilities.ErrorInfo());
                // Any exception in the block, network or not, shows the not-connected message.
                await Utilities.ShowMessageAsync(AppRes.v1ThisMobileisnotconnectedtotheinternet, AppRes.v1NotConnected, AppRes.v1Ok);
            }
            Busy = false;

        }
		public void OnNext(MainPageVM mainVM)
		{
			throw new NotImplementedException();
		}

		public void OnBack(MainPageVM mainVM)
        {
			Utilities.TryShowAds();
            mainVM.GotoViewModel(SenderVM);
        }

        public async void OnInit(MainPageVM mainVM)
        {
            mainVM._Page.MainNav.EnableNext(false);
            mainVM._Page.MainNav.EnableBack(true);
            _mainVM = mainVM;

            List<ContactVM> toSend = Statics.ContactsList.Where(x => x.Selected).ToList();

            // The all-products unlock is checked only when the contacts unlock is not owned.
            bool un = await CVBilling.IsUnlocked(ProductID.unlockunlimitedcontacts.ToString());
            if (!un)
                un = await CVBilling.IsUnlocked(ProductID.unlockunlimitedall.ToString());
            if (!un)
            {
                // Keeps the first selected entries in list order; for example, with a limit of 50
                // and 80 selected, the first 50 stay. Every list entry is then reselected only if
                // its Contact matches a kept one, which deselects the other 30.
                toSend = toSend.Take(SettingsProvider.LimitContacts).ToList();
                Statics.ContactsList.ForEach(x => x.Selected = toSend.Any(y => y.Contact == x.Contact));
            }

            _view.lblContactsNo.Text = ContactsNo.ToString();
            _view.gridSent.IsVisible = false;
            ViewName = "Send Via App";
            ViewMeta = "";
            StartTime = DateTime.Now;

            HelpTitle = AppRes.v6SendViaApp;
            HelpMessage = AppRes.v6PressSendtogettheRefNoandenter;
        }

        public View CreateView()
        {
            _view = new SendViaAppView(this);
            return _view;
        }
    }
}
