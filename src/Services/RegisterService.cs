/*
 * Wraps the register server's HTTP API: every public method posts its arguments as one JSON object
 * to a fixed path and returns the answer text unchanged. All calls go through PostAsync on the one
 * HttpClient built in the constructor. They therefore share its base address and connection pool
 * and need no setup or call order.
 */
using EvriRex.Models;
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace EvriRex.Services
{
    public class RegisterService: IRegisterInterface
    {
        public RegisterService() {
            // Paths are resolved against this address, so it needs a trailing slash: with
            // ".../api" the path "Register/LogIn" would replace "api" rather than follow it.
            HttpClient = new HttpClient
            {
                BaseAddress = new Uri(Environment.GetEnvironmentVariable("REGISTER_API_URL") ?? "https://register.example/api/")
            };

        }
        private HttpClient HttpClient { get; set; }

        public async Task<string> SendRegisterRequest(SendRegisteryRequstObject registerInfo)
        {
            // Serialized as the base type, so a RegisterInfo sends only the request fields.
            return await PostAsync("Register/SendRegisterRequest", registerInfo);
        }

        public async Task<string> LogIn(string Afm, string username, string password64String)
        {
            // System.Text.Json keeps property names as written, so the body is
            // {"Afm":...,"UserName":...,"Password":...}, and a null argument is sent as JSON null.
            return await PostAsync("Register/LogIn", new { Afm, UserName = username, Password = password64String });
        }

        public async Task<string> LogOut(string Afm, string username, string password64String)
        {
            return await PostAsync("Register/LogOut", new { Afm, UserName = username, Password = password64String });
        }

        public async Task<string> ResetPassword(string RegisterGuid, string username, string newPassword)
        {
            return await PostAsync("Register/ResetPassword", new { RegisterGuid, UserName = username, NewPassword = newPassword });
        }

        public async Task<string> DeleteRegisterRequest(string RegisterGuid)
        {
            return await PostAsync("Register/DeleteRegisterRequest", new { RegisterGuid });
        }

        public async Task<string> IsLogOut(string RegisterGuid)
        {
            return await PostAsync("Register/IsLogOut", new { RegisterGuid });
        }

        public async Task<string> GetAccountingConnectionValue(string afm, string RequestGuid)
        {
            return await PostAsync("Register/AccountingConnection", new { Afm = afm, RequestGuid });
        }

        /// <summary>
        /// Returns the server's answer text whatever the status; the callers read it ("OK...",
        /// an encoded licence answer, or a message to show). An empty body gives the status.
        /// </summary>
        private async Task<string> PostAsync<T>(string path, T body)
        {
            var requestContent = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

            // Only a failed connection or a timeout throws here, out to the caller; an error
            // status returns normally and its body is read like any other.
            var httpResponse = await HttpClient.PostAsync(path, requestContent);

            var answer = await httpResponse.Content.ReadAsStringAsync();
            if (string.IsNullOrEmpty(answer))
            {
                // For example, an empty 404 answer gives "404 Not Found", so callers always get
                // some text back.
                return $"{(int)httpResponse.StatusCode} {httpResponse.ReasonPhrase}";
            }
            return answer;
        }
    }
}
