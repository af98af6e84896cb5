/*
 * Posts a Heartbeat as JSON to the punch-record server. It returns "OK" for a 2xx answer and the
 * response body for any other status.
 */
using EvriRex.Models.ApiObjects;
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace EvriRex.Services
{
    public class HeartbeatService: IHeartbeatInterface
    {
        public HeartbeatService() {
            // An address set through PUNCH_API_URL needs a trailing slash, or "Heartbeat" replaces
            // its last path segment instead of being appended.
            HttpClient = new HttpClient
            {
                BaseAddress = new Uri(Environment.GetEnvironmentVariable("PUNCH_API_URL") ?? "https://punchrecords.example/api/")
            };

        }
        private HttpClient HttpClient { get; set; }

        public async Task<string> SendHeartbeatRequest(Heartbeat heartbeat)
        {
            var requestContent = new StringContent(JsonSerializer.Serialize(heartbeat), Encoding.UTF8, "application/json");

            // Posts to ".../api/Heartbeat" on the punch-record server.
            var httpResponse = await HttpClient.PostAsync("Heartbeat", requestContent);

            // "OK" on any 2xx status, the response body otherwise, as PunchRecordService answers.
            if (httpResponse.IsSuccessStatusCode)
            {
                return "OK";
            }
            else
            {
                // The error body is returned as it is, so it can be empty when the server sends no
                // text.
                return await httpResponse.Content.ReadAsStringAsync();
            }
        }
    }
}
