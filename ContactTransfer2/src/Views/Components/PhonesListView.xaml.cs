/*
 * Shows the bound contact's phone numbers as labels in a grid, rebuilding them each time the
 * binding context changes.
 */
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
            // A binding context that is not a ContactVM with a Contact, such as null, shows no phones.
            List<ContactItem> phones = (this.BindingContext as ContactVM)?.Contact?.PhoneNumbers;
            // Clearing first stops labels from an earlier contact staying in the grid.
            gridPhones.Children.Clear();
            if (phones != null) {
                phones.ForEach(x => {
                    Label phone = new Label {
                        Text = x.Phone,
                        TextColor = (Color)App.Singleton?.Resources["ColorFGTxt"]
                    };
                    // Each label goes in column 1, in the row given by its index, so phones[2]
                    // lands in row 2; an item equal to an earlier one shares that earlier row.
                    gridPhones.Children.Add(phone, 1, phones.IndexOf(x));
                });
            }
        }

    }
}
