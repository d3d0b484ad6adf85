// Stand-in for libmpv's HTTP client: hands on to System.Net.Http.HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace libmpv.HttpWeb
{
    public sealed class HttpClientEx : IDisposable
    {
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        private readonly CookieContainer _cookies = new CookieContainer();
        private HttpClient _client;

        public string UserAgent { get; set; }
        public string Referer { get; set; }
        public string Accept { get; set; }
        /// <summary>Request timeout in milliseconds.</summary>
        public int Timeout { get; set; } = 100000;
        public DecompressionMethods AutomaticDecompression { get; set; }
        /// <summary>Proxy address (http://host:port); empty for none.</summary>
        public string HttpProxy { get; set; }
        public bool PreAuthenticate { get; set; }

        public void AddHeader(string name, string value) => _headers[name] = value;

        public void AddCookie(string name, string value, string domain) =>
            _cookies.Add(new Cookie(name, value ?? string.Empty, "/", domain));

        public async Task<string> GetStringAsync(string url, CancellationToken ct = default)
        {
            using var response = await SendAsync(new HttpRequestMessage(HttpMethod.Get, url), ct).ConfigureAwait(false);
            return await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        }

        public async Task<string> PostStringAsync(string url, string body, CancellationToken ct = default)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(body ?? string.Empty, Encoding.UTF8, "application/x-www-form-urlencoded")
            };
            using var response = await SendAsync(request, ct).ConfigureAwait(false);
            return await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        }

        public async Task<Stream> GetStreamAsync(string url, CancellationToken ct = default)
        {
            var response = await SendAsync(new HttpRequestMessage(HttpMethod.Get, url), ct).ConfigureAwait(false);
            return await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        }

        public async Task<byte[]> GetBytesAsync(string url, CancellationToken ct = default)
        {
            using var response = await SendAsync(new HttpRequestMessage(HttpMethod.Get, url), ct).ConfigureAwait(false);
            return await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
        }

        private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            _client ??= CreateClient();
            if (!string.IsNullOrEmpty(UserAgent)) request.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
            if (!string.IsNullOrEmpty(Referer)) request.Headers.TryAddWithoutValidation("Referer", Referer);
            if (!string.IsNullOrEmpty(Accept)) request.Headers.TryAddWithoutValidation("Accept", Accept);
            foreach (var header in _headers) request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return response;
        }

        private HttpClient CreateClient()
        {
            var handler = new HttpClientHandler
            {
                AutomaticDecompression = AutomaticDecompression,
                CookieContainer = _cookies,
                PreAuthenticate = PreAuthenticate
            };
            if (!string.IsNullOrEmpty(HttpProxy) && Uri.TryCreate(HttpProxy, UriKind.Absolute, out var proxy))
            {
                handler.Proxy = new WebProxy(proxy);
                handler.UseProxy = true;
            }
            return new HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds(Timeout > 0 ? Timeout : 100000) };
        }

        public void Dispose() => _client?.Dispose();
    }
}
