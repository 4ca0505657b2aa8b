namespace ContactTransfer2.Models
{
    /// <summary>
    /// A photo or video on the device.
    /// </summary>
    public class File
    {
        public string Path { get; set; }
        public long Size { get; set; }
        public string Type { get; set; }
    }
}
