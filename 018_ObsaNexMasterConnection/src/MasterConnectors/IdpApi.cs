/*
 * Client for three IDP endpoints on a shared HttpClient. Two endpoints upload an IFormFile as
 * multipart form data under the field name file, and one fetches a result by id. Each method reads
 * the whole body as a string before checking the status. On failure it throws an Exception whose
 * message is the body's first CRLF-separated line, wrapping the HttpRequestException from
 * EnsureSuccessStatusCode. On success the raw body string is returned unparsed.
 */
using Microsoft.AspNetCore.Http;

namespace ObsaNex.MasterConnection.MasterConnectors
{
    public class IdpApi
    {
        private const string _IDPBaseUrl = "/api/Idp";
        /// <summary>
        /// Paths are relative to the HttpClient's BaseAddress, and {0} takes an escaped argument.
        /// For example, template a b gives /api/Idp/Recognize/a%20b.
        /// </summary>
        private const string _recognizeByTemplate = _IDPBaseUrl + "/Recognize/{0}";
        private const string _sendToIDPProccess = _IDPBaseUrl + "/Files/{0}";
        private const string _getFromIDPProcess = _IDPBaseUrl + "/ResultById/{0}";

        System.Net.Http.HttpClient _httpClient;

        public IdpApi(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// Posts the file to the Recognize endpoint for the given template. Disposing formData at
        /// the end also disposes the stream content added to it.
        /// </summary>
        public async Task<string?> RecognizeAsync(string templateName, IFormFile file, CancellationToken cancellationToken = default)
        {
            using System.Net.Http.MultipartFormDataContent formData = new System.Net.Http.MultipartFormDataContent();
            System.Net.Http.StreamContent strContent = new System.Net.Http.StreamContent(file.OpenReadStream());
            formData.Add(strContent, "file", file.FileName);

            using var response = await _httpClient.PostAsync(String.Format(_recognizeByTemplate, Uri.EscapeDataString(templateName)), formData, cancellationToken);
            string responseString = await response.Content.ReadAsStringAsync();


            try
            {
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                // The body was read before the status check so its first line can serve as the
                // error message.
                throw new Exception(responseString.Split("\r\n")[0], ex);
            }

            try
            {
                return responseString;
            }
            catch
            {
                return default;
            }
        }
        /// <summary>
        /// Same flow as RecognizeAsync, posting to the Files endpoint for the named process.
        /// </summary>
        public async Task<string?> FilesAsync(string processName, IFormFile file, CancellationToken cancellationToken = default)
        {
            using System.Net.Http.MultipartFormDataContent formData = new System.Net.Http.MultipartFormDataContent();
            System.Net.Http.StreamContent strContent = new System.Net.Http.StreamContent(file.OpenReadStream());
            formData.Add(strContent, "file", file.FileName);

            using var response = await _httpClient.PostAsync(String.Format(_sendToIDPProccess, Uri.EscapeDataString(processName)), formData, cancellationToken);
            string responseString = await response.Content.ReadAsStringAsync();


            try
            {
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                throw new Exception(responseString.Split("\r\n")[0], ex);
            }

            try
            {
                return responseString;
            }
            catch
            {
                return default;
            }
        }
        public async Task<string?> GetResultItemByIdAsync(string id, CancellationToken cancellationToken)
        {
            // Backslashes and double quotes are trimmed from both ends of the id before escaping,
            // so an id that arrives wrapped in quotes, such as "42" with its quotes, becomes 42.
            var response = 
                await _httpClient.GetAsync(
                    string.Format(_getFromIDPProcess, Uri.EscapeDataString(id.Trim('\\', '"'))),
                    cancellationToken);
            string responseString = await response.Content.ReadAsStringAsync();

            try
            {
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                throw new Exception(responseString.Split("\r\n")[0], ex);
            }

            try
            {
                return responseString;
            }
            catch
            {
                return default;
            }
        }
    }
}
