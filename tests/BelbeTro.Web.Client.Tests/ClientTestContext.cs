/*
 * Builds the client's services over a fake HTTP handler for bunit page tests. Each request is
 * recorded with its method, URL and body, and then answered by the function the test supplies.
 * Tests read the recorded list afterwards to check what a page sent.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using BelbeTro.Identity.Contracts;
using BelbeTro.Web.Client;

namespace BelbeTro.Web.Client.Tests;

/// <summary>
/// The client's services as Program.cs registers them, over a handler that records each request
/// and answers from the test's function; browser script calls are answered loosely by bunit.
/// </summary>
internal sealed class ClientTestContext : BunitContext
{
    /// <summary>
    /// Base address handed to the client configuration; the recorded URLs start with it.
    /// </summary>
    public const string ApiBaseUrl = "http://127.0.0.1:5080/";

    public ClientTestContext(Func<HttpRequestMessage, string?, HttpResponseMessage> answer)
    {
        Handler = new RecordingHandler(answer);
        // Loose mode returns default results for script calls no test has set up, so pages can
        // call the browser freely.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // Passing Handler here makes every API call from the registered client pass through
        // RecordingHandler.
        Services.AddBelbeTroClient(new RuntimeConfiguration(ApiBaseUrl), Handler);
    }

    public RecordingHandler Handler { get; }

    /// <summary>
    /// Access expires in one hour and refresh in one day from now, so a loaded session is still
    /// current; roles pass through as given.
    /// </summary>
    public static AuthResponse Session(string displayName, params string[] roles) => new(
        7, "schooladmin@belbetro", displayName, "access-token", "refresh-token",
        DateTime.UtcNow.AddHours(1), DateTime.UtcNow.AddDays(1), roles, Array.Empty<string>());

    /// <summary>
    /// Web defaults serialize camelCase property names.
    /// </summary>
    public static HttpResponseMessage Json(HttpStatusCode status, object body) => new(status)
    {
        Content = new StringContent(JsonSerializer.Serialize(body, new JsonSerializerOptions(JsonSerializerDefaults.Web)), Encoding.UTF8, "application/json")
    };

    internal sealed class RecordingHandler(Func<HttpRequestMessage, string?, HttpResponseMessage> answer) : HttpMessageHandler
    {
        /// <summary>
        /// Requests in the order they were sent.
        /// </summary>
        public List<(HttpMethod Method, string Url, string? Body)> Requests { get; } = [];

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The body is read before answering so the answer function can inspect it; it is null
            // when the request has no content.
            var body = request.Content is null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            // Locked because pages may send several requests concurrently.
            lock (Requests)
            {
                Requests.Add((request.Method, request.RequestUri!.ToString(), body));
            }

            var response = answer(request, body);
            // Sets RequestMessage so the response links back to the request that produced it.
            response.RequestMessage = request;
            return response;
        }
    }
}
