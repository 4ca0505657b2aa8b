using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ContactTransfer2.Models;
using ContactTransfer2.ViewModels;

namespace ContactTransfer2.Views.Components {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhonesListView : ContentView {

        public PhonesListView() {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            // Assumes a ContactVM with a Contact; any other binding context throws.
            List<ContactItem> phones = ((ContactVM)this.BindingContext).Contact.PhoneNumbers;
            gridPhones.Children.Clear();
            if (phones != null) {
                phones.ForEach(x => {
                    Label phone = new Label {
                        Text = x.Phone,
                        TextColor = (Color)App.Singleton?.Resources["ColorFGTxt"]
                    };
                    // Row is the item's first index in the list, so a repeated item shares its
                    // earlier row.
                    gridPhones.Children.Add(phone, 1, phones.IndexOf(x));
                });
            }
        }

    }
}
