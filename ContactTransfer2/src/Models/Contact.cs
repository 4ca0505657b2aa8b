/*
 * Holds contact data as plain mutable objects with no logic. A Contact groups three name parts
 * with lists of phone and email entries, each entry a value plus a type label. RawPhoneItem and
 * ContactName pair phone or name fields with an ID string.
 */
using System;
using System.Collections.Generic;
using static ContactTransfer2.Helpers.Constants;
using ContactTransfer2.Translation;
using Xamarin.Essentials;

namespace ContactTransfer2.Models
{
    public class Contact
    {
        public string First { get; set; }
        public string Middle { get; set; }
        public string Last { get; set; }
        /// <summary>
        /// No constructor creates this list, so it is null until assigned and callers must check
        /// before adding.
        /// </summary>
        public List<ContactItem> PhoneNumbers { get; set; }
        /// <summary>
        /// Emails is a field, not a property like the others, so property-based data binding will
        /// not see it.
        /// </summary>
        public List<EmailItem> Emails;
    }

    public class ContactItem
    {
        public string Phone { get; set; }
        public string Type { get; set; }
    }


    public class EmailItem
    {
        public string Email { get; set; }
        public string Type { get; set; }
    }

    public class RawPhoneItem
    {
        /// <summary>
        /// ID is a plain string with no format or uniqueness enforced here.
        /// </summary>
        public string ID { get; set; }
        public string Phone { get; set; }
        public string Type { get; set; }
    }

    public class ContactName
    {
        public string ID { get; set; }
        public string First { get; set; }
        public string Middle { get; set; }
        public string Last { get; set; }
    }
}
