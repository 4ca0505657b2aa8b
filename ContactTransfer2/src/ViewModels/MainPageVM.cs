/*
 * Decides which child view fills the page's content grid and passes the page's Next, Back and Help
 * commands to whichever view model is current. The constructor stores the instance in a static
 * singleton, turns off both navigation buttons and starts a background load. That load refreshes
 * billing, tries to resume an unfinished job from secure storage and otherwise shows the welcome
 * view. The Contacts and Files buttons highlight their own tab and start a chain of view models,
 * adding a permission step when access is not yet granted. Every switch goes through
 * GotoViewModel, whose ViewAddedToParent message makes the new view model run OnInit.
 */
using AsyncAwaitBestPractices.MVVM;
using ContactTransfer2.DepServices;
using ContactTransfer2.Helpers;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Models;
using ContactTransfer2.Translation;
using ContactTransfer2.ViewModels.Modals;
using ContactTransfer2.Views;
using CVData.Contracts.Models.S3;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ContactTransfer2.ViewModels
{
    public class MainPageVM
    {
        /// <summary>
        /// Maps white, written in both letter cases, to the text of the ColorBtnBG resource. It is
        /// rebuilt and replaced each time an instance is constructed, and its values are null when
        /// App.Singleton is null.
        /// </summary>
        public static Dictionary<string, string> ReplaceMap;
        private Grid _gridCurrentView;

        public IBaseVM CurrentViewVM { get; set; }
        public View PreviousView { get; set; }
        public View NextView { get; set; }
        public MainPage _Page { get; set; }

        public static MainPageVM Singleton { get; set; }
        /// <summary>
        /// With no current view model the conditional access gives null, which is not "N/A", so
        /// help is shown. A current view model that is not a BaseVM makes the cast throw.
        /// </summary>
        public bool ShowHelp => ((BaseVM)CurrentViewVM)?.HelpMessage != "N/A";
        public MainPageVM(Grid gridCurrentView, MainPage page)
        {
            // The static instance is set before anything else, so a later construction replaces it
            // for all callers.
            Singleton = this;
            ReplaceMap = new Dictionary<string, string>
            {
                { "#ffffff", App.Singleton?.Resources["ColorBtnBG"].ToString() },
                { "#FFFFFF", App.Singleton?.Resources["ColorBtnBG"].ToString() },
            };

            _Page = page;
            _gridCurrentView = gridCurrentView;
            ContactsCmd = new AsyncCommand<Button>(OnContacts);
            FilesCmd = new AsyncCommand<Button>(OnFiles);
            _Page.MainNav.EnableBack(false);
            _Page.MainNav.EnableNext(false);
            // Not awaited, so the constructor returns before billing, job recovery or the welcome
            // view are done.
            Task.Run(LoadAsync);

            // GotoViewModel sends this message only after the new view is in the grid, so OnInit
            // runs once the view has a parent. Errors are tracked with a critical flag and not
            // rethrown.
            MessagingCenter.Subscribe(this, Constants.MSGS.ViewAddedToParent.ToString(), (MainPageVM sender) =>
            {
                try
                {
                    CurrentViewVM.OnInit(this);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, Utilities.AddProp(Utilities.ErrorInfo(), "CVCritical", "true"));
                }
            });
        }

        /// <summary>
        /// The stored value holds the job type in its first character and the numeric job ID in the
        /// rest; for example "X17" gives type 'X' and ID "17". The job is resumed only when the
        /// server returns it, its ID matches and Finished is 0. A non-numeric ID makes int.Parse
        /// throw, and that error is tracked together with the stored value.
        /// </summary>
        private async Task CheckJobRecovery()
        {
            string lastJob = null;
            try
            {
                lastJob = await SecureStorage.GetAsync(Constants.SS.CurrentJobID.ToString());
                if (!string.IsNullOrEmpty(lastJob))
                {
                    Utilities.Log("Recovering job " + lastJob);

                    //we have a job in progress
                    string id = lastJob.Substring(1);
                    S3JobData job = await CVDataClient.GetJobBinary(id);
                    if (job != null && job.JobID == int.Parse(id) && job.Finished == 0)
                    {
                        // Setting CurrentJob here also tells LoadAsync not to show the welcome
                        // view.
                        BaseVM.Statics.CurrentJob = job;
                        BaseVM.Statics.LastJobType = lastJob[0];
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            GotoViewModel(new RecoveryVM
                            {
                                SenderVM = null
                            });
                        });

                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, Utilities.AddProp(Utilities.ErrorInfo(), nameof(lastJob), lastJob));
            }
        }

        /// <summary>
        /// Each read of the property builds a new Command. Help and the two navigation commands all
        /// act on whatever view model is current at the moment they run.
        /// </summary>
        public ICommand HelpCMD => new Command(Help);

        private async void Help(object obj)
        {
            await Utilities.ShowMessageAsync(((BaseVM)CurrentViewVM).HelpMessage,
                        ((BaseVM)CurrentViewVM).HelpTitle, AppRes.v1Ok);
            // Runs only after the help message has been closed, because the message call is
            // awaited.
            Utilities.TryShowAds();
        }

        public ICommand NextCmd => new Command(Next);

        private void Next(object obj)
        {
            try
            {
                // The page instance is passed in so the view model can move on by calling
                // GotoViewModel. A null current view model ends up as a tracked
                // NullReferenceException.
                CurrentViewVM.OnNext(this);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, Utilities.ErrorInfo());
            }
        }
        public ICommand BackCmd => new Command(Back);

        private void Back(object obj)
        {
            try
            {
                CurrentViewVM.OnBack(this);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, Utilities.ErrorInfo());
            }
        }

        /// <summary>
        /// Does the same analytics step that GotoViewModel runs on the outgoing view model, without
        /// changing the view.
        /// </summary>
        public void RegisterLast()
        {
            if (CurrentViewVM != null)
                if (CurrentViewVM is ViewBaseVM)
                    ((ViewBaseVM)CurrentViewVM).DoAnalyze();
        }

        /// <summary>
        /// The outgoing view model is analyzed even when newViewVM is null. A null target changes
        /// nothing else, and the current view stays on screen.
        /// </summary>
        public void GotoViewModel(IBaseVM newViewVM)
        {

            if (CurrentViewVM != null)
                if (CurrentViewVM is ViewBaseVM)
                    ((ViewBaseVM)CurrentViewVM).DoAnalyze();

            if (newViewVM != null)
            {
                Utilities.Log("Go To View " + newViewVM.GetType().Name);

                CurrentViewVM = newViewVM;
                // The old view is cleared immediately, but the new one is created and added on the
                // main thread, so for a moment the grid is empty; a view model that another call
                // has replaced by then is not added.
                _gridCurrentView.Children.Clear();

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (CurrentViewVM != newViewVM)
                        return;
                    // CreateView runs on the main thread, so the view is built there and not on
                    // the caller's thread.
                    _gridCurrentView.Children.Add(CurrentViewVM.CreateView());

                    MessagingCenter.Send(this, Constants.MSGS.ViewAddedToParent.ToString());

                    // Visibility and enabled state are set together, so a hidden help button
                    // cannot be tapped.
                    _Page.btnHelp.IsEnabled = _Page.btnHelp.IsVisible = ShowHelp;
                });
            }
        }

        /// <summary>
        /// Both commands are assigned in the constructor; they run OnContacts and OnFiles with the
        /// tapped button.
        /// </summary>
        public IAsyncCommand<Button> ContactsCmd { get; set; }
        public IAsyncCommand<Button> FilesCmd { get; set; }

        /// <summary>
        /// ResetButtonsBorder and ResetButtonsLabel are called together to put both tabs back to
        /// normal before one of them is highlighted again.
        /// </summary>
        private void ResetButtonsBorder()
        {
            _Page.boxContacts.IsVisible = false;
            _Page.boxFiles.IsVisible = false;
            _Page.boxContacts2.Color = (Color)App.Singleton?.Resources["ColorBtnBG"];
            _Page.boxFiles2.Color = (Color)App.Singleton?.Resources["ColorBtnBG"];
        }

        private void ResetButtonsLabel()
        {
            _Page.lblContactsBtn.TextColor = (Color)App.Singleton?.Resources["ColorBtnTxt"];
            _Page.lblFilesBtn.TextColor = (Color)App.Singleton?.Resources["ColorBtnTxt"];

            _Page.lblContactsBtn.FontAttributes = FontAttributes.None;
            _Page.lblFilesBtn.FontAttributes = FontAttributes.None;
        }

        /// <summary>
        /// Builds the send/receive choice with HomeVM as its sender. The send and receive branches
        /// are delegates that run later, when the user picks one.
        /// </summary>
        private async Task OnContacts(object sender)
        {
            if (sender != null) Utilities.PreventButtonClickFor(sender as Button);
            Analytics.TrackEvent("Contacts Button Pressed", Utilities.ErrorInfo());
            ResetButtonsLabel();
            ResetButtonsBorder();
            _Page.boxContacts.IsVisible = true;
            _Page.lblContactsBtn.TextColor = (Color)App.Singleton?.Resources["HighLight"];
            _Page.lblContactsBtn.FontAttributes = FontAttributes.Bold;
            _Page.boxContacts2.Color = (Color)App.Singleton?.Resources["ColorBtnBGDark"];
            var vm = new SendReceiveVM { SenderVM = new HomeVM() };

            vm.EnableBack(true);
            // Goes straight to contact picking when contacts permission is already granted.
            // Otherwise a permission message is set up: back leads to the send/receive choice,
            // next leads to the picker, its action asks for permission and its next condition
            // checks permission again.
            vm.SendAction = () =>
            {
                try
                {
                    var contactUtils = DependencyService.Get<IContactUtils>();

                    Analytics.TrackEvent("Send Contacts Button Pressed", Utilities.ErrorInfo());
                    if (contactUtils.CheckPermissions(0))
                    {

                        GotoViewModel(new PickContactsVM { SenderVM = vm });
                    }
                    else
                    {
                        var permVm = new ActionMessageVM
                        {
                            Icon = "resource://ContactTransfer2.gfx.key.svg",
                            AutoNextCode = Constants.ANDROID_PERM_CONTACTS_REQCODE
                        };
                        permVm.BackViewVM = vm;
                        permVm.NextViewVM = new PickContactsVM { SenderVM = vm };
                        permVm.TitleText = AppRes.v1Permissions;
                        permVm.MessageText = AppRes.v1PleaseAllowthisapptoaccessyourcontactstoproceedwiththetransf;
                        permVm.MessageAction = () => DependencyService.Get<IContactUtils>().GetContactsPermission();
                        permVm.NextCondition = () => DependencyService.Get<IContactUtils>().CheckPermissions(0);
                        GotoViewModel(permVm);
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, Utilities.AddProp(Utilities.ErrorInfo(), "Critical", "true"));
                }
            };
            vm.ReceiveAction = () =>
            {
                try
                {
                    Analytics.TrackEvent("Receive Contacts Button Pressed", Utilities.ErrorInfo());
                    var vmReceive = new ReceiveViaAppVM { SenderVM = vm };
                    // The reference entry is hidden while the fetch runs. The server is called
                    // only when the reference text is not empty, so an empty entry leads to the
                    // same invalid-number message as a failed lookup, and the entry is shown
                    // again.
                    vmReceive.ReceiveAction = async () =>
                    {
                        vmReceive._view.gridRefNum.IsVisible = false;
                        vmReceive.Busy = true;
                        List<ContactVM> contacts = null;
                        if (!string.IsNullOrEmpty(vmReceive._view.txtRefNum.Text))
                        {
                            contacts = await CVDataClient.ReceiveBinary(vmReceive._view.txtRefNum.Text);
                        }
                            
                        vmReceive.Busy = false;
                        if (contacts == null || !contacts.Any())
                        {
                            vmReceive._view.gridRefNum.IsVisible = true;
                            await Utilities.ShowMessageAsync(AppRes.v1InvalidnumberornotacontacttransferMakesurethenumberiscorrect, AppRes.v1Invalidnumber, AppRes.v1Ok);
                        }
                        else
                        {
                            try
                            {
                                // Only the Contact of each received item is saved. The received
                                // count then replaces "{0}" in the confirmation text.
                                DependencyService.Get<IContactUtils>().SaveContacts(contacts.Select(x => x.Contact).ToList());
                                await Application.Current.MainPage.DisplayAlert(AppRes.v1ReceiveContacts,
                                                    AppRes.v1XXXContactswerereceived.Replace("{0}", contacts.Count.ToString()), AppRes.v1Ok);

                                // Integer division groups counts by ten; for example, 37 contacts
                                // give ContactsCategoryBy10 "3".
                                var param = new Dictionary<string, string>
                                {
                                    { "ContactsNo" , contacts.Count.ToString()},
                                    { "ContactsCategoryBy10" , (contacts.Count / 10).ToString() },
                                };
                                //track how many contacts received
                                Analytics.TrackEvent("Received contacts", param);

                                //track the receiving code
                                vmReceive.ViewMeta = vmReceive.ViewMeta + "Received " + contacts.Count + " ref:" + vmReceive._view.txtRefNum.Text + ".";

                                Utilities.TryShowAds();

                                //show rate us first
                                if (Helpers.Utils.SettingsProvider.CollectReviews && await SecureStorage.GetAsync(Constants.SS.Rated.ToString()) != "true")
                                {
                                    Analytics.TrackEvent("Asking Rate App?");
                                    if (await Utilities.ShowQuestionMessageAsync(AppRes.v3DoYouLikeThisApp,
                                                        AppRes.v3UserFeedback, AppRes.v3Yes, AppRes.v3No))
                                    {
                                        Analytics.TrackEvent("Entering Rate App?");
                                        await _Page.Navigation.PushModalAsync(new RateUsVM().GetView());
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure while saving, confirming or asking for a review is
                                // tracked together with the received count.
                                Crashes.TrackError(ex, Utilities.AddProp(Utilities.ErrorInfo(), "contactsCount", contacts.Count.ToString()));
                            }
                        }
                    };
                    // Receiving is gated on the same contacts permission. The permission step's
                    // next target is the receive view model that was already set up, so its
                    // ReceiveAction stays attached.
                    if (DependencyService.Get<IContactUtils>().CheckPermissions(0))
                    {
                        GotoViewModel(vmReceive);

                    }
                    else
                    {
                        var permVm = new ActionMessageVM
                        {
                            Icon = "resource://ContactTransfer2.gfx.key.svg",
                            AutoNextCode = Constants.ANDROID_PERM_CONTACTS_REQCODE
                        };
                        permVm.BackViewVM = vm;
                        permVm.NextViewVM = vmReceive;
                        permVm.TitleText = AppRes.v1Permissions;
                        permVm.MessageText = AppRes.v1PleaseAllowthisapptoaccessyourcontactstoproceedwiththetransf;
                        permVm.MessageAction = () => DependencyService.Get<IContactUtils>().GetContactsPermission();
                        permVm.NextCondition = () => DependencyService.Get<IContactUtils>().CheckPermissions(0);
                        GotoViewModel(permVm);
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, Utilities.ErrorInfo());
                }
            };

            // The send/receive choice is shown right away; both delegates above are only stored on
            // it at this point.
            GotoViewModel(vm);
        }

        private async Task OnFiles(object sender)
        {
            if (sender != null) Utilities.PreventButtonClickFor(sender as Button);
            Analytics.TrackEvent("Files Button Pressed", Utilities.ErrorInfo());
            ResetButtonsLabel();
            ResetButtonsBorder();
            _Page.boxFiles.IsVisible = true;
            _Page.lblFilesBtn.TextColor = (Color)App.Singleton?.Resources["HighLight"];
            _Page.lblFilesBtn.FontAttributes = FontAttributes.Bold;
            _Page.boxFiles2.Color = (Color)App.Singleton?.Resources["ColorBtnBGDark"];

            // The grid is cleared here at once. GotoViewModel clears it again when the next view
            // model is set.
            _gridCurrentView.Children.Clear();
            var vm = new SelectFilesTypeVM { SenderVM = new HomeVM { } };
            vm.EnableBack(true);

            //check for photo access
            if (DependencyService.Get<IPhotoUtils>().CheckPermissions(0))
            {
                GotoViewModel(vm);
            }
            else
            {
                var permVm = new ActionMessageVM
                {
                    Icon = "resource://ContactTransfer2.gfx.key.svg",
                    AutoNextCode = Constants.ANDROID_PERM_STORAGE_REQCODE
                };
                // Unlike the contacts flow, this permission step has no back target.
                permVm.BackViewVM = null;
                permVm.NextViewVM = vm;
                permVm.TitleText = AppRes.v1Permissions;
                permVm.MessageText = AppRes.v1PleaseAllowthisapptoaccessyourphotostoproceedwiththetransfer;
                permVm.MessageAction = () => DependencyService.Get<IPhotoUtils>().GetPhotosPermission();
                permVm.NextCondition = () => DependencyService.Get<IPhotoUtils>().CheckPermissions(0);
                GotoViewModel(permVm);
            }
        }
    

        /// <summary>
        /// The order matters: billing state is refreshed first, and recovery may then set
        /// CurrentJob, which decides whether the welcome view is shown.
        /// </summary>
        private async Task LoadAsync()
        {
            await CVBilling.UpdateState();

            await CheckJobRecovery();

            if (BaseVM.Statics.CurrentJob == null)
            {
                // A zero-second timer whose callback returns false runs exactly once, on the main
                // thread, so GotoViewModel is not called from the background task.
                Device.StartTimer(System.TimeSpan.FromSeconds(0), () =>
                {
                    GotoViewModel(new WelcomeVM());
                    return false;
                });
            }
        }



    }
}
