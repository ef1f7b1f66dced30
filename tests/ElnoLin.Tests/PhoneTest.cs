using System.Net.Http.Headers;
using ApiServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using PhoneHost;

// The app keeps its state in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElnoLin.Tests;

/// <summary>Each test gets its own in-process ApiServer (fresh data file) and its own phone (fresh data folder).
/// The phone's services are in place from the constructor, so a test can set Preferences before D.Start().</summary>
public abstract class PhoneTest : IDisposable
{
    protected readonly string Dir = Directory.CreateTempSubdirectory("elnolin-test-").FullName;
    protected readonly WebApplication Server;
    protected readonly string Url;
    protected readonly Driver D;

    protected PhoneTest()
    {
        (Server, Url) = ApiHost.StartAsync(Path.Combine(Dir, "api.json")).GetAwaiter().GetResult();
        D = new Driver(Path.Combine(Dir, "phone"), Url);
    }

    WebApplication gateway;
    string[] timingOut;
    /// <summary>Calls the gateway answered with its time-out error.</summary>
    protected int TimedOut;

    /// <summary>Puts a gateway between the server and the pages made from now on, as the backend's own gateway stands
    /// in front of it: a call whose path holds one of paths gets its time-out error, the others are passed on.</summary>
    protected void TimeOut(params string[] paths)
    {
        timingOut = paths;
        if (gateway == null)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            gateway = builder.Build();
            gateway.Urls.Add("http://127.0.0.1:0");
            var client = new HttpClient();
            gateway.Run(async h =>
            {
                if (timingOut.Any(h.Request.Path.Value.Contains))
                {
                    Interlocked.Increment(ref TimedOut);
                    h.Response.StatusCode = 504;
                    await h.Response.WriteAsJsonAsync(new { errors = new[] { new { message = "Endpoint request timed out" } } });
                    return;
                }
                var req = new HttpRequestMessage(new HttpMethod(h.Request.Method), Url + h.Request.Path + h.Request.QueryString);
                req.Headers.TryAddWithoutValidation("Authorization", (string)h.Request.Headers.Authorization);
                if (h.Request.ContentType != null)
                {
                    req.Content = new StreamContent(h.Request.Body);
                    req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Request.ContentType);
                }
                var res = await client.SendAsync(req);
                h.Response.StatusCode = (int)res.StatusCode;
                h.Response.ContentType = res.Content.Headers.ContentType?.ToString();
                await res.Content.CopyToAsync(h.Response.Body);
            });
            gateway.StartAsync().GetAwaiter().GetResult();
        }
        D.Run(() => ElnoLin.GlobalVariables.basicURL = gateway.Urls.First() + "/dev/api/v1/");
    }

    public void Dispose()
    {
        gateway?.DisposeAsync().AsTask().GetAwaiter().GetResult();
        D.Dispose();
        Server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        Directory.Delete(Dir, true);
    }
}
