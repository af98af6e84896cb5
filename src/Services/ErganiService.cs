/*
 * Client for the registry's web API. It logs in with credentials from local settings, keeps the
 * access and refresh tokens on the instance, and posts work cards with the access token as a
 * bearer header. PostDocument logs in first when no token is held. On a 401 answer it refreshes
 * the tokens, or logs in again, and sends the card once more. Every answer comes back as text, so
 * callers tell success from failure by parsing it. The tokens and the last login error are state
 * shared by all calls on the same object.
 */
using EvriRex.Models.ErganiObjects;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace EvriRex.Services
{
    public class ErganiService: IErganiClientInterface
    {
        public ErganiService() {
            // An address set through ERGANI_API_URL needs a trailing slash. Without it, relative
            // paths such as "Authentication" replace the address's last path segment instead of
            // being appended.
            HttpClient = new HttpClient
            {
                BaseAddress = new Uri(Environment.GetEnvironmentVariable("ERGANI_API_URL") ?? "https://ergani.example/api/")
            };

        }
        private HttpClient HttpClient { get; set; }
        private string AccessToken { get; set; }
        private string RefreshToken { get; set; }
        // The server's answer to the last failed log in, returned by PostDocument when it cannot
        // get a token.
        private string LoginError { get; set; }

        public async Task<string> Login()
        {
            var setting = App.LocalSetting;
            // With no local setting, null credentials are sent instead of throwing, and the
            // server's refusal becomes LoginError.
            var body = new { Username = setting?.YekaUserName, Password = setting?.YekaPassword, UserType = setting?.YekaUserType };
            var requestContent = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

            var httpResponse = await HttpClient.PostAsync("Authentication", requestContent);
            return await ReadTokens(httpResponse);
        }

        public async Task<string> Refresh()
        {
            // Without a refresh token this returns null at once, and PostDocument then falls back
            // to Login.
            if (string.IsNullOrEmpty(RefreshToken))
                return null;

            var body = new { AccessToken, RefreshToken };
            var requestContent = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

            var httpResponse = await HttpClient.PostAsync("Authentication/Refresh", requestContent);
            return await ReadTokens(httpResponse);
        }

        public async Task<string> PostDocument(PostDocument cards, string RegisteredGuid, string RecordId)
        {
            // Login sets LoginError in ReadTokens when it fails, so the caller gets the server's
            // refusal text instead of a card answer.
            if (string.IsNullOrEmpty(AccessToken) && await Login() == null)
                return LoginError;

            var httpResponse = await SendDocument(cards, RegisteredGuid, RecordId);

            // An expired token is renewed once (or a new log in made) and the card sent again.
            if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Only one retry is made. A second 401 after renewing the tokens is returned as
                // its answer text.
                if (await Refresh() == null && await Login() == null)
                    return LoginError;
                httpResponse = await SendDocument(cards, RegisteredGuid, RecordId);
            }

            // The registry's answer, the submission on success or its error text otherwise.
            return await AnswerText(httpResponse);
        }

        private async Task<HttpResponseMessage> SendDocument(PostDocument cards, string RegisteredGuid, string RecordId)
        {
            // The record id is escaped for the query string, and a null id is sent as empty.
            var request = new HttpRequestMessage(HttpMethod.Post, $"Documents/WRKCardSE?recordId={Uri.EscapeDataString(RecordId ?? "")}")
            {
                Content = new StringContent(JsonSerializer.Serialize(cards), Encoding.UTF8, "application/json")
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
            request.Headers.Add("X-Register-Guid", RegisteredGuid ?? "");

            return await HttpClient.SendAsync(request);
        }

        /// <summary>
        /// Keeps both tokens of a 2xx answer and returns the access token; otherwise keeps the
        /// answer as the error text and returns null.
        /// </summary>
        private async Task<string> ReadTokens(HttpResponseMessage httpResponse)
        {
            var answer = await AnswerText(httpResponse);
            if (httpResponse.IsSuccessStatusCode)
            {
                try
                {
                    // A 2xx body that is not JSON, or that has no accessToken, falls through and
                    // is treated as a failed login.
                    var tokens = JsonSerializer.Deserialize<TokenAnswer>(answer);
                    if (!string.IsNullOrEmpty(tokens?.AccessToken))
                    {
                        AccessToken = tokens.AccessToken;
                        RefreshToken = tokens.RefreshToken;
                        return AccessToken;
                    }
                }
                catch (JsonException)
                {
                }
            }
            // Clearing both tokens makes the next PostDocument log in from scratch.
            AccessToken = null;
            RefreshToken = null;
            LoginError = answer;
            return null;
        }

        private static async Task<string> AnswerText(HttpResponseMessage httpResponse)
        {
            var answer = await httpResponse.Content.ReadAsStringAsync();
            // An empty body is replaced by the status code and reason phrase, for example "401
            // Unauthorized", so callers always receive some text.
            return string.IsNullOrEmpty(answer) ? $"{(int)httpResponse.StatusCode} {httpResponse.ReasonPhrase}" : answer;
        }

        private class TokenAnswer
        {
            [JsonPropertyName("accessToken")] public string AccessToken { get; set; }
            [JsonPropertyName("refreshToken")] public string RefreshToken { get; set; }
        }
    }
}
