using System;
using System.Collections;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Taldavex.Functional;

namespace Taldavex
{
    /// <summary>
    /// Sends each request over HTTP to the server at the base URL, waiting at most
    /// <see cref="WebHandler.DefaultTimeout"/> milliseconds for the reply.
    /// </summary>
    public class HttpWebHandler : WebHandler
    {
        private readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(DefaultTimeout) };
        private readonly string BaseUrl;

        public HttpWebHandler(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/');
        }

        /// <summary>
        /// Yields until the reply is in, then hands the body, or the failure, to the request. A
        /// status outside 2xx is a failure.
        /// </summary>
        public override IEnumerator Send(Request rq)
        {
            var message = new HttpRequestMessage(new HttpMethod(rq.Method), BaseUrl + rq.PathAndQuery);
            var body = rq.Body;
            if (body != null)
                message.Content = new StringContent(body, Encoding.UTF8, "application/json");

            Task<string> reply = Fetch(message);
            while (!reply.IsCompleted)
                yield return null;

            rq.Complete(FunctionalExtensions.TryRun(() => reply.GetAwaiter().GetResult()));
        }

        private async Task<string> Fetch(HttpRequestMessage message)
        {
            using (var response = await Client.SendAsync(message))
                return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
        }
    }
}
