/*
 * Drives phones through the file transfer screens by tapping and answering, then checks what each
 * screen shows and which files arrive. Shared helpers fill a Pictures folder, walk the sender to
 * its reference number and let a second phone enter it. Most tests therefore pair one sending and
 * one receiving PhoneHost. Other tests do one of these: restart a phone on an earlier folder to
 * resume or cancel a stored job, seed a send job straight through CVData, fill a real S3 folder
 * past one listing page, or rewrite the network file between taps.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using ContactTransfer2.Helpers.Utils;
using Xunit;

namespace ContactTransfer2.Tests
{
    public class FileTests
    {
        /// <summary>
        /// Pictures: two small photos, one photo over the free 1 MB limit, and a video.
        /// </summary>
        internal static void Pictures(string folder)
        {
            Directory.CreateDirectory(Path.Combine(folder, "Pictures"));
            // Each byte is (x * 7 + first letter) cast to byte, so the pattern wraps every 256
            // values; a.jpg starts 97, 104, 111. The sizes matter, because the tests expect the
            // 2,000,000-byte big.jpg to be dropped and only a.jpg and b.jpg to arrive.
            foreach (var (name, size) in new[] { ("a.jpg", 100_000), ("b.jpg", 200_000), ("big.jpg", 2_000_000), ("clip.mp4", 300_000) })
                File.WriteAllBytes(Path.Combine(folder, "Pictures", name), Enumerable.Range(0, size).Select(x => (byte)(x * 7 + name[0])).ToArray());
        }

        /// <summary>
        /// Files, the storage permission, Photos, Send, all photos picked, Next, the limitation screen, Next.
        /// </summary>
        internal static void PickPhotosAndGoToUpload(PhoneHost phone)
        {
            phone.Run("tap FILES", "tap Next", "answer Allow", "tap PHOTOS", "tap SEND", "tap SELECT PHOTOS");
            // The photo picker is expected to list big.jpg at position 2 and to leave the video
            // out.
            phone.Shows("**   2: (x) big.jpg");
            Assert.DoesNotContain("clip.mp4", phone.Screen);
            phone.Run("answer Done");
            // The count of 3 still includes big.jpg; the two-file limit only appears on the
            // following screens.
            phone.Shows("Photos Selected:\n3");
            phone.Run("tap Next");
            phone.Shows("Maximum of 2 files per transfer");
            phone.Run("tap Next");
            // The flow stops at the free-version prompt so each caller can answer it: No goes on
            // to the reference number, and Yes goes back to the limitation screen.
            phone.Shows("ALERT Free version limitation: \"Only 2 of your files will be transferred");
        }

        internal static string Reference(PhoneHost phone)
        {
            // Waiting for the label first makes sure Screen already holds it. On a failed match,
            // Groups[1].Value is an empty string rather than null.
            phone.Shows("Reference Number:\n");
            return Regex.Match(phone.Screen, @"Reference Number:\n(\d{6})").Groups[1].Value;
        }

        internal static void StartReceiving(PhoneHost phone, string reference)
        {
            // The reference typed into txtRefNum is submitted by the second RECEIVE tap.
            phone.Run("tap FILES", "tap Next", "answer Allow", "tap PHOTOS", "tap RECEIVE", "type txtRefNum " + reference, "tap RECEIVE");
            phone.Shows("Received Files:");
        }

        [Fact]
        public void SendAndReceiveFiles_TheFreeVersionKeepsTwoSmallPhotos_AndBothPhonesFinish()
        {
            using var sender = new PhoneHost(prepare: Pictures);
            PickPhotosAndGoToUpload(sender);
            sender.Run("answer No");
            var reference = Reference(sender);

            using var receiver = new PhoneHost();
            StartReceiving(receiver, reference);
            // A 60-second wait, longer than the default 40, leaves room for the upload and the
            // download to complete.
            sender.Shows("Sending 2 files, finished 2 files", 60);
            receiver.Shows("Receiving 2 files, finished 2 files", 60);
            foreach (var name in new[] { "a.jpg", "b.jpg" })
                Assert.Equal(File.ReadAllBytes(Path.Combine(sender.Folder, "Pictures", name)), File.ReadAllBytes(Path.Combine(receiver.Folder, "Received", name)));
            // Exactly two files means big.jpg was left out and nothing extra was written.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(receiver.Folder, "Received")).Length);

            receiver.Run("tap Next");
            receiver.Shows("Privacy Policy");
        }

        [Fact]
        public void SendAndReceiveFiles_TwoPhotosOfOneNameFromTwoAlbums_BothArrive()
        {
            // Two photos share the name a.jpg, one in Pictures and one in Pictures/Camera, with
            // different two-byte contents so each can be told apart on arrival.
            using var sender = new PhoneHost(prepare: folder =>
            {
                Directory.CreateDirectory(Path.Combine(folder, "Pictures", "Camera"));
                File.WriteAllBytes(Path.Combine(folder, "Pictures", "a.jpg"), new byte[] { 1, 2 });
                File.WriteAllBytes(Path.Combine(folder, "Pictures", "Camera", "a.jpg"), new byte[] { 3, 4 });
            });
            // These are the same steps as PickPhotosAndGoToUpload without its checks. With only
            // two small photos, the limit drops nothing.
            sender.Run("tap FILES", "tap Next", "answer Allow", "tap PHOTOS", "tap SEND", "tap SELECT PHOTOS", "answer Done", "tap Next", "tap Next", "answer No");
            var reference = Reference(sender);

            using var receiver = new PhoneHost();
            StartReceiving(receiver, reference);
            sender.Shows("Sending 2 files, finished 2 files", 60);
            receiver.Shows("Receiving 2 files, finished 2 files", 60);
            // string.Concat over the bytes turns {1, 2} into "12" and {3, 4} into "34". Sorting
            // compares contents without depending on the names the receiver gave the files.
            Assert.Equal(new[] { "12", "34" }, Directory.GetFiles(Path.Combine(receiver.Folder, "Received")).Select(x => string.Concat(File.ReadAllBytes(x))).OrderBy(x => x));
        }

        [Fact]
        public void FilesList_ReadsEveryPageOfAFolder()
        {
            var folder = Guid.NewGuid().ToString();
            // A fresh GUID folder keeps this listing apart from other keys in the bucket. The 1001
            // puts run 50 at a time, in 21 batches each waited with Task.WaitAll.
            using (var s3 = new AmazonS3Client(AmazonS3Utils.Credentials(), Amazon.RegionEndpoint.USWest2))
                foreach (var keys in Enumerable.Range(0, 1001).Chunk(50))
                    Task.WaitAll(keys.Select(i => s3.PutObjectAsync(new PutObjectRequest { BucketName = ContactTransfer2.Helpers.Constants.BucketName, Key = $"{folder}/{i}.jpg", ContentBody = "x" })).ToArray());
            // 1001 is one more than the 1000 keys S3 returns per listing page, so the count is
            // right only if GetFilesListAsync reads the second page too.
            Assert.Equal(1001, AmazonS3Utils.GetFilesListAsync(folder).Result.Count);
        }

        /// <summary>
        /// A sender with a job whose receiver entered the reference number and was stopped at once.
        /// </summary>
        static (PhoneHost Sender, string ReceiverFolder) InterruptedReceive()
        {
            // The sender is returned undisposed, and the caller must dispose it.
            var sender = new PhoneHost(prepare: Pictures);
            PickPhotosAndGoToUpload(sender);
            sender.Run("answer No");
            var reference = Reference(sender);
            string folder;
            // Disposing the receiver as soon as Received Files appears quits it mid-transfer but
            // keeps its folder for a restart.
            using (var receiver = new PhoneHost())
            {
                StartReceiving(receiver, reference);
                folder = receiver.Folder;
            }
            return (sender, folder);
        }

        [Fact]
        public void InterruptedReceive_IsResumedAtTheNextStart()
        {
            var (sender, folder) = InterruptedReceive();
            using (sender)
            {
                // The sender is expected to finish on its own even though its receiver quit.
                sender.Shows("Sending 2 files, finished 2 files", 60);
                // A PhoneHost on the old folder is the same receiving phone started again.
                using (var receiver = new PhoneHost(folder))
                {
                    receiver.Shows("Resume last transfer");
                    receiver.Run("tap RESUME");
                    receiver.Shows("Receiving 2 files, finished 2 files", 60);
                }
                Assert.Equal(new[] { "a.jpg", "b.jpg" }, Directory.GetFiles(Path.Combine(folder, "Received")).Select(Path.GetFileName).OrderBy(x => x));
                // A third start is expected to reach Privacy Policy with nothing left to resume.
                using (var again = new PhoneHost(folder))
                    again.Shows("Privacy Policy");
            }
        }

        [Fact]
        public void InterruptedTransfer_CancelCleansTheJobUp_AndTheNextStartOffersNothing()
        {
            var (sender, folder) = InterruptedReceive();
            using (sender)
            {
                // The receiver's stored job id is quoted with a leading R. Only the digits are
                // kept, and they are read before the restart so the job can be queried below.
                var id = Regex.Match(File.ReadAllText(Path.Combine(folder, "securestorage.json")), "\"R(\\d+)\"").Groups[1].Value;
                using (var receiver = new PhoneHost(folder))
                {
                    receiver.Shows("Resume last transfer");
                    receiver.Run("tap CANCEL");
                    receiver.Shows("Privacy Policy");
                }
                // Cancel is expected to mark the job finished on CVData as well as on the phone.
                Assert.Contains("\"Finished\":1", ContactTests.CVData.GetStringAsync("jobs/" + id).Result);
                using (var again = new PhoneHost(folder))
                {
                    again.Shows("Privacy Policy");
                    Assert.DoesNotContain("RESUME", again.Screen);
                }
            }
        }

        [Fact]
        public void InterruptedSend_IsResumedByTheStoredJobType()
        {
            // The folder is named the way PhoneHost names one, so the job can be stored before the
            // phone first starts.
            var folder = Path.Combine(Path.GetTempPath(), "ct2-phone-" + Guid.NewGuid().ToString("N"));
            Pictures(folder);
            var files = new[] { "a.jpg", "b.jpg" }.Select(x => new { DeviceFullPath = Path.Combine(folder, "Pictures", x), ServerFulldPath = "resend/" + x, Size = new FileInfo(Path.Combine(folder, "Pictures", x)).Length });
            // The send job is created on CVData directly, with each file's device path, a server
            // path under resend/ and its real size. The send screens are not used.
            var job = ContactTests.CVData.PostAsync("jobs", new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { Folder = Guid.NewGuid().ToString(), Files = files, FileType = 0 }), System.Text.Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
            var id = Regex.Match(job, "\"JobID\":(\\d+)").Groups[1].Value;
            // The stored id is the job id behind an S prefix, in contrast with the R the receiver
            // stores.
            File.WriteAllText(Path.Combine(folder, "securestorage.json"), "{\"CurrentJobID\": \"S" + id + "\"}");

            using var phone = new PhoneHost(folder);
            phone.Shows("Resume last transfer");
            phone.Run("tap RESUME");
            phone.Shows("Sending 2 files, finished 2 files", 60);
        }
    
        [Fact]
        public void FilesNotices_NotConnectedHolds_NotOnWiFiGoesOn_AndAnUnknownNumberIsInvalid()
        {
            // The network file is written before the phone starts, so it begins with no
            // connection.
            using var phone = new PhoneHost(prepare: folder => File.WriteAllText(Path.Combine(folder, "network"), "none"));
            phone.Run("tap FILES", "tap Next", "answer Allow");
            phone.Shows("Not Connected");
            phone.Run("tap Next");
            phone.Shows("Not Connected");

            // Rewriting the file mid-run is expected to take effect at the next tap and turn the
            // notice into the cellular data warning.
            File.WriteAllText(Path.Combine(phone.Folder, "network"), "cellular");
            phone.Run("tap Next");
            phone.Shows("You are not on WiFi\nFile transfers may consume all of your data limit!");
            // Reference 000000 is expected to be rejected as invalid.
            phone.Run("tap Next", "tap VIDEOS", "tap RECEIVE", "type txtRefNum 000000", "tap RECEIVE");
            phone.Shows("ALERT Invalid number: Invalid number or not a file transfer");
        }

        [Fact]
        public void FreeVersionPrompt_YesShowsTheLimitationScreenAgain()
        {
            using var phone = new PhoneHost(prepare: Pictures);
            PickPhotosAndGoToUpload(phone);
            // Yes, unlike No elsewhere, is expected to lead back to the two-file notice and then
            // the prompt again.
            phone.Run("answer Yes");
            phone.Shows("Maximum of 2 files per transfer");
            phone.Run("tap Next");
            phone.Shows("ALERT Free version limitation");
        }
    }
}
