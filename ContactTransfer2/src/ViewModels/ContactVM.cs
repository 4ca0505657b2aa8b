/*
 * Wraps a Contact for a selectable list, with Selected set through SetField.
 */
using ContactTransfer2.Models;
using Xamarin.Forms;

namespace ContactTransfer2.ViewModels
{
    public class ContactVM : BaseVM
    {
        public Contact Contact { get; set; }
        bool _Selected;
        public bool Selected { get => _Selected; set => SetField(ref _Selected, value); }
    }
}
