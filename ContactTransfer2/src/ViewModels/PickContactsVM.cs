/*
 * Drives the contact picking step. It loads the device's contacts once into shared static state
 * and shows them in a list view, grouped by first letter. The user can toggle single rows or
 * select and clear all. After each change, Next is enabled only while some contact in
 * Statics.ContactsList is selected. CreateView must run before OnAppearing or any command, because
 * those use the list view it captures. OnNext checks the unlock purchases and then goes to the
 * send-method step directly, through CatVM, or through LimitationVM.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using ContactTransfer2.DepServices;
using ContactTransfer2.Helpers;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Models;
using ContactTransfer2.Translation;
using ContactTransfer2.Views.Contacts;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ContactTransfer2.ViewModels
{
    public class PickContactsVM : ViewBaseVM, IBaseVM
    {
        /// <summary>
        /// List view taken from the created view in CreateView. It is null until then, and every
        /// method that rebinds the list or clears selection uses it.
        /// </summary>
        ListView _LstContacts = null;
        PickContactsView _view = null;
        MainPageVM _mainVM = null;

        public ObservableCollection<Grouping<string, ContactVM>> contacts { get; set; }
        public IAsyncCommand<Button> SelectAllCmd { get; set; }
        public IAsyncCommand<Button> ClearSelectionCmd { get; set; }
        public PickContactsVM()
        {
            SelectAllCmd = new AsyncCommand<Button>(SelectAll);
            ClearSelectionCmd = new AsyncCommand<Button>(ClearSelection);
        }

        /// <summary>
        /// Clears every Selected flag in Statics.ContactsList, then reassigns ItemsSource so the
        /// list rebinds and shows the new check states. The button is blocked for 1000 ms so
        /// repeated taps are not handled.
        /// </summary>
        async private Task ClearSelection(object sender)
        {

            if (sender != null)
                Utilities.PreventButtonClickFor((Button)sender, 1000);
            Statics.ContactsList.ForEach(x => x.Selected = false);

            _LstContacts.ItemsSource = Statics.Contacts;
            _mainVM._Page.MainNav.EnableNext(Statics.ContactsList.Any(x => (x.Selected)));
        }
        /// <summary>
        /// Same steps as ClearSelection but sets every flag to true, so Next is enabled whenever
        /// the list holds at least one contact.
        /// </summary>
        async private Task SelectAll(object sender)
        {
            if (sender != null)
                Utilities.PreventButtonClickFor((Button)sender, 1000);

            Statics.ContactsList.ForEach(x => x.Selected = true);

            _LstContacts.ItemsSource = Statics.Contacts;
            _mainVM._Page.MainNav.EnableNext(Statics.ContactsList.Any(x => (x.Selected)));
        }

        public void OnAppearing()
        {
            // Contacts are read from the platform only on the first visit. Later visits reuse
            // Statics.Contacts, which keeps earlier selections.
            if (Statics.Contacts != null)
                contacts = Statics.Contacts;
            else
            {
                contacts = GetAllContactsGrouped();
                Statics.Contacts = contacts;
            }

            _LstContacts.ItemsSource = contacts;
        }

        /// <summary>
        /// Drops contacts whose First is null or empty and wraps each remaining one as an
        /// unselected ContactVM. It then sorts by First and groups by its first character. GroupBy
        /// keeps the sorted order of first appearance, and keys are case-sensitive. For First
        /// values "Bob", "anna" and "Al", the default culture sort gives Al, anna, Bob, and the
        /// groups are "A", "a", "B".
        /// </summary>
        private ObservableCollection<Grouping<string, ContactVM>> GetAllContactsGrouped()
        {
            return new ObservableCollection<Grouping<string, ContactVM>>(
                DependencyService.Get<IContactUtils>().GetPlatformContacts()
                .Where(x => !string.IsNullOrEmpty(x.First))
                .Select(x => new ContactVM
                {
                    Contact = x,
                    Selected = false
                })
                .ToList()
                .OrderBy(c => c.Contact.First)
                .GroupBy(c => c?.Contact.First[0].ToString() ?? "")
                .Select(theGroup => new Grouping<string, ContactVM>(theGroup.Key, theGroup)));
        }

        public void OnItemSelected(SelectedItemChangedEventArgs e)
        {

            // Setting SelectedItem to null below raises this event again with a null item, which
            // this check ignores. Clearing it lets the same row be tapped again to toggle it back.
            if (e.SelectedItem != null)
            {
                var c = (ContactVM)e.SelectedItem;
                c.Selected = !c.Selected;
                _LstContacts.SelectedItem = null;
                _mainVM._Page.MainNav.EnableNext(Statics.ContactsList.Any(x => (x.Selected)));
            }
        }

        async public void OnNext(MainPageVM mainVM)
        {
            var vm = new SelectSendMethodVM() { SenderVM = this };

            // The contacts-only purchase is checked first, then the all-features one; either one
            // unlocks.
            bool unlocked = await CVBilling.IsUnlocked(Constants.ProductID.unlockunlimitedcontacts.ToString());
            if (!unlocked)
                unlocked = await CVBilling.IsUnlocked(Constants.ProductID.unlockunlimitedall.ToString());


            if (unlocked)
            {
                // CalledToReview2 is only awaited when the setting is on, because && stops early.
                // CatVM, carrying vm as its Target, is shown first only when the setting is on,
                // that call returns false, and WasFree is set.
                bool willCatForContacts = Helpers.Utils.SettingsProvider.ShowCatForContacts;
                willCatForContacts = willCatForContacts && !await CVBilling.CalledToReview2();
                if (willCatForContacts && SettingsProvider.WasFree)
                    mainVM.GotoViewModel(new CatVM() { Target = vm, SenderVM = this });
                else
                    mainVM.GotoViewModel(vm);

            }
            else
            {
                // Without a purchase the limitation screen is shown, with the send-method step as
                // its NextPage.
                LimitationVM v = new LimitationVM() { NextPage = vm, SenderVM = this };
                mainVM.GotoViewModel(v);
            }
        }
        public void OnBack(MainPageVM mainVM)
        {
            mainVM.GotoViewModel(SenderVM);
        }
        /// <summary>
        /// Sets Next from the current selection, so a returning user with earlier picks can
        /// continue. It also records the view name and start time on the base class.
        /// </summary>
        public void OnInit(MainPageVM mainVM)
        {
            mainVM._Page.MainNav.EnableNext(Statics.ContactsList.Any(x => (x.Selected)));
            mainVM._Page.MainNav.EnableBack(true);
            _mainVM = mainVM;
            ViewName = "PickContacts";
            ViewMeta = "";
            StartTime = DateTime.Now;
        }
        public View CreateView()
        {
            _view = new PickContactsView(this);
            _LstContacts = _view.lstContacts;
            return _view;
        }
    }
}
