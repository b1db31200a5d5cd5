using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace Mddso.Common.Tests;

/// <summary>
/// CommonEnvironmentVariables reads the environment once, in its static constructor, so the
/// variables every test class relies on are set here, before any test runs.
/// </summary>
internal static class TestEnvironment
{
    public static string ObjectDataRoot { get; } = Path.Combine(Path.GetTempPath(), $"mddso-tests-{Guid.NewGuid():N}");

    [ModuleInitializer]
    internal static void Initialize()
    {
        Environment.SetEnvironmentVariable("MDSSC_GRPC_PORT", FreeLoopbackPort().ToString());
        Directory.CreateDirectory(ObjectDataRoot);
        Environment.SetEnvironmentVariable("MDSSC_OBJECT_DATA_ROOT", ObjectDataRoot);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(ObjectDataRoot, recursive: true);
    }

    internal static int FreeLoopbackPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
