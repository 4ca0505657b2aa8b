/*
 * Carries one stored file's bytes, name and time added between the app and CVData.
 */
using System;

namespace CVData.Contracts.Models
{
    public class BinaryFiletransferData
    {
        public byte[] File { get; set; }
        public string FileName { get; set; }
        public DateTime TimeAdded { get; set; }
    }
}
