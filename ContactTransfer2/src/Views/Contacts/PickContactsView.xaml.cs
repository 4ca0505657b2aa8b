/*
 * Binds the view to the PickContactsVM passed in, tells that model to run OnAppearing when the
 * view is attached to a parent, and forwards list selections to it.
 */
using ContactTransfer2.Helpers;
using ContactTransfer2.Helpers.Converters;
using ContactTransfer2.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ContactTransfer2.Views.Contacts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickContactsView : ContentView, INavBarView
    {
        public PickContactsView(PickContactsVM pickContactsVM)
        {
            InitializeComponent();
            BindingContext = pickContactsVM;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // OnParentSet also fires on detach, so the null check limits OnAppearing to each
            // attach.
            if (Parent != null) ((PickContactsVM)BindingContext).OnAppearing();
        }

        /// <summary>
        /// The cast assumes BindingContext is still the PickContactsVM set in the constructor.
        /// </summary>
        private void LstContacts_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((PickContactsVM)BindingContext).OnItemSelected(e);
        }
    }
}
