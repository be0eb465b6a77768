// A plain stand-in for the game's backend server, not a rebuild of it: an HttpListener on
// 127.0.0.1 at a free port that records each request and answers with the JSON its caller set
// for "METHOD /path". Store receipt checks answer {"valid": false} (unpaid) unless a test's own
// call sets another reply; any other path answers an echo of what it received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MiniJSON;

namespace Stubs
{
	public class GameServer : IDisposable
	{
		/// <summary>
		/// What one request brought: its method, unescaped path, query and decoded JSON body.
		/// </summary>
		public class Received
		{
			public string Method;
			public string Path;
			public Dictionary<string, object> Query;
			public object Body;
		}

		private readonly HttpListener Listener = new HttpListener();
		private readonly Dictionary<string, KeyValuePair<int, string>> Replies = new Dictionary<string, KeyValuePair<int, string>>();
		private readonly List<Received> Requests = new List<Received>();

		public readonly string Url;

		public GameServer()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();

			Listener.Prefixes.Add(Url);
			Listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Sets the reply to "METHOD /path".
		/// </summary>
		public void Reply(string methodAndPath, string json, int status = 200)
		{
			lock (Replies)
				Replies[methodAndPath] = new KeyValuePair<int, string>(status, json);
		}

		/// <summary>
		/// The request received last.
		/// </summary>
		public Received Last
		{
			get { lock (Requests) return Requests[Requests.Count - 1]; }
		}

		public void Dispose()
		{
			Listener.Close();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = Listener.GetContext(); }
				catch (Exception) { return; }

				Answer(context);
			}
		}

		private void Answer(HttpListenerContext context)
		{
			var request = context.Request;
			string text;
			using (var reader = new StreamReader(request.InputStream))
				text = reader.ReadToEnd();

			var query = new Dictionary<string, object>();
			foreach (string key in request.QueryString)
				query[key] = request.QueryString[key];

			var received = new Received
			{
				Method = request.HttpMethod,
				Path = Uri.UnescapeDataString(request.RawUrl.Split('?')[0]),
				Query = query,
				Body = text.Length > 0 ? Json.Deserialize(text) : null,
			};
			lock (Requests)
				Requests.Add(received);

			KeyValuePair<int, string> reply;
			bool set;
			lock (Replies)
				set = Replies.TryGetValue(received.Method + " " + received.Path, out reply);
			if (!set && (received.Path.StartsWith("/store/") || received.Path == "/r/receipt"))
				reply = new KeyValuePair<int, string>(200, "{\"valid\": false}");
			else if (!set)
				reply = new KeyValuePair<int, string>(200, Json.Serialize(new Dictionary<string, object> {
					{ "method", received.Method }, { "path", received.Path }, { "query", received.Query }, { "body", received.Body } }));

			var bytes = Encoding.UTF8.GetBytes(reply.Value);
			context.Response.StatusCode = reply.Key;
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}
}
