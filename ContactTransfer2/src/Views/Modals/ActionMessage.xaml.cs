/*
 * Builds the modal page's compiled XAML layout, then binds it to a fresh view model whose icon
 * points at an embedded SVG resource.
 */
using ContactTransfer2.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ContactTransfer2.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionMessage : ContentPage
    {
        public ActionMessage()
        {
            InitializeComponent();
            // Set after InitializeComponent, so the XAML bindings resolve against this view model.
            BindingContext = new ActionMessageVM() { Icon = @"resource://ContactTransfer2.gfx.key.svg"};
        }
    }
}
