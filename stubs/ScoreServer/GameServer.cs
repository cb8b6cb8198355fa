// Stand-in for the game's web server (the real PHP server cannot be had):
// a small in-memory HTTP server on loopback that answers the game's PHP routes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ScoreServer {
	public class GameServer : IDisposable {
		private readonly object gate = new object();
		private readonly string key;
		private readonly HashSet<string> names = new HashSet<string>(StringComparer.Ordinal);
		private readonly Dictionary<string, Dictionary<string, float>> suites =
			new Dictionary<string, Dictionary<string, float>>(StringComparer.Ordinal);
		private readonly List<Dictionary<string, string>> analytics = new List<Dictionary<string, string>>();
		private HttpListener listener;
		private Thread thread;

		public GameServer() {
			string k = Environment.GetEnvironmentVariable("SCORE_SERVER_KEY");
			key = string.IsNullOrEmpty(k) ? "YOUR_SECRET_KEY" : k;
		}

		public string Url { get; private set; }

		public int AnalyticsCount {
			get { lock (gate) return analytics.Count; }
		}

		public string Start(int port = 0) {
			if (port == 0) {
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Url = "http://127.0.0.1:" + port;
			listener = new HttpListener();
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			HttpListener l = listener;
			thread = new Thread(() => Loop(l)) { IsBackground = true, Name = "ScoreServer" };
			thread.Start();
			return Url;
		}

		public void Stop() {
			HttpListener l = listener;
			listener = null;
			if (l == null) return;
			try { l.Stop(); l.Close(); } catch (Exception) { }
			if (thread != null && thread != Thread.CurrentThread) thread.Join(2000);
			thread = null;
		}

		public void Dispose() {
			Stop();
		}

		private void Loop(HttpListener l) {
			while (true) {
				HttpListenerContext ctx;
				try { ctx = l.GetContext(); }
				catch (Exception) { return; } // listener stopped
				try {
					int status = 200;
					string body = Handle(ctx.Request.Url.AbsolutePath, ParseQuery(ctx.Request.Url.Query), ref status);
					byte[] bytes = Encoding.UTF8.GetBytes(body);
					ctx.Response.StatusCode = status;
					ctx.Response.ContentType = "text/plain; charset=utf-8";
					ctx.Response.ContentLength64 = bytes.Length;
					ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
					ctx.Response.Close();
				}
				catch (Exception) {
					try { ctx.Response.Abort(); } catch (Exception) { }
				}
			}
		}

		private static Dictionary<string, string> ParseQuery(string query) {
			Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.Ordinal);
			if (query.StartsWith("?")) query = query.Substring(1);
			foreach (string piece in query.Split('&')) {
				if (piece.Length == 0) continue;
				int eq = piece.IndexOf('=');
				string name = eq < 0 ? piece : piece.Substring(0, eq);
				string value = eq < 0 ? "" : piece.Substring(eq + 1);
				result[Decode(name)] = Decode(value);
			}
			return result;
		}

		private static string Decode(string s) {
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		private static string Get(Dictionary<string, string> q, string name) {
			string v;
			return q.TryGetValue(name, out v) ? v : "";
		}

		private string Md5Hex(string s) {
			return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
		}

		private string Handle(string path, Dictionary<string, string> q, ref int status) {
			string name = Get(q, "name");
			string suite = Get(q, "suite");
			lock (gate) {
				switch (path) {
					case "/testconnection.php":
						return "connected";
					case "/addname.php":
						if (Get(q, "hash") != Md5Hex(name + key)) { status = 403; return "BAD HASH"; }
						return names.Add(name) ? "1" : "DUPLICATE";
					case "/addscore.php": {
						string score = Get(q, "score");
						if (Get(q, "hash") != Md5Hex(name + score + suite + key)) { status = 403; return "BAD HASH"; }
						float time;
						if (float.TryParse(score, NumberStyles.Float, CultureInfo.InvariantCulture, out time)) {
							Dictionary<string, float> times;
							if (!suites.TryGetValue(suite, out times)) suites[suite] = times = new Dictionary<string, float>(StringComparer.Ordinal);
							float old;
							if (!times.TryGetValue(name, out old) || time < old) times[name] = time;
						}
						return "1";
					}
					case "/countrows.php":
						return Ranked(suite).Count.ToString(CultureInfo.InvariantCulture);
					case "/grabrank.php": {
						int index = Ranked(suite).FindIndex(e => e.Key == name);
						return (index + 1).ToString(CultureInfo.InvariantCulture);
					}
					case "/display.php": {
						int offset;
						if (!int.TryParse(Get(q, "offset"), NumberStyles.Integer, CultureInfo.InvariantCulture, out offset) || offset < 0) offset = 0;
						return string.Join("\n", Ranked(suite).Skip(offset).Take(10)
							.Select(e => e.Key + "\t" + e.Value.ToString("R", CultureInfo.InvariantCulture)));
					}
					case "/addlevelanalytics.php":
						if (Get(q, "hash") != Md5Hex(name + key)) { status = 403; return "BAD HASH"; }
						analytics.Add(q);
						return "1";
					default:
						status = 404;
						return "NOT FOUND";
				}
			}
		}

		// Entries of a suite, lowest time first, ties broken by name (ordinal). Call under the lock.
		private List<KeyValuePair<string, float>> Ranked(string suite) {
			Dictionary<string, float> times;
			if (!suites.TryGetValue(suite, out times)) return new List<KeyValuePair<string, float>>();
			return times.OrderBy(e => e.Value).ThenBy(e => e.Key, StringComparer.Ordinal).ToList();
		}
	}
}
