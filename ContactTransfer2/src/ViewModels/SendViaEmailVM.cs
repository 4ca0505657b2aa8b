/*
 * Sends every selected contact to the address typed in the view, as one vCard attachment, through
 * CVDataClient. CreateView must run before Send, because Send reads the address from the view's
 * text box. A completed send is tracked in analytics and appended to ViewMeta. OnInit resets
 * ViewMeta and the timing fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using ContactTransfer2.Helpers;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Models;
using ContactTransfer2.Translation;
using ContactTransfer2.Views.Contacts;
using CVData.Contracts.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ContactTransfer2.ViewModels
{
	/// <summary>
	/// Emails the selected contacts as a single vCard attachment.
	/// </summary>
	public class SendViaEmailVM : ViewBaseVM, IBaseVM
	{
		SendViaEmailView _view;
		MainPageVM _mainVM;

		public IAsyncCommand<Button> SendCmd { get; set; }
		public SendViaEmailVM()
		{
			SendCmd = new AsyncCommand<Button>(Send);
		}

		async Task Send(object sender)
		{
			if (sender != null)
				Utilities.PreventButtonClickFor((Button)sender);

			string email = _view.txtEmail.Text;
			// An empty address stops here, before any contacts are collected.
			if (string.IsNullOrEmpty(email))
			{
				await Application.Current.MainPage.DisplayAlert(AppRes.v2Emailcannotbeempty, AppRes.v2Pleaseprovideemailaddress, AppRes.v1Ok);
				return;
			}
			// The contacts are read from the shared selection when Send runs, so any trimming of
			// Selected done on another screen applies here.
			List<Contact> toSend = Statics.ContactsList.Where(x => x.Selected).Select(x => x.Contact).ToList();
			// All selected contacts end up in one vCard string, which becomes the single
			// Contacts.vcf attachment.
			string vcards = Utilities.GetVcards(toSend);

			// The vCard text is UTF-8 encoded and then Base64 encoded, because the attachment body
			// travels as Base64.
			var enc = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(vcards));
			var att = new AttachmentData() { FileName = "Contacts.vcf", MIMEType = "text/vcard", BodyBase64 = enc };
			// The typed address is used unchanged as both the recipient display name and the
			// recipient address.
			var emailData = new SendEmailData()
			{
				Attachments = new[] { att },
				Body = AppRes.v2Downloadandopenattachedvcffiletoaddyourcontacts,
				FromDisplayName = AppRes.v2DirectTransferContactsFiles,
				FromEmail = "noreply@contacttransfer.example",
				Subject = AppRes.v2Contacts,
				ToDisplayName = email,
				ToEmail = email,
			};

			try
			{
				await CVDataClient.SendEmailAsync(emailData);
				// toSend.Count fills the placeholder in the success text, so 12 selected contacts
				// put 12 in the message.
				await Utilities.ShowMessageAsync(string.Format(AppRes.v5ContactsSenttoemail, toSend.Count), AppRes.v5Success, AppRes.v1Ok);
				Utilities.TryShowAds();
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex, Utilities.ErrorInfo());
				// After the error is logged, the same emailData is sent once more. If that call
				// also throws, the exception leaves Send and the analytics below are skipped. A
				// retry that succeeds shows no success message and no ad.
				await CVDataClient.SendEmailAsync(emailData);
			}

			// Analytics and ViewMeta are recorded once the send or its retry went through.
			var dic = new Dictionary<string, string> 
			{
				{"ContactsNo", toSend.Count.ToString() }, 
				{"ContactsCategoryBy10", (toSend.Count / 10).ToString() }, 
			};
			// Counts are grouped by tens, so 37 contacts gives ContactsCategoryBy10 of 3, and 0 to
			// 9 contacts give 0.
			Analytics.TrackEvent("Sent Contacts Email", dic);
			ViewMeta += ("Sent " + toSend.Count + " to email:" + email + ".");
		}
		public View CreateView()
		{
			_view = new SendViaEmailView(this);
			return _view;
		}

		public void OnBack(MainPageVM mainVM)
		{
			mainVM.GotoViewModel(SenderVM);
		}

		public void OnInit(MainPageVM mainVM)
		{
			// Next is disabled because sending happens through SendCmd, and Back returns to
			// SenderVM.
			mainVM._Page.MainNav.EnableNext(false);
			mainVM._Page.MainNav.EnableBack(true);
			_mainVM = mainVM;

			ViewName = "Send Via Email";
			ViewMeta = "";
			StartTime = DateTime.Now;

			HelpTitle = AppRes.v6SendViaApp;
			HelpMessage = AppRes.v6EnteremailaddressandtapSENDbut;
		}

		public void OnNext(MainPageVM mainVM)
		{
			throw new NotImplementedException();
		}
	}
}
