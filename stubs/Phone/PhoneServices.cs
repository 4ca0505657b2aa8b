// The stand-in phone's platform services that the app asks DependencyService for: its address
// book, gallery, photo picker, push token and ads, all kept in the phone's folder.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ContactTransfer2.DepServices;
using ContactTransfer2.Helpers;
using Contact = ContactTransfer2.Models.Contact;
using Newtonsoft.Json;

namespace Phone
{
    class ContactUtils : IContactUtils
    {
        readonly Phone _phone;
        public ContactUtils(Phone phone) { _phone = phone; }

        string Book => _phone.PathOf("contacts.json");

        public bool CheckPermissions(int type) => _phone.HasPermission("contacts");

        public void GetContactsPermission() => _phone.AskPermission("contacts", Constants.ANDROID_PERM_CONTACTS_REQCODE);

        public List<Contact> GetPlatformContacts() =>
            File.Exists(Book) ? JsonConvert.DeserializeObject<List<Contact>>(File.ReadAllText(Book)) : new List<Contact>();

        public void SaveContacts(List<Contact> contacts)
        {
            var book = GetPlatformContacts();
            book.AddRange(contacts);
            File.WriteAllText(Book, JsonConvert.SerializeObject(book, Formatting.Indented));
        }
    }

    class PhotoUtils : IPhotoUtils
    {
        readonly Phone _phone;
        public PhotoUtils(Phone phone) { _phone = phone; }

        public bool CheckPermissions(int type) => _phone.HasPermission("storage");

        public void GetPhotosPermission() => _phone.AskPermission("storage", Constants.ANDROID_PERM_STORAGE_REQCODE);

        public Task<List<ContactTransfer2.Models.File>> GetSelectedPhotos(Constants.FileType fileType) => _phone.PickFiles(fileType);

        public string GetPushToken() => _phone.PushToken;

        public string GetGalleryPath() => _phone.PathOf("Received") + Path.DirectorySeparatorChar;

        // A received file is already in the gallery folder.
        public void SavePhoto(string path, string name)
        {
        }

        public void SaveVideo(string path, string name)
        {
        }

        public void SavePhotoStream(Stream stream, Constants.FileType fileType, string name)
        {
            using (var file = System.IO.File.Create(GetGalleryPath() + name))
                stream.CopyTo(file);
        }

        public void CleanUpTempFiles()
        {
        }
    }

    class AdsService : IAdsService
    {
        readonly Phone _phone;
        public AdsService(Phone phone) { _phone = phone; }

        public void ShowAd() => _phone.ShowAd();
    }
}
