/*
 * Sends queue item completion confirmations to the master server over a shared HttpClient.
 */
using BR.Master.Queues;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace ObsaNex.MasterConnection.MasterConnectors
{
    public class QueueApi
    {
        private const string _queuesBaseUrl = "/api/Queues";

        private const string _queuesConfirmElemExtFormat = "/api/Queues/ConfirmQueueItemProcessFinishExt";

        System.Net.Http.HttpClient _httpClient;

        public QueueApi(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }


        /// <summary>
        /// Posts the data as JSON. On a non-success status it throws an Exception carrying the
        /// first CRLF-separated line of the response body, wrapping the original
        /// HttpRequestException.
        /// </summary>
        public async Task ConfirmQueueItemProcessFinishExtAsync(QueueItemConfirmApiInputData apiRequestData, CancellationToken cancellationToken)
        {
            var response = await _httpClient.PostAsync(_queuesConfirmElemExtFormat, JsonContent.Create(apiRequestData), cancellationToken);
            string responseString = await response.Content.ReadAsStringAsync();

            try
            {
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                throw new Exception(responseString.Split("\r\n")[0], ex);
            }
        }
    }
}
