/*
 * One CVData setting, by name, with its value kept as text.
 */
namespace CVData.Contracts.Models
{
    public class SettingData
    {
        public string SettingID { get; set; }
        public string Value { get; set; }
    }
}
