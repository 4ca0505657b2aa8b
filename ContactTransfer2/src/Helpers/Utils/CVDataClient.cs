using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ContactTransfer2.ViewModels;
using CVData.Contracts.Models;
using CVData.Contracts.Models.S3;
using Newtonsoft.Json;

namespace ContactTransfer2.Helpers.Utils
{
    /// <summary>
    /// Client of the maker's CVData server. A failed call answers null (or false), which the callers test for; the two that say so throw instead.
    /// </summary>
    public static class CVDataClient
    {
        static readonly HttpClient Client = new HttpClient
        {
            BaseAddress = new Uri((Environment.GetEnvironmentVariable("CVDATA_URL") ?? Constants.CVDataURL).TrimEnd('/') + "/")
        };

        static async Task<T> CallAsync<T>(HttpMethod method, string uri, object body = null)
        {
            try
            {
                var request = new HttpRequestMessage(method, uri);
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                using (var response = await Client.SendAsync(request))
                {
                    if (!response.IsSuccessStatusCode)
                        return default;
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception e)
            {
                Utilities.Log($"CVData {method} {uri} failed: {e}");
                return default;
            }
        }

        public static Task<List<SettingData>> GetSettingsStartingWith(string prefix)
            => CallAsync<List<SettingData>>(HttpMethod.Get, "settings?prefix=" + Uri.EscapeDataString(prefix));

        /// <summary>
        /// Stores a file and answers its reference number; throws when it is not stored, which its caller catches.
        /// </summary>
        public static async Task<string> InsertBinaryFileAsync(BinaryFiletransferData data)
            => await CallAsync<string>(HttpMethod.Post, "files", data) ?? throw new HttpRequestException("CVData did not store the file");

        /// <summary>
        /// The contacts stored under a reference number, unzipped; null when there are none.
        /// </summary>
        public static async Task<List<ContactVM>> ReceiveBinary(string reference)
        {
            var data = await CallAsync<BinaryFiletransferData>(HttpMethod.Get, "files/" + Uri.EscapeDataString(reference));
            if (data?.File == null)
                return null;
            try
            {
                return JsonConvert.DeserializeObject<List<ContactVM>>(Zipper.Unzip(data.File));
            }
            catch (Exception e)
            {
                Utilities.Log("Not a contact transfer: " + e.Message);
                return null;
            }
        }

        public static Task<S3JobData> InserBinaryS3JobAsync(S3JobData job)
            => CallAsync<S3JobData>(HttpMethod.Post, "jobs", job);

        public static Task<S3JobData> GetJobBinary(string id)
            => CallAsync<S3JobData>(HttpMethod.Get, "jobs/" + Uri.EscapeDataString(id));

        /// <summary>
        /// The unfinished job with this reference number; the server then asks the sender to start uploading.
        /// </summary>
        public static Task<S3JobData> ReceiveJobBinary(string reference, string pushToken, string deviceType)
            => CallAsync<S3JobData>(HttpMethod.Post, "jobs/receive", new { JobRefID = reference, PushToken = pushToken, DeviceType = deviceType });

        public static Task<bool> CleanupJob(string id)
            => CallAsync<bool>(HttpMethod.Delete, "jobs/" + Uri.EscapeDataString(id));

        public static Task<bool> CancelJob(int id)
            => CallAsync<bool>(HttpMethod.Post, $"jobs/{id}/cancel");

        /// <summary>
        /// Throws when the server does not take the message, which its caller catches.
        /// </summary>
        public static async Task SendEmailAsync(SendEmailData email)
        {
            if (!await CallAsync<bool>(HttpMethod.Post, "emails", email))
                throw new HttpRequestException("CVData did not send the e-mail");
        }
    }
}
