using System.Collections.Generic;
using ContactTransfer2.Models;

namespace ContactTransfer2.DepServices
{
    /// <summary>
    /// The platform's address book.
    /// </summary>
    public interface IContactUtils
    {
        bool CheckPermissions(int type);
        /// <summary>
        /// Asks the user; the answer arrives as a PermissionMSG with the contacts request code.
        /// </summary>
        void GetContactsPermission();
        List<Contact> GetPlatformContacts();
        void SaveContacts(List<Contact> contacts);
    }
}
