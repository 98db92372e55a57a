// Runs stubs/Server (the web API stand-in) on free 127.0.0.1 ports and points the app at it.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace SolsaVel.Core.Tests.Data;

public sealed class ServerFixture : IDisposable
{
    private readonly Process _server;

    public ServerFixture()
    {
        // Built with --artifacts-path, the server sits beside the test project's output; else under stubs/Server/bin.
        var dll = ServerDll(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "Server")));
        if (dll == null)
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "stubs", "Server", "Server.csproj")))
                root = root.Parent ?? throw new InvalidOperationException("stubs/Server not found above the test folder");
            var serverDir = Path.Combine(root.FullName, "stubs", "Server");
            dll = ServerDll(Path.Combine(serverDir, "bin"));
            if (dll == null)
            {
                Process.Start("dotnet", $"build \"{Path.Combine(serverDir, "Server.csproj")}\" -v q")!.WaitForExit();
                dll = ServerDll(Path.Combine(serverDir, "bin")) ?? throw new InvalidOperationException("stubs/Server did not build");
            }
        }

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var dnsPort = ((IPEndPoint)udp.Client.LocalEndPoint!).Port;
        udp.Close();

        BaseUrl = $"http://127.0.0.1:{port}/";
        Environment.SetEnvironmentVariable("SOLSAVEL_API_URL", BaseUrl + "app/");
        Environment.SetEnvironmentVariable("SOLSAVEL_DNS_SERVER", $"127.0.0.1:{dnsPort}");
        _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {BaseUrl} --dns-port {dnsPort}")
        {
            WorkingDirectory = Path.GetDirectoryName(dll)!,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        _server.OutputDataReceived += (_, _) => { };
        _server.ErrorDataReceived += (_, _) => { };
        _server.BeginOutputReadLine();
        _server.BeginErrorReadLine();

        using var client = new HttpClient();
        for (var tries = 0; ; tries++)
        {
            try { client.GetAsync(BaseUrl + "KeepAlive").Result.Dispose(); break; }
            catch (AggregateException) when (tries < 100) { Thread.Sleep(200); }
        }
    }

    public string BaseUrl { get; }

    private static string ServerDll(string dir) =>
        Directory.Exists(dir)
            ? Directory.GetFiles(dir, "Server.dll", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault()
            : null;

    public void Dispose()
    {
        _server.Kill(true);
        _server.Dispose();
    }
}
