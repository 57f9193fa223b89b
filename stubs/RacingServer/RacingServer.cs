// Stand-in for the game's server (sync, matchmaking, race uploads, purchase checks, pictures) on this machine.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

public class RacingServer {
	static readonly byte[] blankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR42mP4DwQACfsD/Wj6HMwAAAAASUVORK5CYII=");

	public readonly string baseAddress;
	HttpListener listener = new HttpListener();
	JObject settings;
	Dictionary<int, NameValueCollection> races = new Dictionary<int, NameValueCollection>();
	int lastUserID;
	int lastGameID;

	public RacingServer(int port) {
		baseAddress = "http://127.0.0.1:" + port + "/";
		listener.Prefixes.Add(baseAddress);
	}

	public static void Main(string[] args) {
		string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("RACING_SERVER_PORT") ?? "8765";
		RacingServer server = new RacingServer(int.Parse(port));
		server.Start();
		Console.WriteLine("Racing server on " + server.baseAddress);
		Thread.Sleep(Timeout.Infinite);
	}

	public void Start() {
		settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")));
		listener.Start();
		new Thread(serve) { IsBackground = true }.Start();
	}

	public void Stop() {
		listener.Close();
	}

	void serve() {
		while (true) {
			HttpListenerContext context;
			try {
				context = listener.GetContext();
			} catch (Exception) {
				return;
			}
			try {
				answer(context);
			} catch (Exception) {
				context.Response.Abort();
			}
		}
	}

	void answer(HttpListenerContext context) {
		NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
		string text;
		switch (context.Request.Url.AbsolutePath) {
		case "/cmd/sync":
			text = sync(form);
			break;
		case "/cmd/findgame":
			text = findGame(form);
			break;
		case "/cmd/savegame":
			if (form["car_positions"] != null) {
				races[int.Parse(form["room_id"])] = form;
			}
			text = "OK";
			break;
		case "/cmd/verifypurchase":
			text = "REFUSED";
			break;
		default:
			if (context.Request.HttpMethod != "GET") {
				context.Response.StatusCode = 404;
			}
			context.Response.ContentType = "image/png";
			context.Response.Close(blankPng, false);
			return;
		}
		context.Response.Close(Encoding.UTF8.GetBytes(text), false);
	}

	string sync(NameValueCollection form) {
		int userID;
		int.TryParse(form["user_id"], out userID);
		return new JObject {
			["settings"] = settings,
			["userID"] = userID > 0 ? userID : ++lastUserID,
			["pass"] = string.IsNullOrEmpty(form["pass"]) ? Guid.NewGuid().ToString("N") : form["pass"]
		}.ToString();
	}

	string findGame(NameValueCollection form) {
		int roomID = int.Parse(form["room_id"]);
		NameValueCollection race;
		races.TryGetValue(roomID, out race);
		NameValueCollection source = race ?? form;
		lastGameID++;
		return new JObject {
			["GameID"] = lastGameID,
			["RoomID"] = roomID,
			["IsPlayer1"] = race == null,
			["Seed"] = race == null ? lastGameID : int.Parse(race["seed"]),
			["Speed"] = race == null ? 0.5f : float.Parse(race["speed"], CultureInfo.InvariantCulture),
			["Opponent"] = new JObject {
				["UserID"] = race == null ? 0 : int.Parse(race["user_id"]),
				["Name"] = race == null ? "Rider" : "Rider " + race["user_id"],
				["Country"] = "US",
				["Level"] = int.Parse(source["user_level"] ?? "1"),
				["Wins"] = 0,
				["CarData"] = JToken.Parse(source["car_data"] ?? "{\"CarModel\":\"0\"}")
			},
			["MultiplayerData"] = new JObject {
				["OpponentPositions"] = race == null ? "" : race["car_positions"],
				["IngameData"] = race == null ? "" : race["ingame_data"] ?? ""
			}
		}.ToString();
	}
}
