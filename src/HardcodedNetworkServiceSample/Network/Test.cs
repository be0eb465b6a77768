using System;
using System.Collections.Generic;
using Taldavex;
using Taldavex.Promise;
using Taldavex.Functional;

namespace Taldavex.HardcodedNetworkServiceSample.Network
{
[System.CodeDom.Compiler.GeneratedCode("Taldavex:network-test", "0.0.1")]
public static class Test
{
	public static Request<TimeResponse> TimeRequest(Dictionary<string, object> data)
	{
		var path = string.Join("", new [] { "/r/time" });
		return new Request<TimeResponse>("GET", path, data, TimeResponse.ParseJson);
	}
	public static IPromise<Response<TimeResponse>> SendTimeRequest(IContext ctx, Dictionary<string, object> data)
	{
		var req = TimeRequest(data);
		req.Send(ctx);
		return req.P;
	}
	public static Request<Dictionary<string, object>> EchoRequest(Dictionary<string, object> data)
	{
		var path = string.Join("", new [] { "/r/echo" });
		return new Request<Dictionary<string, object>>("POST", path, data, Request.DoNotParse);
	}
	public static IPromise<Response<Dictionary<string, object>>> SendEchoRequest(IContext ctx, Dictionary<string, object> data)
	{
		var req = EchoRequest(data);
		req.Send(ctx);
		return req.P;
	}
	public static Request<Dictionary<string, object>> MsgRequest(string userId, string targetUserId, string text)
	{
		var path = string.Join("", new [] { "/r/", Uri.EscapeDataString(userId), "/notify/", Uri.EscapeDataString(targetUserId) });
		Dictionary<string, object> data;
		data = new Dictionary<string, object> {{"text", text}};
		return new Request<Dictionary<string, object>>("POST", path, data, Request.DoNotParse);
	}
	public static IPromise<Response<Dictionary<string, object>>> SendMsgRequest(IContext ctx, string userId, string targetUserId, string text)
	{
		var req = MsgRequest(userId, targetUserId, text);
		req.Send(ctx);
		return req.P;
	}
	public static Request<ShowSessionResponse> ShowSessionRequest()
	{
		var path = string.Join("", new [] { "/r/session" });
		return new Request<ShowSessionResponse>("GET", path, null, ShowSessionResponse.ParseJson);
	}
	public static IPromise<Response<ShowSessionResponse>> SendShowSessionRequest(IContext ctx)
	{
		var req = ShowSessionRequest();
		req.Send(ctx);
		return req.P;
	}
	public static Request<Dictionary<string, object>> ShowConfigRequest()
	{
		var path = string.Join("", new [] { "/r/config" });
		return new Request<Dictionary<string, object>>("GET", path, null, Request.DoNotParse);
	}
	public static IPromise<Response<Dictionary<string, object>>> SendShowConfigRequest(IContext ctx)
	{
		var req = ShowConfigRequest();
		req.Send(ctx);
		return req.P;
	}
	public struct TimeResponse
	{
		public DateTime Time {
			get;
			set;
		}
		public static TimeResponse ParseJson(Dictionary<string, object> json)
		{
			return new TimeResponse{
				Time = json["time"] is DateTime? (DateTime)json["time"]: DateTime.Parse((string)json["time"]),
			};
		}
		private static void AOT_Fix()
		{
			Deferred<TimeResponse> deferred = null;
			Func<Exceptional<TimeResponse>, Exceptional<Response<TimeResponse>>> func = null;
			deferred.Finally<Response<TimeResponse>>(func);
		}
	}
	public struct ShowSessionResponse
	{
		public string Session {
			get;
			set;
		}
		public int Ttl {
			get;
			set;
		}
		public static ShowSessionResponse ParseJson(Dictionary<string, object> json)
		{
			return new ShowSessionResponse{
				Session = (string) json["session"],
				Ttl = (int)(long) json["ttl"],
			};
		}
		private static void AOT_Fix()
		{
			Deferred<ShowSessionResponse> deferred = null;
			Func<Exceptional<ShowSessionResponse>, Exceptional<Response<ShowSessionResponse>>> func = null;
			deferred.Finally<Response<ShowSessionResponse>>(func);
		}
	}
}
}
