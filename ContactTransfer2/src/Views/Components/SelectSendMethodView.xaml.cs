/*
 * Displays controls defined in the paired XAML, with their data bindings pointed at the view model
 * handed to the constructor.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ContactTransfer2.Translation;
using ContactTransfer2.ViewModels;
using Microsoft.AppCenter.Analytics;

namespace ContactTransfer2.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectSendMethodView : ContentView, INavBarView
    {
        MainPageVM _mainVM;
        
        public SelectSendMethodView (SelectSendMethodVM selectSendMethodVM)
        {
            InitializeComponent ();
            
            // Set after InitializeComponent has built the XAML elements, so their bindings use
            // this view model as their source.
            BindingContext = selectSendMethodVM;
        }
    }
}
