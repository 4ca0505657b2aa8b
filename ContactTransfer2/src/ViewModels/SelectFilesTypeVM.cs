/*
 * Lets the user pick photos, videos or files, stores the choice in Statics.FileType and opens a
 * Send/Receive screen. That screen's callbacks lead either to picking media to send or to entering
 * a reference number to receive. OnInit also schedules a one-shot connectivity check that, when
 * offline or on mobile data without earlier consent, replaces this screen with a message whose
 * Next leads to a fresh type picker with Home as its back target. _mainVM is set only in OnInit
 * and every navigation path uses it, so OnInit must come before any command.
 */
using System;
using System.Windows.Input;
using Amazon.S3.Model;
using AsyncAwaitBestPractices.MVVM;
using ContactTransfer2.Helpers;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Translation;
using ContactTransfer2.Views.Components;
using CVData.Contracts.Models.S3;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Xamarin.Forms;
using static ContactTransfer2.Helpers.Constants;

namespace ContactTransfer2.ViewModels
{
    public class SelectFilesTypeVM : ViewBaseVM, IBaseVM
    {
        MainPageVM _mainVM;

        Views.Files.SelectFilesTypeView _view;

        public View CreateView()
        {
            _view = new Views.Files.SelectFilesTypeView(this);
            return _view;
        }

        public void OnBack(MainPageVM mainVM)
        {
            _mainVM.GotoViewModel(SenderVM);
        }

        /// <summary>
        /// Read once in OnInit, so EnableBack must be called before the screen is initialised to
        /// have any effect.
        /// </summary>
        bool _EnableBack;
        public void EnableBack(bool en)
        {
            _EnableBack = en;
        }

        public void OnInit(MainPageVM mainVM)
        {
            mainVM._Page.MainNav.EnableNext(false);
            mainVM._Page.MainNav.EnableBack(_EnableBack);
            _mainVM = mainVM;
			// The check runs from a timer after OnInit returns, not inline; returning false stops
			// the timer after a single run.
			Device.StartTimer(TimeSpan.FromMilliseconds(1), () =>
			{
				// After either message, Next goes to this new instance with back enabled and Home
				// as its sender, not back to the current one.
				SelectFilesTypeVM v = new SelectFilesTypeVM()
				{
					SenderVM = new HomeVM()
				};
				v.EnableBack(true);
				if (!Utilities.IsConnected())
				{
					var vm = new ActionMessageVM()
					{
						Icon = "resource://ContactTransfer2.gfx.disconnect.svg",
						BackViewVM = null,
						NextViewVM = v,
						TitleText = AppRes.v1NotConnected,
						MessageText = AppRes.v1ThisMobileisnotconnectedtotheinternet,
						MessageAction = () => { },
						NextCondition = () => { return Utilities.IsConnected(); }
					};
					_mainVM.GotoViewModel(vm);
				}
				else if (!Utilities.IsWifi() && !Statics.OkNonWifi)
				{
					var vm = new ActionMessageVM()
					{
						Icon = "resource://ContactTransfer2.gfx.wifi.svg",
						BackViewVM = null,
						NextViewVM = v,
						TitleText = AppRes.v1YouarenotonWiFi,
						MessageText = AppRes.v1Filetransfersmayconsumeallofyourdatalimit_,
						MessageAction = () => { },
						NextCondition = () => { Statics.OkNonWifi = true; return true; }
					};
					_mainVM.GotoViewModel(vm);
				}
				return false;
			});
			ViewName = "Select Files Type";
            ViewMeta = "";
            StartTime = DateTime.Now;

            HelpTitle = AppRes.v6SelectFilesType;
            HelpMessage = AppRes.v6Inthissteppleasespecifywhattyp;

        }

        public void OnNext(MainPageVM mainVM)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Each read of these properties builds a new Command.
        /// </summary>
        public ICommand PhotosCmd { get => new Command(Photos); }
        private void Photos(object sender)
        {
            if (sender != null)
                Utilities.PreventButtonClickFor((Button)sender);
            GoToSendReceive(FileType.Photo);
        }

        public ICommand VideosCmd { get => new Command(Videos); }
        private void Videos(object sender)
        {
            if (sender != null)
                Utilities.PreventButtonClickFor((Button)sender);
            GoToSendReceive(FileType.Video);
        }

        public ICommand FilesCmd { get => new Command(Files); }
        private void Files(object sender)
        {
            if (sender != null)
                Utilities.PreventButtonClickFor((Button)sender);
            GoToSendReceive(FileType.File);
        }

        /// <summary>
        /// Statics.FileType is set here, before any of the following screens is shown.
        /// </summary>
        void GoToSendReceive(FileType fType)
        {
            var vm = new SendReceiveVM()
            {
                SenderVM = this
            };
            vm.EnableBack(true);
            Statics.FileType = fType;
            vm.SendAction = () =>
            {
                _mainVM.GotoViewModel(new PickPhotosAndVideosVM() { SenderVM = vm });
            };
            vm.ReceiveAction = () =>
            {
                var vmReceive = new ReceiveViaAppVM()
                {
                    SenderVM = vm
                };
                vmReceive.ReceiveAction = async () =>
                {
                    // The reference entry is hidden and Busy set while the lookup runs; on an
                    // invalid number both are restored.
                    vmReceive._view.gridRefNum.IsVisible = false;
                    vmReceive.Busy = true;
                    var photosUtils = DependencyService.Get<DepServices.IPhotoUtils>(DependencyFetchTarget.GlobalInstance);

                    S3JobData job = null;
                    // An empty entry skips the lookup and leaves job null, which takes the
                    // invalid-number branch. The platform string gets a "Dev-" prefix when
                    // Constants.IsDev is set, for example "Dev-Android".
                    if (!string.IsNullOrEmpty(vmReceive._view.txtRefNum.Text))
                        job = await CVDataClient.ReceiveJobBinary(vmReceive._view.txtRefNum.Text, photosUtils.GetPushToken(), (Constants.IsDev?"Dev-" : "" )+ Xamarin.Forms.Device.RuntimePlatform);
                    // The || short-circuits on a null job, so Trim is reached only after a lookup
                    // ran on non-empty text. The job's JobRefID must equal the trimmed entry;
                    // typing "12345 " needs a JobRefID of "12345".
                    if (job == null || job.JobRefID != vmReceive._view.txtRefNum.Text.Trim())
                    {
                        vmReceive._view.gridRefNum.IsVisible = true;
                        await Utilities.ShowMessageAsync(AppRes.v1InvalidnumberornotafiletransferMakesurethenumberiscorrectort, AppRes.v1Invalidnumber, AppRes.v1Ok);
                        vmReceive.Busy = false;
                        return;
                    }
                    else
                    {
                        // The job is stored before ReceiveFilesVM is opened.
                        Statics.CurrentJob = job;
                        _mainVM.GotoViewModel(new ReceiveFilesVM() { SenderVM = vmReceive });
                        vmReceive.Busy = false;
                    }
                };
                _mainVM.GotoViewModel(vmReceive);
            };
            _mainVM.GotoViewModel(vm);
        }
    }
}
