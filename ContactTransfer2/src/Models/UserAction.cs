namespace ContactTransfer2.Models
{
    /// <summary>
    /// Time spent on one screen.
    /// </summary>
    public class UserAction
    {
        public string Page { get; set; }
        public int Seconds { get; set; }
        public string Meta { get; set; }
    }
}
