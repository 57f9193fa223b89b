/*
 * Launches the player as a child process for each run, writes the scripted commands to its input
 * and returns its standard output followed by its standard error. The data folder and the server
 * address reach the player through environment variables. A folder reused across RunIn calls
 * carries saved state into the next launch.
 */
using System;
using System.Diagnostics;
using System.IO;

public static class Play
{
	static RacingServer server;

	public static string NewDataFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "racing-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static string Run(string scene, params string[] commands)
	{
		return RunIn(NewDataFolder(), scene, commands);
	}

	public static string RunIn(string dataFolder, string scene, params string[] commands)
	{
		// The lock lets only the first caller create and start the shared server; every later run,
		// from any test, reuses its address.
		lock (typeof(Play)) {
			if (server == null) {
				System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
				probe.Start();
				int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				server = new RacingServer(port);
				server.Start();
			}
		}
		return Launch(dataFolder, scene, server.baseAddress, commands);
	}

	public static string RunOffline(string dataFolder, string scene, params string[] commands)
	{
		return Launch(dataFolder, scene, "http://127.0.0.1:1/", commands);
	}

	static string Launch(string dataFolder, string scene, string serverAddress, string[] commands)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "Player.dll " + scene) {
			WorkingDirectory = AppContext.BaseDirectory,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			UseShellExecute = false
		};
		start.Environment["UNITY_PERSISTENT_DATA_PATH"] = dataFolder;
		start.Environment["WWW_BASE_URL"] = serverAddress;
		using (Process p = Process.Start(start)) {
			// Standard error is drained in the background while standard output is read, so
			// neither full pipe can stall the child process.
			var stderr = p.StandardError.ReadToEndAsync();
			foreach (string c in commands) p.StandardInput.WriteLine(c);
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output + stderr.Result;
		}
	}
}
