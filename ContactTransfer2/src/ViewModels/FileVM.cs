/*
 * Wraps a file record for display. Image and Name are read from File on every access, so File must
 * be set before they are bound.
 */
using ContactTransfer2.Models;
using System.IO;
using Xamarin.Forms;

namespace ContactTransfer2.ViewModels
{

    public class FileVM : BaseVM
    {
        public Models.File File { get; set; }
        bool _Uploaded;
        public bool Uploaded { get => _Uploaded; set => SetField(ref _Uploaded, value); }
        public ImageSource Image { get => ImageSource.FromFile(File.Path); }
        public string Name { get => File.Type; }
    }
}
