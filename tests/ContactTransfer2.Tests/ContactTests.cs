using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using ContactTransfer2.Helpers.Utils;
using Contact = ContactTransfer2.Models.Contact;
using ContactItem = ContactTransfer2.Models.ContactItem;
using EmailItem = ContactTransfer2.Models.EmailItem;
using CVData.Contracts.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ContactTransfer2.Tests
{
    public class ContactTests
    {
        /// <summary>
        /// One shared client for all tests; stored transfers are fetched from "files/" plus the
        /// reference number.
        /// </summary>
        public static readonly HttpClient CVData = new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("CVDATA_URL") ?? "http://127.0.0.1:5080/") };

        /// <summary>
        /// An address book of five contacts; the picker sorts them Adam, Anna, Bob, Carl, Dora.
        /// </summary>
        internal static void Book(string folder)
        {
            var names = new[] { "Carl", "Anna", "Bob", "Dora", "Adam" };
            // Each number ends in the contact's index in this array, e.g. Adam is index 4, giving
            // "+1 555 0104", and Bob is index 2, giving "+1 555 0102".
            File.WriteAllText(Path.Combine(folder, "contacts.json"), JsonConvert.SerializeObject(names.Select((x, i) => new Contact
            {
                First = x,
                Last = "Test",
                PhoneNumbers = new List<ContactItem> { new ContactItem { Phone = "+1 555 010" + i, Type = "mobile" } },
            })));
        }

        /// <summary>
        /// Contacts, Send, the permission, four contacts picked, Next, the limitation screen, Next.
        /// </summary>
        internal static void PickFourAndGoToSendMethod(PhoneHost phone)
        {
            phone.Run("tap CONTACTS", "tap SEND");
            phone.Shows("Please allow this app to access your contacts");
            phone.Run("tap Next", "answer Allow");
            phone.Shows("0: <empty-circle> Adam +1 555 0104");
            // Rows 0 to 3 in sorted order are Adam, Anna, Bob and Carl; four is one over the free
            // limit of 3, so the limitation screen appears before Next leads on.
            phone.Run("pick 0", "pick 1", "pick 2", "pick 3", "tap Next");
            phone.Shows("Maximum of 3 contacts per transfer");
            phone.Run("tap Next");
            phone.Shows("SEND VIA EMAIL");
        }

        internal static string SendViaApp(PhoneHost phone)
        {
            PickFourAndGoToSendMethod(phone);
            phone.Run("tap SEND VIA APP");
            // Only three of the four picked contacts go out: the free limit drops Carl.
            phone.Shows("Contacts Selected:\n3");
            phone.Run("tap SEND");
            phone.Shows("Reference Number:\n");
            // Reads the six-digit reference shown after the send; receivers and the server lookup
            // use it.
            return Regex.Match(phone.Screen, @"Reference Number:\n(\d{6})").Groups[1].Value;
        }

        [Fact]
        public void SendContactsByReference_AFreeUserSendsAtMostLimitContacts()
        {
            using var phone = new PhoneHost(prepare: Book);
            var reference = SendViaApp(phone);

            // The server keeps the transfer as zipped JSON in File; unzipped, it is an array whose
            // entries each hold a Contact.
            var stored = JsonConvert.DeserializeObject<BinaryFiletransferData>(CVData.GetStringAsync("files/" + reference).Result);
            var sent = JArray.Parse(Zipper.Unzip(stored.File));
            // The first three in sorted order are stored; Carl, the fourth pick, is not.
            Assert.Equal(new[] { "Adam", "Anna", "Bob" }, sent.Select(x => (string)x["Contact"]["First"]));
        }

        [Fact]
        public void SendContactsByEmail_WritesTheVCards_AndRefusesAnEmptyAddress()
        {
            using var phone = new PhoneHost(prepare: Book);
            PickFourAndGoToSendMethod(phone);
            phone.Run("tap SEND VIA EMAIL", "tap SEND");
            // An empty address is caught by the app before anything is sent.
            phone.Shows("ALERT Email cannot be empty!");
            phone.Run("answer Ok");
            // The mail service refuses an address that is not one, and the app says no success.
            phone.Run("type txtEmail friend", "tap SEND");
            Assert.DoesNotContain("Sent to email", phone.Screen);

            // A unique address, so the outbox search below can only match this test's message.
            var address = Guid.NewGuid().ToString("N") + "@example.org";
            phone.Run("type txtEmail " + address, "tap SEND");
            phone.Shows("4 Contacts Sent to email");
            // The app does not wait for the server, so the message may land just after the alert.
            var outbox = Environment.GetEnvironmentVariable("CVDATA_OUTBOX");
            // Polls up to about 10 seconds for the outbox folder and a file naming the address.
            for (int i = 0; i < 100 && !(Directory.Exists(outbox) && Directory.GetFiles(outbox, "*" + address + "*").Any()); i++)
                System.Threading.Thread.Sleep(100);
            // Single fails if the address matched no file or more than one.
            var message = File.ReadAllText(Directory.GetFiles(outbox, "*" + address + "*").Single());
            Assert.Contains("--- Attachment: Contacts.vcf", message);
            // Email carries all four picked contacts, unlike the in-app send, which stops at
            // three.
            Assert.Equal(4, Regex.Matches(message, "BEGIN:VCARD").Count);
            Assert.Contains("FN:Bob Test", message);
        }

        [Fact]
        public void ReceiveContacts_AddsThemToTheAddressBook_AndRejectsEmptyOrUnknownNumbers()
        {
            string reference;
            // The sender is closed once the reference exists; the transfer stays on the server.
            using (var sender = new PhoneHost(prepare: Book))
                reference = SendViaApp(sender);

            using var phone = new PhoneHost();
            // A fresh phone with no address book; RECEIVE with no reference gives "Invalid
            // number", and so does the unknown reference 000000.
            phone.Run("tap CONTACTS", "tap RECEIVE", "tap Next", "answer Allow", "tap RECEIVE");
            phone.Shows("ALERT Invalid number");
            phone.Run("answer Ok", "type txtRefNum 000000", "tap RECEIVE");
            phone.Shows("ALERT Invalid number");
            phone.Run("answer Ok");
            // After the alert the reference field is still shown, so the user can try again.
            phone.Shows("[entry txtRefNum");

            phone.Run("type txtRefNum " + reference, "tap RECEIVE");
            phone.Shows("ALERT Receive Contacts: 3 Contacts were received");
            var book = JsonConvert.DeserializeObject<List<Contact>>(phone.FileText("contacts.json"));
            // The new book holds exactly the three received contacts, in sent order, as the phone
            // started with none.
            Assert.Equal(new[] { "Adam", "Anna", "Bob" }, book.Select(x => x.First));
            Assert.Equal("+1 555 0104", book[0].PhoneNumbers.Single().Phone);
        }

        [Fact]
        public void PickContacts_GroupsByFirstLetter_SelectAllClear_AndNextOnlyWithASelection()
        {
            using var phone = new PhoneHost(prepare: folder =>
            {
                Book(folder);
                // Writing "contacts" to the permissions file grants the permission ahead, so SEND
                // goes straight to the picker without the request screen.
                File.WriteAllText(Path.Combine(folder, "permissions"), "contacts\n");
            });
            phone.Run("tap CONTACTS", "tap SEND");
            // Rows are grouped under first-letter headers and indented, with the indexes pick
            // uses.
            phone.Shows("-- A\n  0: <empty-circle> Adam +1 555 0104");
            Assert.Contains("  1: <empty-circle> Anna +1 555 0101", phone.Screen);
            Assert.Contains("-- B\n  2: <empty-circle> Bob +1 555 0102", phone.Screen);
            // Next is hidden until at least one contact is picked.
            Assert.DoesNotContain("Next", phone.Screen);

            phone.Run("tap SELECT ALL");
            // Select all checks every row, down to Dora at index 4.
            phone.Shows("4: <checked> Dora +1 555 0103");
            phone.Shows("[btnNext]");
            phone.Run("tap CLEAR SELECTION");
            phone.Shows("4: <empty-circle> Dora +1 555 0103");
            Assert.DoesNotContain("<checked>", phone.Screen);

            // A picked contact stays picked when the user goes back and comes again.
            phone.Run("pick 2", "tap Back", "tap SEND");
            phone.Shows("2: <checked> Bob +1 555 0102");
            // Picking a picked row again unpicks it.
            phone.Run("pick 2");
            phone.Shows("2: <empty-circle> Bob +1 555 0102");
        }

        [Fact]
        public void PhonesList_ShowsNothingWhenItsBindingContextIsCleared()
        {
            // The view is built with no phone, and its context is cleared after being set.
            var view = new ContactTransfer2.Views.Components.PhonesListView { BindingContext = new ContactTransfer2.ViewModels.ContactVM { Contact = new Contact { First = "Anna" } } };
            view.BindingContext = null;
            Assert.Empty(((Xamarin.Forms.Grid)view.Content).Children);
        }

        [Fact]
        public void VCards_HoldNamesNumbersAndEmails()
        {
            var vcards = Utilities.GetVcards(new List<Contact>
            {
                new Contact { First = "Anna", Middle = "M", Last = "Smith", PhoneNumbers = new List<ContactItem> { new ContactItem { Phone = "+1 555", Type = "work" } }, Emails = new List<EmailItem> { new EmailItem { Email = "a@example.org", Type = "home" } } },
                new Contact { First = "Bob" },
            });
            // Each card uses CRLF lines and VERSION 3.0; N is Last;First;Middle followed by two
            // empty parts, FN joins the names present with spaces, so Bob alone gives "N:;Bob;;;"
            // and "FN:Bob", and a contact without numbers or emails gets no TEL or EMAIL lines.
            Assert.Equal("BEGIN:VCARD\r\nVERSION:3.0\r\nN:Smith;Anna;M;;\r\nFN:Anna M Smith\r\nTEL;TYPE=work:+1 555\r\nEMAIL;TYPE=home:a@example.org\r\nEND:VCARD\r\n"
                + "BEGIN:VCARD\r\nVERSION:3.0\r\nN:;Bob;;;\r\nFN:Bob\r\nEND:VCARD\r\n", vcards);
        }

        [Fact]
        public void Zipper_RestoresWhatItZipped()
        {
            // Non-ASCII letters check the text round-trips exactly, and the 10000-character run of
            // x makes the zipped form shorter than the text.
            var text = JsonConvert.SerializeObject(new[] { "Zoë", "Ñandú", new string('x', 10000) });
            var zipped = Zipper.Zip(text);
            Assert.True(zipped.Length < text.Length);
            Assert.Equal(text, Zipper.Unzip(zipped));
        }
    }
}
