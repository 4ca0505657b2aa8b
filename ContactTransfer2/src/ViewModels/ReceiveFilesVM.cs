/*
 * Runs the receive step of a transfer. OnInit saves the current job ID and starts the S3 download
 * of Statics.CurrentJob. It then updates the count, byte, time and progress displays from shared
 * counters. A one-second timer polls progress until the received count reaches the remaining
 * count. Separately, a ReceiveFinished message cleans the job up and opens a finish screen. Going
 * back after confirmation drops that subscription, clears the job and halts the download. Next
 * stays disabled, so the user leaves only through Back or the finish message.
 */
using ContactTransfer2.Helpers;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Translation;
using ContactTransfer2.Views.Components;
using CVData.Contracts.Models.S3;
using Humanizer;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ContactTransfer2.ViewModels
{
    public class ReceiveFilesVM : ViewBaseVM, IBaseVM
    {
        ReceiveFilesView _view = null;
        MainPageVM _mainVM = null;
        public bool Recover { get; internal set; } = false;

        public View CreateView()
        {
            _view = new ReceiveFilesView(this);
            return _view;
        }

        /// <summary>
        /// Unsubscribing before leaving stops a later ReceiveFinished message from opening the
        /// finish screen after the user cancelled.
        /// </summary>
        async public void OnBack(MainPageVM mainVM)
        {
            if (await Utilities.ShowQuestionMessageAsync(AppRes.v3Areyousure, AppRes.v3CancelTransfer, AppRes.v3Yes, AppRes.v3No))
            {
                MessagingCenter.Unsubscribe<S3JobData>(this, Constants.MSGS.ReceiveFinished.ToString());
                CleanUp();
                mainVM.GotoViewModel(SenderVM);
            }
        }

        /// <summary>
        /// Clears the current job, empties the saved job ID and halts the S3 transfer. It is async
        /// void, so callers continue without waiting for the storage write.
        /// </summary>
        async void CleanUp()
        {
            BaseVM.Statics.CurrentJob = null;
            await SecureStorage.SetAsync(Constants.SS.CurrentJobID.ToString(), "");
            AmazonS3Utils.Halt();
        }
        async public void OnInit(MainPageVM mainVM)
        {
            try
            {
                mainVM._Page.MainNav.EnableNext(false);
                mainVM._Page.MainNav.EnableBack(true);
                _mainVM = mainVM;

                // The saved job ID is prefixed with "R", and the save is skipped in test mode. A
                // null CurrentJob throws here and goes to the outer catch, so the transfer is not
                // started.
                if (!Constants.TestMode)
                    await SecureStorage.SetAsync(Constants.SS.CurrentJobID.ToString(), "R"+  BaseVM.Statics.CurrentJob.JobID.ToString());

                // Called as files arrive. The label update is marshalled to the main thread, since
                // UI controls must be changed there.
                BaseVM.Statics.OnUpdate = () => {
                    Device.BeginInvokeOnMainThread(() => { _view.lblFilesNo.Text = BaseVM.Statics.NoOfFilesReceived.ToString(); });
                };
                Busy = true;
                // ReceiveJob is not awaited here. Progress reaches this view only through
                // OnUpdate, the timer and the finish message.
                AmazonS3Utils.ReceiveJob();

                int secs = 0;
                try
                {
                    // Analytics failures are reported to Crashes and do not stop the receive.
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    properties.Add("Files No", BaseVM.Statics.CurrentJob.Files.Count.ToString());
                    properties.Add("Files No CategoryBy10", (BaseVM.Statics.CurrentJob.Files.Count / 10).ToString());
                    Analytics.TrackEvent("Receiving Files", properties);
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e, Utilities.ErrorInfo());
                }
                // The callback runs each second and keeps the timer alive by returning true. It
                // stops once NoOfFilesReceived reaches RemainingFiles. secs counts ticks, so it
                // approximates the elapsed seconds.
                Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                {
                    secs++;
                    if (BaseVM.Statics.NoOfFilesReceived < AmazonS3Utils.RemainingFiles)
                    {
                        try
                        {
                            // Byte totals use the "0.00 MB" format. Elapsed time is shown as a
                            // single rounded unit by Humanizer's default, so 90 seconds shows as
                            // "1 minute".
                            _view.lblTransferBytes.Text = AmazonS3Utils.TotalBytesProcessed.Bytes().Humanize("0.00 MB") + "/" + AmazonS3Utils.TotalBytesToProcess.Bytes().Humanize("0.00 MB");
                            _view.lblTimeElapsed.Text = secs.Seconds().Humanize();
                        }
                        catch (Exception e)
                        {
                            Crashes.TrackError(e);
                        }
                        // Guards the division: with 5 MB done of 20 MB the bar shows 0.25, and
                        // with a total of 0 it keeps its last value.
                        if (AmazonS3Utils.TotalBytesToProcess > 0)
                        {
                            _view.Progress.Progress = ((double)AmazonS3Utils.TotalBytesProcessed / AmazonS3Utils.TotalBytesToProcess);
                        }
                        return true;
                    }
                    else
                        return false;
                });
                // On finish the job is cleaned up and the saved ID is cleared before the done
                // screen opens. Its title shows the received count in place of {0} and {1}.
                MessagingCenter.Subscribe<S3JobData>(this, Constants.MSGS.ReceiveFinished.ToString(), async (sender) => {
                    // CleanupJob's result is only logged. It runs before CurrentJob is cleared,
                    // because it needs the job ID.
                    Utilities.Log(string.Format("Clean Up Job: {0}",await CVDataClient.CleanupJob(BaseVM.Statics.CurrentJob.JobID.ToString())));

                    if (!Constants.TestMode)
                        await SecureStorage.SetAsync(Constants.SS.CurrentJobID.ToString(), "");

                    BaseVM.Statics.CurrentJob = null;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Busy = false;
                        ActionMessageVM vm = new ActionMessageVM()
                        {
                            Icon = "resource://ContactTransfer2.gfx.finish.svg",
                            BackBtnEnabled = false
                        };
                        vm.NextViewVM = new HomeVM();
                        vm.TitleText = string.Format(AppRes.v1ReceivingXXXFilesFinished, BaseVM.Statics.NoOfFilesReceived, BaseVM.Statics.NoOfFilesReceived);
                        vm.MessageText = AppRes.v1PressNexttocontinue;
                        vm.TryRate = true;
                        vm.NextCondition = () => { return true; };

                        // Unsubscribing here keeps a repeated ReceiveFinished message from
                        // navigating a second time.
                        MessagingCenter.Unsubscribe<S3JobData>(this, Constants.MSGS.ReceiveFinished.ToString());

                        mainVM.GotoViewModel(vm);
                        Utilities.TryShowAds();
                    });
                });
            }
            catch (Exception e)
            {
                // Setup errors are only logged. The view stays open, and its metadata below is
                // still recorded.
                Utilities.Log(e.ToString());
            }
            this.ViewName = "Receive Files";
            // Null-conditional reads let this run with no current job. With 12 files the text
            // starts "12 Files from ".
            ViewMeta = BaseVM.Statics.CurrentJob?.Files?.Count + " Files from " + BaseVM.Statics.CurrentJob?.JobRefID;
            StartTime = DateTime.Now;
        }

        /// <summary>
        /// Does nothing: Next is disabled in OnInit, and the finish screen is reached through the
        /// ReceiveFinished handler.
        /// </summary>
        public void OnNext(MainPageVM mainVM)
        {
        }

    }
}
