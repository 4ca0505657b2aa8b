/*
 * Drives a one-screen message step in a flow hosted by MainPageVM. OnInit applies the button
 * flags, stores the host and subscribes to permission messages. OnNext may first ask whether the
 * user likes the app and open a rating modal. It then moves to NextViewVM unless NextCondition
 * exists and returns false, in which case MessageAction runs instead. ViewBaseVM supplies the
 * timing and analytics fields that each such screen fills in.
 */
using ContactTransfer2.Helpers;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Translation;
using ContactTransfer2.ViewModels.Modals;
using ContactTransfer2.Views;
using ContactTransfer2.Views.Components;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ContactTransfer2.ViewModels
{
    public class ActionMessageVM : ViewBaseVM, IBaseVM
    {
        /// <summary>
        /// When set, this is checked on Next; false keeps the user on this screen and runs
        /// MessageAction instead of moving on.
        /// </summary>
        public Func<bool> NextCondition { get; set; }
        public Action MessageAction { get; set; }
        public int? AutoNextCode { get; set; }
        public string Icon { get; set; }
        public bool TryRate { get; set; }
        string _TitleText;
        public string TitleText { get => _TitleText; set => SetField(ref _TitleText, value); }
        string _MessageText;
        public string MessageText { get => _MessageText; set => SetField(ref _MessageText, value); }

        public IBaseVM NextViewVM { get; set; }
        public IBaseVM BackViewVM { get; set; }

        public async void OnNext(MainPageVM mainVM)
        {

            // The prompt shows only when this screen asks for it, reviews are enabled, and the
            // stored Rated value is not exactly "true", so a missing key counts as not rated.
            if (TryRate && SettingsProvider.CollectReviews && await SecureStorage.GetAsync(Constants.SS.Rated.ToString()) != "true")
            {
                if (await Utilities.ShowQuestionMessageAsync(AppRes.v3DoYouLikeThisApp, AppRes.v3UserFeedback, AppRes.v3Yes, AppRes.v3No))
                {
                    // This uses the host saved in OnInit rather than the mainVM argument, so
                    // OnInit must have run before this branch is reached.
                    await _mainVM._Page.Navigation.PushModalAsync(new RateUsVM().GetView());
                }

            }


            // Without a condition, Next always moves on; with a condition that returns false and
            // no MessageAction, pressing Next does nothing.
            if (NextCondition != null)
            {
                if (NextCondition())
                {
                    mainVM.GotoViewModel(NextViewVM);
                }
                else if (MessageAction != null)
                {
                    MessageAction();
                }
            }
            else mainVM.GotoViewModel(NextViewVM);

        }

        
        public void OnBack(MainPageVM mainVM)
        {
            if (BackViewVM != null) mainVM.GotoViewModel(BackViewVM);
        }

        public bool NextBtnEnabled { get; set; } = true;
        public bool BackBtnEnabled { get; set; } = true;

        public void OnInit(MainPageVM mainVM)
        {

            // Each time the screen is entered, its own button flags are applied to the host's
            // navigation bar.
            mainVM._Page.MainNav.EnableNext(NextBtnEnabled);
            mainVM._Page.MainNav.EnableBack(BackBtnEnabled);
            _mainVM = mainVM;
            // A permission message whose code equals AutoNextCode advances as if Next were
            // pressed; a null AutoNextCode never matches. A screen that was left stops listening.
            MessagingCenter.Subscribe(this, Constants.MSGS.PermissionGranted.ToString(), new Action<Models.PermissionMSG>((Models.PermissionMSG sender) =>
            {
                if (_mainVM.CurrentViewVM != this)
                    MessagingCenter.Unsubscribe<Models.PermissionMSG>(this, Constants.MSGS.PermissionGranted.ToString());
                else if (AutoNextCode != null && sender.Code == AutoNextCode)
                {
                    OnNext(_mainVM);
                }
            }));


            ViewName = "ActionMessage";
            // The title becomes the meta value that DoAnalyze stores with the time spent on this
            // screen.
            ViewMeta = TitleText;
            StartTime = DateTime.Now;
            Analytics.TrackEvent("Entered message", Utilities.AddProp(Utilities.AddProp(Utilities.ErrorInfo(), "Message", MessageText), "Title", TitleText));
        }

        MainPageVM _mainVM;
        ActionMessageView _view;
        public View CreateView()
        {
            _view = new ActionMessageView(this);
            return _view;
        }
    }

    /// <summary>
    /// Base for flow screens: StartTime and ViewMeta are set when a screen is entered and feed
    /// DoAnalyze, which appends one UserAction per call.
    /// </summary>
    public class ViewBaseVM : BaseVM
    {
        public IBaseVM SenderVM { get; set; }
        protected string ViewName { get; set; } = "Base";
        public string ViewMeta { get; set; } = "";
        protected DateTime StartTime { get; set; } = DateTime.Now;
        bool _Busy;
        public bool Busy { get => _Busy; set => SetField(ref _Busy, value); }

        public void DoAnalyze()
        {
            // Seconds since StartTime, truncated toward zero, so a 90.7 second visit is recorded
            // as 90.
            Statics.UserActions.Add(new Models.UserAction() { Page = ViewName, Seconds = (int)DateTime.Now.Subtract(StartTime).TotalSeconds, Meta = ViewMeta });
        }

    }
}
