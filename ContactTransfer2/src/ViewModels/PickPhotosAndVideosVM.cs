/*
 * Drives the photo or video picking step. A button opens the platform picker for Statics.FileType,
 * and the chosen files become FileVMs. These are held both in Photos and in the shared
 * Statics.Files, so they survive leaving and returning. Next is enabled only while at least one
 * file is picked. OnNext requires a push token, then checks the unlock purchases and goes to the
 * upload step directly, through CatVM, or through LimitationVM. CreateView must run first, since
 * OnAppearing, OnInit and the select command write to its labels.
 */
using ContactTransfer2.DepServices;
using ContactTransfer2.Helpers;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Translation;
using ContactTransfer2.Views.Files;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ContactTransfer2.Models;
using AsyncAwaitBestPractices.MVVM;

using Xamarin.Forms;
using Xamarin.Essentials;

namespace ContactTransfer2.ViewModels
{
    public class PickPhotosAndVideosVM: ViewBaseVM, IBaseVM
    {
      MainPageVM _mainVM = null;

        public ObservableCollection<FileVM> Photos { get; set; }

        PickPhotosAndVideosView _view = null;

        public PickPhotosAndVideosVM()
        {
            SelectPhotosCmd = new AsyncCommand<Button>(SelectPhotos);
        }

        /// <summary>
        /// While the platform picker is open, Statics.PickingFiles stays true and the exporting
        /// label and Busy flag are shown. Results are wrapped as not yet uploaded and copied into a
        /// new collection. That collection replaces Photos and is also stored in Statics.Files, so
        /// a new pick discards the previous one.
        /// </summary>
        private async Task SelectPhotos(object sender)
        {
            if(sender != null)
                Utilities.PreventButtonClickFor((Button)sender, 1000);
            Statics.PickingFiles = true;
            _view.lblExpoting.IsVisible = true;
            Busy = true;
            var ps= (await DependencyService.Get<IPhotoUtils>().GetSelectedPhotos(Statics.FileType)).Select(x => new FileVM { File = x, Uploaded = false });
            
            Statics.PickingFiles = false;
            Photos = new ObservableCollection<FileVM>(ps.ToList()); 
            _mainVM._Page.MainNav.EnableNext(Photos.Count > 0);
            _view.lblExpoting.IsVisible = false;
            Busy = false;
            _view.lblPhotosNo.Text = Photos.Count.ToString();
            Statics.Files = Photos;
            // The second property buckets the count by integer division: 23 files gives "2", and 9
            // files gives "0".
            Dictionary<string, string> properties = new Dictionary<string, string>();
            properties.Add("Files No", Photos.Count.ToString());
            properties.Add("Files No CategoryBy10", (Photos.Count / 10).ToString());
            Analytics.TrackEvent("Select Files", properties);
            
        }


       
        public IAsyncCommand<Button> SelectPhotosCmd { get; set; }

        public void OnAppearing()
        {
            // Restores an earlier pick from Statics.Files, or starts empty, so Photos is never
            // null after this point.
            if (Statics.Files != null)
                Photos = Statics.Files;
            else
                Photos = new ObservableCollection<FileVM>();
            _view.lblPhotosNo.Text = Photos.Count.ToString();
        }

        public void OnBack(MainPageVM mainVM)
        {
            mainVM.GotoViewModel(SenderVM);
        }
        /// <summary>
        /// Reads Photos.Count, so Photos must already be set by OnAppearing or SelectPhotos. The
        /// select button's label follows the file type, photo or video.
        /// </summary>
        public void OnInit(MainPageVM mainVM)
        {
            mainVM._Page.MainNav.EnableNext(Photos.Count > 0);
            mainVM._Page.MainNav.EnableBack(true);
            _mainVM = mainVM;
            _view.lblBtnSelect.Text = Statics.FileType == Constants.FileType.Photo ? AppRes.v1SELECTPHOTOS : AppRes.v1SELECTVIDEOS;

            ViewName = "Pick Files";
            ViewMeta = "";
            StartTime = DateTime.Now;
            HelpTitle = AppRes.v6PickFiles;
            // The help text differs by platform. {0} is replaced with the select button's label.
            HelpMessage = (Device.RuntimePlatform == "iOS" ? AppRes.v6TaptheXXXbutton : AppRes.v6TaptheXXXbuttonthenchooseatool).Replace("{0}",_view.lblBtnSelect.Text);
        }
        public View CreateView()
        {
            _view = new PickPhotosAndVideosView(this);
            return _view;
        }

        async public void OnNext(MainPageVM mainVM)
        {
            var vm = new UploadFilesVM() { SenderVM = this };
            // An empty push token stops the step with a message asking for notification
            // permission, and the user stays on this screen.
            if(string.IsNullOrEmpty(DependencyService.Get<IPhotoUtils>().GetPushToken()))
            {
                await Helpers.Utils.Utilities.ShowMessageAsync(AppRes.v4Pleasegotosettingsandgranttheappnotificationspermissionandtr, AppRes.v4Notificationspermissionisrequired, AppRes.v1Ok);
                return;
            }

            // The files-only purchase is checked first, then the all-features one; either one
            // unlocks.
            bool unlocked = await CVBilling.IsUnlocked(Constants.ProductID.unlockunlimitedfiles.ToString());
            if (!unlocked)
                unlocked = await CVBilling.IsUnlocked(Constants.ProductID.unlockunlimitedall.ToString());


            if (unlocked)
            {
                // CalledToReview2 is awaited only when ShowCatForFiles is on. CatVM wraps the
                // upload step only when that setting is on, the review call returns false, and
                // WasFree is set.
                bool willCatForFiles = Helpers.Utils.SettingsProvider.ShowCatForFiles;
                willCatForFiles = willCatForFiles && !await CVBilling.CalledToReview2();
                if (willCatForFiles && SettingsProvider.WasFree)
                    mainVM.GotoViewModel(new CatVM() { Target = vm, SenderVM = this });
                else
                    mainVM.GotoViewModel(vm);
            }
            else
            {
                // Without a purchase the limitation screen is shown, with the upload step as its
                // NextPage.
                LimitationVM v = new LimitationVM() { NextPage = vm, SenderVM = this };
                mainVM.GotoViewModel(v);
            }
            
        }
    }
}
