/*
 * Checks a fresh phone's first start: Welcome then Privacy Policy, the settings limit read from
 * the app's static in that phone's own load context, both home buttons enabled, and Contacts
 * leading to the receive button.
 */
using Xunit;

namespace ContactTransfer2.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_ShowsWelcome_LoadsSettings_ThenHomeWithContactsAndFiles()
        {
            using var phone = new PhoneHost();
            phone.Shows("Welcome");
            phone.Shows("Privacy Policy");

            // settings.json of the CVData stand-in sets the limit to 3 (the built-in default is 10).
            Assert.Equal(3, phone.Static("ContactTransfer2.Helpers.Utils.SettingsProvider", "LimitContacts"));
            Assert.DoesNotContain("[btnContacts] (disabled)", phone.Screen);
            Assert.DoesNotContain("[btnFiles] (disabled)", phone.Screen);
            phone.Run("tap btnContacts");
            phone.Shows("[btnReceive]");
        }
    }
}
