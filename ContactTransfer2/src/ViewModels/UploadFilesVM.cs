/*
 * Runs the upload screen for one file transfer job. OnInit must run first: it stores the main view
 * model, sets the navigation buttons, logs analytics and subscribes to the upload-finished
 * message. CreateView must also run before OnAppearing, which writes to the view's controls.
 * OnAppearing either builds a new job from the selected files and inserts it through CVDataClient,
 * or, with Recover set, rebuilds the file list from the stored current job and restarts the
 * upload. Progress is shared through BaseVM.Statics and AmazonS3Utils. Finishing, backing out or
 * redirecting drops the subscription.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Humanizer;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using ContactTransfer2.ViewModels.Modals;
using System.IO;
using AsyncAwaitBestPractices.MVVM;
using ContactTransfer2.Views.Modals;
using Microsoft.AppCenter.Crashes;
using static ContactTransfer2.Helpers.Constants;
using ContactTransfer2.DepServices;
using FFImageLoading.Forms;
using CVData.Contracts.Models.S3;
using ContactTransfer2.Helpers;
using ContactTransfer2.Models;
using ContactTransfer2.Translation;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Helpers.Extensions;
using Microsoft.AppCenter.Analytics;

namespace ContactTransfer2.ViewModels
{
    public class UploadFilesVM : ViewBaseVM, IBaseVM
    {
        Views.Components.UploadFilesView _view;

        /// <summary>
        /// Counts whatever is in the shared file list at the time, so the value changes after the
        /// free-version trim in OnAppearing.
        /// </summary>
        public int PhotosNo => BaseVM.Statics.Files.Count();

        string _ReferenceNumber;
        public string ReferenceNumber
        {
            get => _ReferenceNumber;
            set => SetField(ref _ReferenceNumber, value);
        }
        /// <summary>
        /// Set in OnInit and used by OnAppearing, the timer and the finish handler.
        /// </summary>
        MainPageVM _mainVM = null;

        public AsyncAwaitBestPractices.MVVM.AsyncCommand CancelCmd { get; set; }

        public UploadFilesVM()
        {
            CancelCmd = new AsyncCommand(Cancel);
        }

        /// <summary>
        /// When true, OnAppearing skips the billing check and the job insert and resumes
        /// BaseVM.Statics.CurrentJob, which must already be set.
        /// </summary>
        public bool Recover { get; set; }

        async Task Cancel()
        {
            // Requires BaseVM.Statics.CurrentJob to be set; local shared state is not touched here
            // and is left to CleanUp.
            CVDataClient.CancelJob(BaseVM.Statics.CurrentJob.JobID);
        }


        public async void OnAppearing()
        {
            // Counters and the old callback are reset before anything can report progress for this
            // job.
            Busy = true;
            _view.gridSent.IsVisible = false;
            _view.gridInfo.IsVisible = false;
            BaseVM.Statics.OnUpdate = null;
            BaseVM.Statics.NoOfFilesUploaded = 0;
            if (!Recover)
            {
                // The two products are checked in turn, and either one lifts the file limit.
                bool unlocked = await CVBilling.IsUnlocked(ProductID.unlockunlimitedfiles.ToString());
                if (!unlocked)
                    unlocked = await CVBilling.IsUnlocked(ProductID.unlockunlimitedall.ToString());
                if (!unlocked)
                {
                    // Keeps files under LimitFileSize megabytes, then the first LimitFilesNum of
                    // those; for example, limits of 5 and 10 with 12 small files out of 15 give
                    // 10.
                    var subLen = BaseVM.Statics.Files.Where(x => x.File.Size < SettingsProvider.LimitFileSize * 1024 * 1024).Take(SettingsProvider.LimitFilesNum).Count();
                    // The count in the translated text is replaced with the number of files that
                    // would actually be sent.
                    if( await Utilities.ShowQuestionMessageAsync(AppRes.v5Only10ofyourfileswillbetransferredUpgradeNow.Replace("10", subLen.ToString()), AppRes.v5Freeversionlimitation, AppRes.v3Yes, AppRes.v3No))
                    {
                        // A fresh UploadFilesVM with the same SenderVM is queued after the
                        // limitation screen, and this instance leaves before any job is created.
                        var limitationVM = new LimitationVM()
                        {
                            NextPage = new UploadFilesVM()
                            {
                                SenderVM = SenderVM,
                            },
                            SenderVM = SenderVM,
                        };
                        MessagingCenter.Unsubscribe<S3JobData>(this, MSGS.UploadFinished.ToString());
                        _mainVM.GotoViewModel(limitationVM);
                        return;
                    } else
                    {
                        // go ahead keeping limited files
                        BaseVM.Statics.Files = new ObservableCollection<FileVM>(BaseVM.Statics.Files.Where(x => x.File.Size < SettingsProvider.LimitFileSize * 1024 * 1024).Take(SettingsProvider.LimitFilesNum).ToList());
                    }
                }
            }

            // Runs its body on the main thread because it changes view controls; after CleanUp has
            // nulled CurrentJob it does nothing. Busy stays true while fewer files are uploaded
            // than the job holds, so 3 of 5 keeps it set and 5 of 5 clears it.
            BaseVM.Statics.OnUpdate = () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (BaseVM.Statics.CurrentJob == null)
                        return;
                    _view.lblUploadedFiles.Text = $"{BaseVM.Statics.NoOfFilesUploaded}";
                    _view.gridSent.IsVisible = false;
                    _view.gridInfo.IsVisible = true;

                    Busy = BaseVM.Statics.NoOfFilesUploaded < (BaseVM.Statics.CurrentJob?.Files.Count ?? 0);
                }
            );
            };

            // Polls every second; returning false stops the timer once the uploaded count reaches
            // the file count or this screen was left. A failure in the byte text is only
            // reported, so the progress bar still updates.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (_mainVM.CurrentViewVM == this && BaseVM.Statics.NoOfFilesUploaded < BaseVM.Statics.Files.Count)
                {
                    try
                    {
                        _view.lblUploadBytes.Text = AmazonS3Utils.TotalBytesProcessed.Bytes().Humanize("0.00 MB") + "/" + AmazonS3Utils.TotalBytesToProcess.Bytes().Humanize("0.00 MB");
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                    }
                    // Skips the division until a total is known, so the bar never divides by zero.
                    if (AmazonS3Utils.TotalBytesToProcess > 0)
                    _view.Progress.Progress = (double)AmazonS3Utils.TotalBytesProcessed / AmazonS3Utils.TotalBytesToProcess;
                    return true;
                }
                else
                {
                    return false;
                }
            });


            // Used only for the sender push token on a new job.
            var photoUtils = DependencyService.Get<IPhotoUtils>();

            // A new folder per job keeps server paths separate between jobs; within a job, a file
            // whose name an earlier file already has gets its index in front of the name.
            string folder = Guid.NewGuid().ToString();
            if (!Recover)
            {
                // For example, a/x.jpg, b/y.jpg and c/x.jpg become folder/x.jpg, folder/y.jpg and
                // folder/2_x.jpg.
                var files = BaseVM.Statics.Files.Select((x, i) => new S3JobFileData()
                {
                    DeviceFullPath = x.File.Path,
                    ServerFulldPath = folder + "/" + (BaseVM.Statics.Files.Take(i).Any(y => Path.GetFileName(y.File.Path) == Path.GetFileName(x.File.Path)) ? i + "_" : "") + Path.GetFileName(x.File.Path),
                    Done = false,
                    Size = x.File.Size,
                    UID = Guid.NewGuid().ToString(),
                }).ToList();

                var job = new S3JobData()
                {
                    CreationTime = DateTime.Now,
                    TotalSize = files.Sum(x => x.Size.GetValueOrDefault()),
                    SenderPushToken = photoUtils.GetPushToken(),
                    SenderDeviceType = (IsDev ? "Dev-" : "") + Device.RuntimePlatform,
                    Folder = folder,
                    Files = files,
                    FileType = (int)BaseVM.Statics.FileType,
                    Finished = 0,
                    FilesNumber = files.Count,
                    Meta = $"Unlocked All:{CVBilling.unlockunlimitedAll.AsYesNoUnknown()} Unlocked Contacts:{CVBilling.unlockunlimitedContacts.AsYesNoUnknown()} Unlocked Files:{CVBilling.unlockunlimitedFiles.AsYesNoUnknown()} Collect Reviews: {SettingsProvider.CollectReviews}",
                };

                // The insert is tried twice; if both attempts return null, the subscription is
                // dropped and the app goes home without uploading.
                BaseVM.Statics.CurrentJob = await CVDataClient.InserBinaryS3JobAsync(job);
                if (BaseVM.Statics.CurrentJob == null)
                {
                    BaseVM.Statics.CurrentJob = await CVDataClient.InserBinaryS3JobAsync(job);
                    if (BaseVM.Statics.CurrentJob == null)
                    {
                        MessagingCenter.Unsubscribe<S3JobData>(this, MSGS.UploadFinished.ToString());
                        _mainVM.GotoViewModel(new HomeVM());
                        return;
                    }
                }
                // The locally built list is attached to the returned job, so it holds the same
                // entries, with device paths and UIDs, that were built above.
                BaseVM.Statics.CurrentJob.Files = files;
            } else
            {
                // Rebuilds Files from the job's device paths and sizes, all marked not uploaded,
                // so the timer compares the uploaded count against the job's file count.
                BaseVM.Statics.Files = new ObservableCollection<FileVM>(BaseVM.Statics.CurrentJob.Files.Select(x => new FileVM() {  File = new Models.File() { Path = x.DeviceFullPath, Size = x.Size.GetValueOrDefault() }, Uploaded = false }).ToList());
                // Only the recover path starts the upload inside this method.
                AmazonS3Utils.UploadJob();
            }

            if (BaseVM.Statics.CurrentJob != null)
                _ReferenceNumber = BaseVM.Statics.CurrentJob.JobRefID;
            _view.lblRefID.Text = _ReferenceNumber;
            _view.gridSent.IsVisible = true;

            // Await push notification. (even-driven)
        }

        public void OnNext(MainPageVM mainVM)
        {
        }

        public async void OnBack(MainPageVM mainVM)
        {
            // Nothing changes unless the user confirms; then uploads halt, the job is cleared and
            // the sender screen returns.
            if (await Utilities.ShowQuestionMessageAsync(AppRes.v3Areyousure, AppRes.v3CancelTransfer, AppRes.v3Yes, AppRes.v3No))
            {
                CleanUp();
                MessagingCenter.Unsubscribe<S3JobData>(this, MSGS.UploadFinished.ToString());
                mainVM.GotoViewModel(SenderVM);
            }
        }

        /// <summary>
        /// Nulling CurrentJob also makes any OnUpdate body that is already queued return early, and
        /// Cancel cannot run afterwards.
        /// </summary>
        private void CleanUp()
        {
            BaseVM.Statics.OnUpdate = null;
            BaseVM.Statics.CurrentJob = null;

            AmazonS3Utils.Halt();
        }

        public void OnInit(MainPageVM mainVM)
        {
            _mainVM = mainVM;
            mainVM._Page.MainNav.EnableNext(false);
            mainVM._Page.MainNav.EnableBack(true);

            try
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Files No", BaseVM.Statics.Files.Count.ToString());
                // Integer division groups the counts: 0 to 9 files give 0, and 25 give 2.
                data.Add("Files No CategoryBy10", (BaseVM.Statics.Files.Count / 10).ToString());
                Analytics.TrackEvent("Uploading Files", data);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, Utilities.ErrorInfo());
            }

            // The finish handler switches to the main thread before it builds the message screen
            // and navigates.
            MessagingCenter.Subscribe<S3JobData>(this, MSGS.UploadFinished.ToString(), async (sender) =>
            {
                if (!TestMode)
                    await SecureStorage.SetAsync(SS.CurrentJobID.ToString(), "");
                DependencyService.Get<IPhotoUtils>().CleanUpTempFiles();
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActionMessageVM vm = new ActionMessageVM()
                    {
                        Icon = "resource://ContactTransfer2.gfx.finish.svg",
                        BackBtnEnabled = false,
                    };
                    vm.NextViewVM = new HomeVM();
                    // The title is built before CleanUp runs, because CleanUp nulls the CurrentJob
                    // it reads; without a job, the file list count is used.
                    vm.TitleText = string.Format(AppRes.v1SendingXXXFilesFinished, BaseVM.Statics.CurrentJob?.Files.Count ?? BaseVM.Statics.Files.Count, BaseVM.Statics.NoOfFilesUploaded);
                    vm.MessageText = AppRes.v1PressNexttocontinue;
                    vm.TryRate = true;
                    vm.NextCondition = () => true;

                    CleanUp();
                    MessagingCenter.Unsubscribe<S3JobData>(this, MSGS.UploadFinished.ToString());

                    _mainVM.GotoViewModel(vm);

                });


            });

            ViewName = "Upload Files";
            // With a null file list this gives " Files" instead of throwing.
            ViewMeta = $"{BaseVM.Statics.Files?.Count.ToString()} Files";
            StartTime = DateTime.Now;
        }

        public View CreateView()
        {
            _view = new Views.Components.UploadFilesView(this);
            return _view;
        }
    }
}
