/*
 * Wraps the two HTTP calls of the update server: querying the active version of a software id, and
 * downloading that version's zip into a local folder under the user profile. Each request goes
 * through one HttpClient owned by the instance, which carries the x-api-key header set in the
 * constructor. Both methods throw on a non-success status, with the server's body and the status
 * code in the message.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using NLog;
using SwUpdateManager.SwUpdateArtifacts.Options;

namespace SwUpdateManager.Artifacts
{
    public class UpdateAPIClient
    {
        private readonly UpdateApiOptions _apiClientOptions;
        private readonly HttpClient _client = new HttpClient();
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Downloads land under this folder in &lt;swId&gt;/&lt;swVersion&gt;/, so each version
        /// gets its own directory.
        /// </summary>
        private readonly string _downloadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "TelbeRen");

        public UpdateAPIClient(UpdateApiOptions apiClientOptions)
        {
            // A null options object and an empty ApiUrl both fail here through the
            // null-conditional check, before anything is stored.
            if (string.IsNullOrEmpty(apiClientOptions?.ApiUrl))
            {
                _logger.Error($"UpdateAPIClient(): argument phaseUpdateOptions.ApiUrl: is null or empty");
                throw new System.ArgumentException("Argument phaseUpdateOptions.ApiUrl: is null or empty");
            }
            _logger.Info($"UpdateAPIClient(): ApiUrl: {apiClientOptions.ApiUrl}");
            _apiClientOptions = apiClientOptions;
            // Added as a default header, so it is sent on every request this client makes.
            _client.DefaultRequestHeaders.Add("x-api-key", _apiClientOptions.ApiKey);
        }

        public async Task<string> GetActiveVersionAsync(string swId)
        {
            var swVersion = "";
            // ApiUrl is joined by plain concatenation, so it is expected without a trailing slash;
            // swId goes into the query unchanged.
            string requestPath = _apiClientOptions.ApiUrl + $"/ActiveVersion?swId={swId}";
            Uri requestUri = new Uri(requestPath);
            var request = new HttpRequestMessage() { Method = HttpMethod.Get, RequestUri = requestUri };
            _logger.Info($"GetActiveVersionAsync(): send request to endpoint: {requestPath}");
            var response = await _client.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                // The body is returned verbatim and compared as-is against the configured version,
                // so surrounding whitespace or quotes from the server would count as a different
                // version.
                swVersion = response.Content != null ? await response.Content.ReadAsStringAsync() : null;
            }
            else
            {
                // The error path reads the body so the thrown message carries the server's
                // explanation, e.g. "API server returns error: not found, StatusCode: NotFound".
                var strResponse = response.Content.ReadAsStringAsync().Result;
                throw new System.Exception($"API server returns error: {strResponse}, StatusCode: {response.StatusCode}");
            }
            return swVersion;
        }


        public async Task<string> DownloadSwAsync(string swId, string swVersion)
        {
            string swFile = "";
            string baseUrl = _apiClientOptions.ApiUrl; 
            string requestPath = baseUrl + $"/DownloadSw?swId={swId}&swVersion={swVersion}";
            Uri requestUri = new Uri(requestPath);
            var request = new HttpRequestMessage() { Method = HttpMethod.Get, RequestUri = requestUri};
            _logger.Info($"DownloadSwAsync(): send request to endpoint: {requestPath}");
            var response = await _client.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                // For swId phase and version 2.0 this gives <download
                // folder>/phase/2.0/phase_2.0.zip, the path SwUpdateService later unpacks.
                var pathToNewFolder = Path.Combine(_downloadPath, swId, swVersion);
                Directory.CreateDirectory(pathToNewFolder);
            
                var zipFile = swId + "_" + swVersion + ".zip";
                swFile = Path.Combine(pathToNewFolder, zipFile);
                using (var fs = new FileStream(swFile, FileMode.OpenOrCreate,   FileAccess.ReadWrite))
                {
                    // The response is copied fully and the stream closed before the path is
                    // returned, so the archive is complete when it is opened for extraction.
                    await response.Content.CopyToAsync(fs);
                }
            }
            else
            {
                var strResponse = response.Content.ReadAsStringAsync().Result;
                throw new System.Exception($"API server returns error: {strResponse}, StatusCode: {response.StatusCode}");
            }
            return swFile;
        }
    }
}
