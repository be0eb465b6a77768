using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using Taldavex.Functional;
using Taldavex.Promise;

namespace Taldavex
{
	/// <summary>
	/// A call to the server as a generated request builds it; the web handler sends it and hands
	/// back the reply text or the failure.
	/// </summary>
	public abstract class Request
	{
		public readonly string Method;
		public readonly string Path;
		public readonly Dictionary<string, object> Data;

		protected Request(string method, string path, Dictionary<string, object> data)
		{
			Method = method;
			Path = path;
			Data = data;
		}

		/// <summary>
		/// The parser of calls whose reply is kept as it is.
		/// </summary>
		public static Dictionary<string, object> DoNotParse(Dictionary<string, object> json)
		{
			return json;
		}

		/// <summary>
		/// The path, with a GET's data as its query: escaped key=value pairs, strings as they are
		/// and other values as JSON text.
		/// </summary>
		public string PathAndQuery
		{
			get
			{
				if (Method != "GET" || Data == null || Data.Count == 0)
					return Path;

				return Path + "?" + string.Join("&", Data.Select(pair => Uri.EscapeDataString(pair.Key) + "="
					+ Uri.EscapeDataString(pair.Value as string ?? Json.Serialize(pair.Value))));
			}
		}

		/// <summary>
		/// The data as JSON for every method but GET; null when there is nothing to send.
		/// </summary>
		public string Body
		{
			get { return Method == "GET" || Data == null ? null : Json.Serialize(Data); }
		}

		/// <summary>
		/// Called by the web handler with the reply text, or the failure of the transport.
		/// </summary>
		public abstract void Complete(Exceptional<string> reply);
	}

	public class Request<T> : Request
	{
		private readonly Func<Dictionary<string, object>, T> Parser;
		private readonly Deferred<T> Reply = new Deferred<T>();

		/// <summary>
		/// Resolves with the Response once the reply is in; a failure is kept in its Result.
		/// </summary>
		public readonly IPromise<Response<T>> P;

		public Request(string method, string path, Dictionary<string, object> data, Func<Dictionary<string, object>, T> parser)
			: base(method, path, data)
		{
			Parser = parser;
			P = Reply.Finally<Response<T>>(result => Exceptional<Response<T>>.Value(new Response<T>(result)));
		}

		public void Send(IContext ctx)
		{
			ctx.Run(ctx.WebHandler.Send(this));
		}

		public override void Complete(Exceptional<string> reply)
		{
			Reply.Complete(FunctionalExtensions.TryRun(() => Parser((Dictionary<string, object>)Json.Deserialize(reply.ThrowOrExtract()))));
		}
	}
}
