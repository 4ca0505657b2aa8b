namespace ContactTransfer2.Models
{
    /// <summary>
    /// Sent by the platform when a permission request is answered; Code is the request code.
    /// </summary>
    public class PermissionMSG
    {
        public int Code { get; set; }
    }
}
