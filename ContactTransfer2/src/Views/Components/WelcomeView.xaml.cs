/*
 * Builds a XAML-compiled content view bound to a supplied WelcomeVM.
 */
namespace ContactTransfer2.Views.Components {
    using ContactTransfer2.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomeView : ContentView {

        public WelcomeView(WelcomeVM welcomeVM) {

            this.InitializeComponent();
            // Child elements inherit this context, so their bindings resolve against the view
            // model.
            base.BindingContext = welcomeVM;

        } // end constructor

    } // end class

} // end namespace
