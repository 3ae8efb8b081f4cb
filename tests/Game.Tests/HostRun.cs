// Runs the start program (host/) as a user does: a fresh process with a command script, its save folder
// in a new temporary directory; returns everything it printed.
using System;
using System.Diagnostics;
using System.IO;

public static class HostRun
{
	public static string Run(string script, string saveFolder = null)
	{
		string root = AppContext.BaseDirectory;
		// Walks from the test build folder up to the one holding Game.sln. With none above, the
		// walk reaches the root and Path.Combine throws on the null it gets.
		while (!File.Exists(Path.Combine(root, "Game.sln")))
		{
			root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
		}
		// Uses the host of the same build configuration as these tests.
		string config = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
		string host = Path.Combine(root, "host", "bin", config, "net10.0", "Host.dll");
		string scriptFile = Path.GetTempFileName();
		File.WriteAllText(scriptFile, script);
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + host + "\" \"" + scriptFile + "\"");
		start.RedirectStandardOutput = true;
		start.RedirectStandardError = true;
		// Each run gets its own new save folder unless handed one, so runs share no saves.
		start.Environment["UNITY_PERSISTENT_DATA_PATH"] = saveFolder ?? NewSaveFolder();
		start.Environment["DLC_SERVER_PORT"] = FreePort().ToString();	// runs go in parallel: one DLC server each
		using (Process process = Process.Start(start))
		{
			string error = null;
			// Standard error is read on its own thread while standard output is read to the end.
			// Reading both in turn can block once the unread pipe fills.
			process.ErrorDataReceived += (s, e) => { if (e.Data != null) error += e.Data + "\n"; };
			process.BeginErrorReadLine();
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			File.Delete(scriptFile);
			// Error lines come after all of the output, not where they were printed.
			return output + error;
		}
	}

	public static int FreePort()
	{
		// Port 0 lets the system pick a free port, which is freed again for the host to take.
		System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		listener.Start();
		int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public static string NewSaveFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-save-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}
}
