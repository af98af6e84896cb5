/*
 * Posts a punch record as JSON to the PunchRecords endpoint, after encoding its EmployeeAfm and
 * EmployeeName fields in place. The base address comes from the PUNCH_API_URL environment
 * variable, read once at construction, with a fixed fallback. Callers get "OK" on any success
 * status and the response body text otherwise.
 */
using EvriRex.Models.ApiObjects;
using EvriRex.Utilities;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace EvriRex.Services
{
    public class PunchRecordService: IPunchRecorderInterface
    {
        public PunchRecordService() {
            HttpClient = new HttpClient
            {
                BaseAddress = new Uri(Environment.GetEnvironmentVariable("PUNCH_API_URL") ?? "https://punchrecords.example/api/")
            };

        }
        private HttpClient HttpClient { get; set; }

        public async Task<string> SendPunchRecordRequest(PunchRecord punchRecordInfo)
        {
            // This overwrites the caller's object, so sending the same record twice runs Encode on
            // these fields again.
            punchRecordInfo.EmployeeAfm = punchRecordInfo.EmployeeAfm.Encode("ENCODING_KEY_PLACEHOLDER");
            punchRecordInfo.EmployeeName = punchRecordInfo.EmployeeName.Encode("ENCODING_KEY_PLACEHOLDER");

            var requestContent = new StringContent(JsonSerializer.Serialize(punchRecordInfo), Encoding.UTF8, "application/json");

            var httpResponse = await HttpClient.PostAsync("PunchRecords", requestContent);

            if (httpResponse.IsSuccessStatusCode)
            {
                return "OK";
            }
            else
            {
                return await httpResponse.Content.ReadAsStringAsync();
            }
        }
    }
}
