using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Runs the stand-in player as its own process, as a user would, with typed commands and a
/// persistent data folder of the test's own; the output is what the user would see.
/// </summary>
public sealed class PlayerRun : IDisposable
{
	public readonly string DataPath = Directory.CreateTempSubdirectory("game-test").FullName;
	public bool Handheld;
	public string PromoAddress = "127.0.0.1:9";

	public static string Root
	{
		get
		{
			var dir = new DirectoryInfo(AppContext.BaseDirectory);
			while (!File.Exists(Path.Combine(dir.FullName, "Game.csproj"))) dir = dir.Parent;
			return dir.FullName;
		}
	}

	/// <summary>Plays the commands, one a line, and returns everything printed.</summary>
	public string Play(params string[] commands)
	{
		var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll"))
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
		};
		info.Environment["UNITY_PERSISTENT_DATA_PATH"] = DataPath;
		info.Environment["UNITY_RANDOM_SEED"] = "7";
		info.Environment["UNITY_HOSTS"] = "promo.example=" + PromoAddress;
		if (Handheld) info.Environment["UNITY_DEVICE"] = "Handheld";
		using var process = Process.Start(info);
		var output = process.StandardOutput.ReadToEndAsync();
		foreach (var command in commands) process.StandardInput.WriteLine(command);
		process.StandardInput.Close();
		if (!process.WaitForExit(120000)) process.Kill();
		return output.Result;
	}

	public void Dispose() => Directory.Delete(DataPath, true);
}

/// <summary>
/// The promo server's stand-in serving stubs/promo (the one .ci/run started, else one of the test's
/// own), or one of the test's own serving the given folder.
/// </summary>
public sealed class PromoServer : IDisposable
{
	private readonly Process mProcess;
	public readonly string Address;

	public PromoServer(string folder = null)
	{
		Address = folder == null ? Environment.GetEnvironmentVariable("UNITY_PROMO_ADDRESS") : null;
		if (Address != null) return;
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		Address = "127.0.0.1:" + port;
		mProcess = Process.Start(new ProcessStartInfo("python3", $"-m http.server --bind 127.0.0.1 {port} --directory {folder ?? Path.Combine(PlayerRun.Root, "stubs/promo")}")
		{
			RedirectStandardError = true, RedirectStandardOutput = true
		});
		for (int i = 0; i < 50; i++)
		{
			try { using var client = new TcpClient("127.0.0.1", port); return; }
			catch (SocketException) { Thread.Sleep(100); }
		}
	}

	public void Dispose()
	{
		if (mProcess == null) return;
		mProcess.Kill();
		mProcess.WaitForExit();
	}
}
