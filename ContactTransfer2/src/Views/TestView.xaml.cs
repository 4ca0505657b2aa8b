/*
 * Content page whose constructor loads its compiled XAML layout; the layout's upload button is
 * wired to the click handler below.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ContactTransfer2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestView : ContentPage
    {
        public TestView()
        {
            InitializeComponent();
        }

        void BtnUpload_Clicked(object sender, EventArgs e)
        {

        }
    }
}
