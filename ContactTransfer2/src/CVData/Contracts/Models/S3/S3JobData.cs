using System;
using System.Collections.Generic;

namespace CVData.Contracts.Models.S3
{
    /// <summary>
    /// A file transfer: the sender's files, kept under Folder in the bucket, and the reference
    /// number (JobRefID) that the receiver enters.
    /// </summary>
    public class S3JobData
    {
        public int JobID { get; set; }
        public string JobRefID { get; set; }
        public DateTime CreationTime { get; set; }
        public long TotalSize { get; set; }
        public string SenderPushToken { get; set; }
        public string SenderDeviceType { get; set; }
        public string Folder { get; set; }
        public List<S3JobFileData> Files { get; set; }
        public int? FileType { get; set; }
        public int Finished { get; set; }
        public int FilesNumber { get; set; }
        public string Meta { get; set; }
    }

    public class S3JobFileData
    {
        public string UID { get; set; }
        public string DeviceFullPath { get; set; }
        public string ServerFulldPath { get; set; }
        public long? Size { get; set; }
        public bool Done { get; set; }
    }
}
