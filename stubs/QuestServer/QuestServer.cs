// Stand-in for the game's quest server (outside code): serves the sample quests from quests/ on loopback.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace QuestServer {
	public class QuestServer {
		readonly float speed;
		readonly float offlineSpeed;
		readonly string questsDir = Path.Combine(AppContext.BaseDirectory, "quests");
		HttpListener listener;
		Thread loop;

		public int Port { get; private set; }

		public QuestServer(int port, float speed, float offlineSpeed) {
			Port = port;
			this.speed = speed;
			this.offlineSpeed = offlineSpeed;
		}

		public string Start() {
			if (Port == 0) {
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			listener.Start();
			loop = new Thread(Listen);
			loop.IsBackground = true;
			loop.Start();
			return "http://127.0.0.1:" + Port + "/TextQuest/";
		}

		public void Stop() {
			if (listener == null) {
				return;
			}
			listener.Close();
			listener = null;
			loop.Join();
		}

		void Listen() {
			HttpListener l = listener;
			while (true) {
				HttpListenerContext context;
				try {
					context = l.GetContext();
				} catch (Exception) {
					return;
				}
				Task.Run(() => Handle(context));
			}
		}

		void Handle(HttpListenerContext context) {
			HttpListenerResponse response = context.Response;
			try {
				string method = context.Request.HttpMethod;
				string path = context.Request.Url.AbsolutePath;
				if (method == "POST" && path == "/TextQuest/mainScript.php") {
					MainScript(context);
				} else if (method == "GET" && path == "/TextQuest/serverTime.php") {
					string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					Send(response, 200, "application/json", Encoding.UTF8.GetBytes("{\"time\": \"" + time + "\"}"));
				} else if (method == "GET" && path.StartsWith("/quests/")) {
					QuestFile(response, path.Substring("/quests/".Length));
				} else {
					NotFound(response);
				}
			} catch (Exception) {
				try {
					Send(response, 500, "text/plain", Encoding.UTF8.GetBytes("error"));
				} catch (Exception) {
				}
			}
		}

		void MainScript(HttpListenerContext context) {
			string body;
			using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) {
				body = reader.ReadToEnd();
			}
			string requestType = null;
			foreach (string pair in body.Split('&')) {
				int eq = pair.IndexOf('=');
				string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				if (key == "request_type") {
					requestType = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
				}
			}
			if (requestType != "quests_list" && requestType != "quests_list_test") {
				Send(context.Response, 400, "text/plain", Encoding.UTF8.GetBytes("unknown request_type"));
				return;
			}
			List<string> folders = new List<string>();
			if (Directory.Exists(questsDir)) {
				foreach (string dir in Directory.GetDirectories(questsDir)) {
					if (File.Exists(Path.Combine(dir, "text.json"))) {
						folders.Add(Path.GetFileName(dir));
					}
				}
			}
			folders.Sort(StringComparer.Ordinal);
			MemoryStream stream = new MemoryStream();
			using (Utf8JsonWriter json = new Utf8JsonWriter(stream)) {
				json.WriteStartObject();
				json.WriteNumber("speed", speed);
				json.WriteNumber("offline_speed", offlineSpeed);
				json.WriteStartArray("quests");
				foreach (string folder in folders) {
					byte[] text = File.ReadAllBytes(Path.Combine(questsDir, folder, "text.json"));
					json.WriteStartObject();
					json.WriteString("quest_id", folder);
					json.WriteString("url", FolderUrl(folder));
					json.WriteString("data_hash", Convert.ToHexStringLower(MD5.HashData(text)));
					json.WriteEndObject();
				}
				json.WriteEndArray();
				json.WriteEndObject();
			}
			Send(context.Response, 200, "application/json", stream.ToArray());
		}

		void QuestFile(HttpListenerResponse response, string rest) {
			string[] parts = rest.Split('/');
			if (parts.Length != 2 || !PlainSegment(parts[0]) || !PlainSegment(parts[1])) {
				NotFound(response);
				return;
			}
			string file = Path.Combine(questsDir, parts[0], parts[1]);
			if (!File.Exists(file)) {
				NotFound(response);
				return;
			}
			byte[] data = File.ReadAllBytes(file);
			string ext = Path.GetExtension(parts[1]).ToLowerInvariant();
			if (parts[1] == "text.json") {
				data = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(data).Replace("{base}", FolderUrl(parts[0])));
			}
			string type = ext == ".json" ? "application/json" : ext == ".png" ? "image/png" : ext == ".wav" ? "audio/wav" : "application/octet-stream";
			Send(response, 200, type, data);
		}

		static bool PlainSegment(string s) {
			return s.Length > 0 && s != "." && s != ".." && s.IndexOfAny(new char[] { '\\', ':', '%' }) < 0 && s.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}

		string FolderUrl(string folder) {
			return "http://127.0.0.1:" + Port + "/quests/" + folder + "/";
		}

		static void NotFound(HttpListenerResponse response) {
			Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
		}

		static void Send(HttpListenerResponse response, int status, string contentType, byte[] body) {
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.OutputStream.Close();
		}
	}
}
