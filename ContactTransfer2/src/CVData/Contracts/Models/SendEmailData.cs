/*
 * Shapes an e-mail for CVData to send: sender, recipient, subject, body and any attachments. Each
 * attachment carries its file name, its MIME type and its contents as Base64 text.
 */
namespace CVData.Contracts.Models
{
    public class SendEmailData
    {
        public string FromEmail { get; set; }
        public string FromDisplayName { get; set; }
        public string ToEmail { get; set; }
        public string ToDisplayName { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public AttachmentData[] Attachments { get; set; }
    }

    public class AttachmentData
    {
        public string FileName { get; set; }
        public string MIMEType { get; set; }
        public string BodyBase64 { get; set; }
    }
}
