/*
 * Uploads a job's files to an S3 bucket, or polls a job's S3 folder and downloads each new object
 * into the device gallery. Both directions share the same static state: the Tasks list,
 * ProgressDictionary, the byte totals and one S3 client. UploadJob or ReceiveJob resets that state
 * and starts a 10-second Device timer. Each tick runs one scheduling pass (TrySendFiles or
 * TryReceive), which drops failed tasks, counts finished ones, starts new transfers up to
 * Constants.MaxActiveTransferTasks, and sends a MessagingCenter message when the job completes.
 * Halt clears the state and sets a flag that stops the timer on its next tick.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CognitoIdentity;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using ContactTransfer2.Helpers.Extensions;
using ContactTransfer2.DepServices;
using ContactTransfer2.ViewModels;
using CVData.Contracts.Models.S3;
using Humanizer;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using System.Threading;

namespace ContactTransfer2.Helpers.Utils
{
    /// <summary>
    /// Upload and receive use the same static fields, so starting either kind of job resets the
    /// state left by the other.
    /// </summary>
    public static class AmazonS3Utils
    {

        /// <summary>
        /// Holds one WorkerTask per object key. Done is false while the transfer runs, true after
        /// success and null after a failure; null entries are removed on the next pass so their key
        /// can be picked again.
        /// </summary>
        private static List<WorkerTask> Tasks = new List<WorkerTask>();
        /// <summary>
        /// Keyed by local file path: DeviceFullPath for uploads and the save path for receives. The
        /// progress handlers index it with the path the SDK reports, and the indexer throws if that
        /// path is not a key.
        /// </summary>
        public static Dictionary<string, ProgressInfo> ProgressDictionary = new Dictionary<string, ProgressInfo>();
        /// <summary>
        /// Sum of the job files' sizes, where a missing size counts as zero.
        /// </summary>
        public static long TotalBytesToProcess = 0;
        public static long TotalBytesProcessed = 0;
        /// <summary>
        /// Ends the timer, because each tick returns !_done.
        /// </summary>
        static bool _done = false;
        /// <summary>
        /// Created lazily by TrySendFiles or Receive and disposed when a job finishes or receiving
        /// gives up.
        /// </summary>
        private static AmazonS3Client sharedS3Client = null;
        /// <summary>
        /// Counts consecutive receive polls in which the listing did not grow past lastCount.
        /// </summary>
        private static int noFileCounter = 0;
        private static int lastCount = 0;
        private static string GalleryPath;
        /// <summary>
        /// The number of done tasks TryReceive waits for. ReceiveJob sets it and Halt zeroes it.
        /// </summary>
        public static int RemainingFiles = 0;
        /// <summary>
        /// Set by Halt and consumed by the next timer tick, which then stops the timer.
        /// </summary>
        private static bool _Halt = false;
        /// <summary>
        /// Builds new Cognito credentials on every call, for the configured identity pool in the
        /// us-west-2 region that every client here uses.
        /// </summary>
        public static CognitoAWSCredentials Credentials()
        {
            return new CognitoAWSCredentials(
                    Constants.AWSIdentityPoolID,
                    Amazon.RegionEndpoint.USWest2
            );
        }
        /// <summary>
        /// Collects every object whose key starts with folder + "/", following truncated pages
        /// until the last one. It uses its own client, disposed before returning.
        /// </summary>
        public static async Task<List<S3Object>> GetFilesListAsync(string folder)
        {
            using (var s3Client = new AmazonS3Client(Credentials(), Amazon.RegionEndpoint.USWest2))
            {
                var request = new ListObjectsRequest()
                {
                    Prefix = $"{ folder}/",
                    BucketName = Constants.BucketName
                };
                var result = await s3Client.ListObjectsAsync(request);
                var objects = result.S3Objects;
                // ListObjects returns one page of keys at a time; each next page starts after the
                // last key listed.
                while (result.IsTruncated)
                {
                    // When NextMarker is absent, the last key gathered so far is used as the
                    // marker, which is the last key of the page just read.
                    request.Marker = result.NextMarker ?? objects.Last().Key;
                    result = await s3Client.ListObjectsAsync(request);
                    objects.AddRange(result.S3Objects);
                }
                return objects;
            }
        }

        /// <summary>
        /// Aborts all multipart uploads in the whole bucket that were started more than seven days
        /// ago, not only those of the current job. Errors are reported to Crashes and logged but
        /// not rethrown.
        /// </summary>
        public static async Task CancelUploadAsync()
        {
            try
            {
                using (var s3Client = new AmazonS3Client(Credentials(), Amazon.RegionEndpoint.USWest2))
                using (var transferUtility = new TransferUtility(s3Client))
                {
                    await transferUtility.AbortMultipartUploadsAsync(Constants.BucketName, DateTime.Now.AddDays(-7));
                }
            }
            catch (AmazonS3Exception e)
            {
                Crashes.TrackError(e, Utilities.ErrorInfo());
                Console.WriteLine("Error encountered on server. Message:'{0}' when writing an object", e.Message);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, Utilities.ErrorInfo());
                Console.WriteLine("Unknown encountered on server. Message:'{0}' when writing an object", e.Message);
            }
        }

        /// <summary>
        /// Declared async void, so a caller cannot await it or observe its exceptions. It resets
        /// the shared state, records the sizes and marks every file not uploaded, sends the first
        /// batch at once, then schedules a pass every 10 s.
        /// </summary>
        public static async void UploadJob()
        {
            // The stored job id carries an "S" prefix. In test mode nothing is stored.
            if (!Constants.TestMode)
            {
                /**
                 * Set the last job in process 
                 */

                await Xamarin.Essentials.SecureStorage.SetAsync(Constants.SS.CurrentJobID.ToString(), $"S{BaseVM.Statics.CurrentJob.JobID}");
            }
            _Halt = false;
            _done = false;
            ProgressDictionary.Clear();
            Tasks.Clear();
            TotalBytesToProcess = 0;
            TotalBytesProcessed = 0;
            BaseVM.Statics.NoOfFilesUploaded = 0;
            Utilities.Log($"Starting jon {BaseVM.Statics.CurrentJob.JobID} folder {BaseVM.Statics.CurrentJob.Folder}");

            // Example: three files of 100 bytes, 200 bytes and unknown size give
            // TotalBytesToProcess = 300. Paths must be unique, because Add throws on a repeated
            // DeviceFullPath.
            BaseVM.Statics.CurrentJob.Files.Select(x =>
                new ProgressInfo()
                {
                    File = x,
                    Size = x.Size.GetValueOrDefault(),
                    Processed = 0
                }).ToList().ForEach(x =>
                {
                    ProgressDictionary.Add(x.File.DeviceFullPath, x);
                    TotalBytesToProcess += x.Size;
                });
            // TrySendFiles picks files from this list. Clearing Uploaded lets NoOfFilesUploaded be
            // recounted from zero.
            BaseVM.Statics.Files.ToList().ForEach(x =>
            {
                x.Uploaded = false;
            });

            // Starts the first batch right away instead of after the first 10-second wait.
            TrySendFiles();
            Utilities.Log("starting timer");
            // Returning false from the callback stops the timer. The transfer pass itself runs off
            // the timer through Task.Run.
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                // A Halt is acted on at the next tick, up to 10 s after it was requested.
                if (_Halt)
                {
                    Utilities.Log("Halting...");
                    _Halt = false;
                    _done = true;
                    return false;
                }
                if (!_done)
                {
                    Task.Run(async () =>
                    {
                        Utilities.Log("timer tick");
                        // Checked again because _done may have changed between queueing this work
                        // and running it.
                        if (!_done)
                        {
                            TrySendFiles();
                        }

                    });
                }
                Utilities.Log($"_done = {_done}");
                return !_done;
            });

        }

        /// <summary>
        /// Runs one upload pass. It completes the job when the done count equals the job's file
        /// count. Otherwise it starts uploads for files that have no task yet. Example: with a
        /// limit of 4 and 5 tasks of which 3 are done, 2 are active, so at most 2 new uploads
        /// start.
        /// </summary>
        private static void TrySendFiles()
        {
            // Dropping failed tasks (Done == null) lets the selection below pick their files
            // again, which is how failed uploads are retried.
            Tasks.Where(x => !x.Done.HasValue).ToList().ForEach(x => { Tasks.Remove(x); });
            var done = Tasks.Where(x => x.Done == true).Count();

            var activeTasksNo = Tasks.Count - done;
            Utilities.Log($"Sending File Tasks={Tasks.Count} done={done} BaseVM.Statics.CurrentJob.Files.Count={BaseVM.Statics.CurrentJob.Files.Count}");

            var job = BaseVM.Statics.CurrentJob;
            // Each file goes to the server path of its job file, which no other file of the job has.
            string KeyOf(FileVM file) => job.Files.First(x => x.DeviceFullPath == file.File.Path).ServerFulldPath;
            // Finishing requires exactly one successful task per job file.
            if (done == BaseVM.Statics.CurrentJob.Files.Count)
            {
                _done = true;
                if (sharedS3Client != null)
                {
                    sharedS3Client.Dispose();
                    sharedS3Client = null;
                }

                Utilities.Log("Done Uploading...");
                MessagingCenter.Send(BaseVM.Statics.CurrentJob, Constants.MSGS.UploadFinished.ToString());
                return;
            }

            // One client is reused by every upload until the job finishes.
            if (sharedS3Client == null)
                sharedS3Client = new AmazonS3Client(Credentials(), Amazon.RegionEndpoint.USWest2);
            {
                // Skips files whose key already has a running or finished task. KeyOf throws, as
                // First does, when no job file has the same DeviceFullPath.
                var newTasks = BaseVM.Statics.Files.Where(x =>
                                 !Tasks.Any(y => y.Key == KeyOf(x)))
                             .Take(Constants.MaxActiveTransferTasks - activeTasksNo)
                             .Select(p =>
                {
                    // The delegate is async, so this Task completes at its first await. Upload
                    // completion is tracked only through the WorkerTask's Done flag.
                    var task = new Task(async () =>
                    {
                        Utilities.Log($"task to send {p.File.Path} size {p.File.Size} starting");
                        try
                        {
                            using (var fileTransferUtility = new TransferUtility(sharedS3Client))
                            {
                                var req = new TransferUtilityUploadRequest()
                                {
                                    FilePath = p.File.Path,
                                    Key = KeyOf(p),
                                    BucketName = Constants.BucketName,
                                };
                                // The event's FilePath is p.File.Path, which equals the job file's
                                // DeviceFullPath and so matches a ProgressDictionary key.
                                req.UploadProgressEvent +=
                                        new EventHandler<UploadProgressArgs>
                                        (Req_UploadProgressEvent);

                                await fileTransferUtility.UploadAsync(req).ConfigureAwait(false);
                                p.Uploaded = true;
                                Utilities.Log($"task to send {p.File.Path} size {p.File.Size} Finished successfully");

                                // The entry is found by key because the WorkerTask is not captured
                                // here; after a Halt it may be gone.
                                var t = Tasks.FirstOrDefault(x => x.Key == req.Key);
                                if (t != null) t.Done = true;

                                // Recounted from the Uploaded flags rather than incremented, so
                                // the value matches however many uploads finish at once.
                                BaseVM.Statics.NoOfFilesUploaded = BaseVM.Statics.Files.Where(x => x.Uploaded).Count();

                            }
                        }
                        catch (Exception e)
                        {
                            Utilities.Log("Exception in task: " + e.ToString());
                            // Setting Done to null marks the failure; the next pass removes the
                            // entry and queues the file again.
                            var t = Tasks.FirstOrDefault(x => x.Key == KeyOf(p));
                            Utilities.Log("File " + Path.GetFileName(p.File.Path) + " failed need to requeue");
                            if (t != null) t.Done = null;
                        }

                    });
                    Utilities.Log($"starting {p.File.Path}");
                    // Added with Done = false. It is not started here.
                    return new WorkerTask
                    {
                        worker = task,
                        Done = false,
                        Key = KeyOf(p)
                    };
                }).ToList();
                Utilities.Log($"{newTasks.Count} tasks were added");
                Tasks.AddRange(newTasks);
                // Started once they are in Tasks, so a task that ends at once still finds its entry.
                newTasks.ForEach(x => x.worker.Start());
            }
        }
        /// <summary>
        /// Stops the job. _done makes a pending tick skip its pass, and _Halt makes the timer stop.
        /// Transfers already running are not cancelled; when they finish they find no Tasks entry.
        /// </summary>
        internal static void Halt()
        {
            Tasks.Clear();
            _done = true;
            RemainingFiles = 0;
            ProgressDictionary.Clear();
            TotalBytesToProcess = 0;
            TotalBytesProcessed = 0;
            _Halt = true;
        }

        /// <summary>
        /// Stores the bytes sent for one file and recomputes the total by summing every entry, so
        /// repeated events for the same file are not counted twice. Example: 50 and 120 bytes give
        /// 170.
        /// </summary>
        private static void Req_UploadProgressEvent(object sender, UploadProgressArgs e)
        {
            ProgressDictionary[e.FilePath].Processed = e.TransferredBytes;
            TotalBytesProcessed = ProgressDictionary.ToList().Sum(x => x.Value.Processed);

        }

        /// <summary>
        /// Resets the shared state and the poll counters, resolves the gallery path and records
        /// each job file under its save path. It then polls every 10 s and sends ReceiveFinished
        /// after the pass in which _done became true.
        /// </summary>
        public static void ReceiveJob()
        {
            _done = false;
            _Halt = false;
            noFileCounter = 0;
            lastCount = 0;
            Tasks.Clear();
            ProgressDictionary.Clear();
            TotalBytesToProcess = 0;
            TotalBytesProcessed = 0;
            BaseVM.Statics.NoOfFilesReceived = 0;
            // File names are appended to this path by plain string concatenation, with no
            // separator added.
            GalleryPath = DependencyService.Get<IPhotoUtils>().GetGalleryPath();
            Utilities.Log("GalleryPath=" + GalleryPath);
            BaseVM.Statics.CurrentJob.Files.Select(x =>
                            new ProgressInfo()
                            {
                                File = x,
                                Size = x.Size.GetValueOrDefault(),
                                Processed = 0
                            }).ToList().ForEach(x =>
                            {
                                // The save path is built from ServerFulldPath, under app data on
                                // iOS and under the gallery elsewhere, so that it matches the path
                                // that Receive writes to.
                                string SavePath = Device.RuntimePlatform == "iOS" ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), x.File.ServerFulldPath.GetLastPathItem()) : GalleryPath + x.File.ServerFulldPath.GetLastPathItem();

                                ProgressDictionary.Add(SavePath, x);
                                TotalBytesToProcess += x.Size;
                            });
            // Receiving finishes once this many tasks are done.
            RemainingFiles = BaseVM.Statics.CurrentJob.Files.Count;
            Utilities.Log($"Start Receive {RemainingFiles} Files");
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                if (_Halt)
                {
                    _Halt = false;
                    _done = true;
                    return false;
                }
                if (!_done)
                {
                    Task.Run(async () =>
                    {
                        await TryReceive();
                        if (_done)
                        {
                            MessagingCenter.Send(BaseVM.Statics.CurrentJob, Constants.MSGS.ReceiveFinished.ToString());
                        }
                    });
                }
                return !_done;
            });
        }

        /// <summary>
        /// Runs one receive poll. It lists the folder, updates the give-up counter, counts files
        /// already on the device in optimized mode, picks keys without a task, checks whether the
        /// job is finished, and starts downloads. Any exception is only logged.
        /// </summary>
        private static async Task TryReceive()
        {
            try
            {
                // The counts are taken before failed tasks are removed, so a failed task still
                // counts as active for this pass's limit. Example: 4 tasks, 1 done and 1 failed
                // give 3 active.
                var done = Tasks.Where(x => x.Done == true).Count();

                var activeTasksNo = Tasks.Count - done;
                Tasks.Where(x => !x.Done.HasValue).ToList().ForEach(x => { Tasks.Remove(x); });

                var response = await GetFilesListAsync(BaseVM.Statics.CurrentJob.Folder);
                // A listing that is no larger than the previous one counts as a poll with nothing
                // new; a growing folder resets the give-up counter.
                if (response.Count <= lastCount)
                {
                    noFileCounter++;
                    try { Utilities.Log("No files since " + (noFileCounter * 10).Seconds().Humanize(1)); } catch { }
                    // Gives up once 180 consecutive ten-second polls pass without the listed count
                    // growing, which is 180 × 10 s = 30 minutes of polling; the counter resets
                    // when the listing grows past the last count.
                    if (noFileCounter > 180) { _done = true; if (sharedS3Client != null) { sharedS3Client.Dispose(); sharedS3Client = null; } Utilities.Log("Abort Receive! exceeded 1 hour"); return; }

                }
                else
                {
                    noFileCounter = 0;
                    lastCount = response.Count;

                }

                // In optimized mode a file that is already on the device counts as received.
                if (Constants.OptimizedMode)
                {
                    // Each such key gets a WorkerTask with no worker and Done = true. The file is
                    // matched by the key's last path item under GalleryPath.
                    response.Where(x => !Tasks.Any(y => y.Key == x.Key) && System.IO.File.Exists(GalleryPath + x.Key.GetLastPathItem())).ToList()
                        .ForEach(x => Tasks.Add(new WorkerTask { Done = true, Key = x.Key }));
                    BaseVM.Statics.NoOfFilesReceived = Tasks.Where(x => x.Done == true).Count();
                }
                // New keys are those with no task that, in optimized mode, are not already on the
                // device. The limit is MaxActiveTransferTasks minus the active count.
                var newTasks = response
                .Where(x => !Tasks.Any(y => y.Key == x.Key))
                .Where(x => Constants.OptimizedMode ? !System.IO.File.Exists(GalleryPath + x.Key.GetLastPathItem()) : true)
                .Take(Constants.MaxActiveTransferTasks - activeTasksNo)
                .ToList();
                Utilities.Log($"Try Receive response={response.Count} newTasks={newTasks.Count}");
                // Finishes before starting anything once the done count reaches RemainingFiles.
                // Example: with 10 job files and 10 done, it stops even if the listing holds more
                // objects.
                if (Tasks.Where(x => x.Done == true).Count() >= RemainingFiles)
                {
                    _done = true;
                    if (sharedS3Client != null)
                    {
                        sharedS3Client.Dispose();
                        sharedS3Client = null;
                    }
                    Utilities.Log("Done Receive");
                    return;
                }
                Utilities.Log("Receiving new files");
                newTasks.ForEach(x =>
                {
                    // As with uploads, the Task ends at its first await, and Receive records the
                    // result in Done.
                    var task = new Task(async () => { await Receive(x); });
                    Tasks.Add(new WorkerTask
                    {
                        Done = false,
                        Key = x.Key,
                        worker = task
                    });
                    task.Start();
                });
            }
            catch (Exception e)
            {
                Utilities.Log(e.ToString());
            }
        }

        /// <summary>
        /// Downloads one object with the shared client. On iOS it writes a temporary file under
        /// LocalApplicationData, passes it to SavePhotoStream and deletes it. Elsewhere it writes
        /// into GalleryPath and saves the file by the job's file type. Success sets Done to true;
        /// failure sets it to null so the file is queued again.
        /// </summary>
        private static async Task Receive(S3Object obj)
        {
            string name = "";
            try
            {
                var request = new GetObjectRequest()
                {
                    BucketName = Constants.BucketName,
                    Key = obj.Key
                };
                Utilities.Log("Receiving " + obj.Key);
                if (sharedS3Client == null)
                    sharedS3Client = new AmazonS3Client(Credentials(), Amazon.RegionEndpoint.USWest2);

                using (GetObjectResponse response = await sharedS3Client.GetObjectAsync(request))
                {
                    // Attached before the write so that WriteResponseStreamToFileAsync reports
                    // progress. The path it reports is the destination file, which is looked up in
                    // ProgressDictionary.
                    response.WriteObjectProgressEvent +=
                        new EventHandler<WriteObjectProgressArgs>
                        (Response_WriteObjectProgressEvent);
                    // Only the last path item is kept, so keys that share a last segment map to
                    // the same local file.
                    name = response.Key.GetLastPathItem();

                    var photoUtils = DependencyService.Get<IPhotoUtils>();

                    if (File.Exists(GalleryPath + name))
                    {
                        Utilities.Log("Deleting old " + GalleryPath + name);
                        File.Delete(GalleryPath + name);
                    }
                    Utilities.Log("Creating file " + GalleryPath + name);
                    if (Device.RuntimePlatform == "iOS")
                    {
                        string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), name);
                        // Passing false overwrites any existing file instead of appending to it.
                        await response.WriteResponseStreamToFileAsync(fileName, false, CancellationToken.None);
                        using (Stream photoStream = new FileStream(fileName, FileMode.Open))
                        {
                            photoUtils.SavePhotoStream(photoStream, (Constants.FileType)BaseVM.Statics.CurrentJob.FileType.Value, name);
                            photoStream.Close();
                        }
                        File.Delete(fileName);
                    }
                    else
                    {
                        await response.WriteResponseStreamToFileAsync(GalleryPath + name, false, CancellationToken.None);
                        Utilities.Log("WriteResponseStreamToFileAsync complete " + GalleryPath + name);

                        // A file type other than Photo or Video stays written under GalleryPath
                        // but is not passed to IPhotoUtils.
                        switch ((Constants.FileType)BaseVM.Statics.CurrentJob.FileType.Value)
                        {
                            case Constants.FileType.Photo:
                                photoUtils.SavePhoto(GalleryPath + name, name);
                                break;
                            case Constants.FileType.Video:
                                photoUtils.SaveVideo(GalleryPath + name, name);
                                break;
                        }

                        Utilities.Log("SavePhoto complete " + GalleryPath + name);
                    }
                    var t = Tasks.FirstOrDefault(x => x.Key == obj.Key);
                    Utilities.Log("File " + name + " was downloaded and saved");
                    if (t != null) t.Done = true;
                    BaseVM.Statics.NoOfFilesReceived = Tasks.Where(x => x.Done == true).Count();

                }
            }
            catch (Exception e)
            {
                // name is still empty when the failure happens before the response arrives.
                Crashes.TrackError(e);
                Utilities.Log(e.ToString());
                try
                {
                    Utilities.Log("Error receiving!!!! \r\n" + e.ToString());
                    var t = Tasks.FirstOrDefault(x => x.Key == obj.Key);
                    Utilities.Log("File " + name + " failed need to requeue");
                    if (t != null) t.Done = null;
                }
                catch { }
            }
        }

        /// <summary>
        /// Works like the upload handler, keyed by the download's destination path.
        /// </summary>
        private static void Response_WriteObjectProgressEvent(object sender, WriteObjectProgressArgs e)
        {
            ProgressDictionary[e.FilePath].Processed = e.TransferredBytes;
            TotalBytesProcessed = ProgressDictionary.ToList().Sum(x => x.Value.Processed);
        }
    }
}
