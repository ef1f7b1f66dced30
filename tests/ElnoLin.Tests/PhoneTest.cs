using ApiServer;
using Microsoft.AspNetCore.Builder;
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

    public void Dispose()
    {
        D.Dispose();
        Server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        Directory.Delete(Dir, true);
    }
}
