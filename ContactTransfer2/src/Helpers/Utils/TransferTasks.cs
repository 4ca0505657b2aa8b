using System.Threading.Tasks;
using CVData.Contracts.Models.S3;

namespace ContactTransfer2.Helpers.Utils
{
    /// <summary>
    /// Bytes done so far of one file of a job.
    /// </summary>
    public class ProgressInfo
    {
        public S3JobFileData File { get; set; }
        public long Size { get; set; }
        public long Processed { get; set; }
    }

    /// <summary>
    /// One upload or download of a job; Done is null when it failed and must be queued again.
    /// </summary>
    public class WorkerTask
    {
        public Task worker { get; set; }
        public bool? Done { get; set; }
        public string Key { get; set; }
    }
}
