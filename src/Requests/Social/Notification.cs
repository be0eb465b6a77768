/*
 * Builds and sends HTTP requests that schedule, cancel and send notifications, in two sets. The
 * deprecated20151022 methods put only the recipient in the path. The newer methods put an appId
 * segment before the recipient. Each request method only assembles a Request from a verb, an
 * escaped path, an optional body dictionary and a reply parser. Its Send partner builds the same
 * request, calls Send with the given context and returns the request's promise. Schedule and
 * cancel replies stay typed as plain dictionaries, while send replies are parsed into a struct
 * holding one response string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;

using Taldavex;
using Taldavex.Promise;

namespace Taldavex.Requests.Social {
	/// <summary>
	/// The class is static and holds no state, so the methods may be called in any order, and each
	/// call builds a fresh Request.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Taldavex:social-notification", "0.0.1")]
	public static class Notification {
		#region Requests
		
		/// <summary>
		/// Schedule notification for future sending
		/// </summary>
		public static Request<global::System.Collections.Generic.Dictionary<string, object>> Schedule_deprecated20151022Request(long time, string recipientId, string template, string href) {
			// Only recipientId goes into the path. Uri.EscapeDataString percent-encodes it, so
			// recipientId "u 7/b" gives "/r/schedule/u%207%2Fb" and a slash cannot add a segment.
			// A null recipientId makes EscapeDataString throw ArgumentNullException before any
			// request exists.
			string path = string.Join("", new string[] {
				"/r/schedule/",
				global::System.Uri.EscapeDataString(recipientId),
			});
			// The scheduling details travel in the body, not the path. time is boxed as a long,
			// and a null template or href is stored as a null entry rather than left out.
			var body = new global::System.Collections.Generic.Dictionary<string, object> {
				{ "time", time },
				{ "template", template },
				{ "href", href },
			};
			// PUT, with Request.DoNotParse in place of a struct parser, so the reply is typed as a
			// plain string-to-object dictionary.
			return new Request<global::System.Collections.Generic.Dictionary<string, object>>("PUT", path, body, Request.DoNotParse);
		}
		/// <summary>
		/// Builds the same request as Schedule_deprecated20151022Request, starts it with Send on
		/// ctx and hands back its promise P, so callers wait on the promise rather than on this
		/// method.
		/// </summary>
		public static IPromise<Response<global::System.Collections.Generic.Dictionary<string, object>>> SendSchedule_deprecated20151022Request(IContext ctx, long time, string recipientId, string template, string href) {
			var request = Schedule_deprecated20151022Request(time, recipientId, template, href);
			request.Send(ctx);
			return request.P;
		}
		
		/// <summary>
		/// Cancel last notification for a user of a specific send.
		/// </summary>
		public static Request<global::System.Collections.Generic.Dictionary<string, object>> Cancel_deprecated20151022Request(string recipientId, string template, string href) {
			// The path has the same shape as the schedule path but sits under /r/cancel/, with the
			// same escaping and null rule for recipientId.
			string path = string.Join("", new string[] {
				"/r/cancel/",
				global::System.Uri.EscapeDataString(recipientId),
			});
			// The body matches the schedule body minus time.
			var body = new global::System.Collections.Generic.Dictionary<string, object> {
				{ "template", template },
				{ "href", href },
			};
			// Cancelling uses POST where scheduling uses PUT, and the reply is again left as a
			// dictionary.
			return new Request<global::System.Collections.Generic.Dictionary<string, object>>("POST", path, body, Request.DoNotParse);
		}
		/// <summary>
		/// Builds the cancel request, sends it on ctx and returns its promise.
		/// </summary>
		public static IPromise<Response<global::System.Collections.Generic.Dictionary<string, object>>> SendCancel_deprecated20151022Request(IContext ctx, string recipientId, string template, string href) {
			var request = Cancel_deprecated20151022Request(recipientId, template, href);
			request.Send(ctx);
			return request.P;
		}
		
		/// <summary>
		/// Send notification
		/// </summary>
		public static Request<Send_deprecated20151022Response> Send_deprecated20151022Request(string recipientId, string template, string href) {
			// Every argument goes into the path, each escaped on its own. recipientId "u1",
			// template "t" and href "a/b" give "/r/send/u1/t/a%2Fb".
			string path = string.Join("", new string[] {
				"/r/send/",
				global::System.Uri.EscapeDataString(recipientId),
				"/",
				global::System.Uri.EscapeDataString(template),
				"/",
				global::System.Uri.EscapeDataString(href),
			});
			// A GET carries no body, so the data stays null.
			// The reply is parsed into Send_deprecated20151022Response. A reply without a
			// "response" key makes the promise carry the parse exception.
			return new Request<Send_deprecated20151022Response>("GET", path, null, Send_deprecated20151022Response.ParseJson);
		}
		/// <summary>
		/// Builds the send request, sends it on ctx and returns the promise of the parsed reply.
		/// </summary>
		public static IPromise<Response<Send_deprecated20151022Response>> SendSend_deprecated20151022Request(IContext ctx, string recipientId, string template, string href) {
			var request = Send_deprecated20151022Request(recipientId, template, href);
			request.Send(ctx);
			return request.P;
		}
		
		/// <summary>
		/// Schedule notification for future sending
		/// </summary>
		public static Request<global::System.Collections.Generic.Dictionary<string, object>> ScheduleRequest(long time, string appId, string recipientId, string template, string href) {
			// The path is the same as the deprecated one with appId placed first. appId "a1" and
			// recipientId "u 7" give "/r/schedule/a1/u%207". If either value is null, the escaping
			// throws.
			string path = string.Join("", new string[] {
				"/r/schedule/",
				global::System.Uri.EscapeDataString(appId),
				"/",
				global::System.Uri.EscapeDataString(recipientId),
			});
			var body = new global::System.Collections.Generic.Dictionary<string, object> {
				{ "time", time },
				{ "template", template },
				{ "href", href },
			};
			return new Request<global::System.Collections.Generic.Dictionary<string, object>>("PUT", path, body, Request.DoNotParse);
		}
		/// <summary>
		/// Builds the app-scoped schedule request, sends it on ctx and returns its promise.
		/// </summary>
		public static IPromise<Response<global::System.Collections.Generic.Dictionary<string, object>>> SendScheduleRequest(IContext ctx, long time, string appId, string recipientId, string template, string href) {
			var request = ScheduleRequest(time, appId, recipientId, template, href);
			request.Send(ctx);
			return request.P;
		}
		
		/// <summary>
		/// Cancel last notification for a user of a specific send.
		/// </summary>
		public static Request<global::System.Collections.Generic.Dictionary<string, object>> CancelRequest(string appId, string recipientId, string template, string href) {
			// The app-scoped cancel path has two escaped segments, appId and then recipientId. The
			// body below omits time, like the deprecated cancel.
			string path = string.Join("", new string[] {
				"/r/cancel/",
				global::System.Uri.EscapeDataString(appId),
				"/",
				global::System.Uri.EscapeDataString(recipientId),
			});
			var body = new global::System.Collections.Generic.Dictionary<string, object> {
				{ "template", template },
				{ "href", href },
			};
			return new Request<global::System.Collections.Generic.Dictionary<string, object>>("POST", path, body, Request.DoNotParse);
		}
		public static IPromise<Response<global::System.Collections.Generic.Dictionary<string, object>>> SendCancelRequest(IContext ctx, string appId, string recipientId, string template, string href) {
			var request = CancelRequest(appId, recipientId, template, href);
			request.Send(ctx);
			return request.P;
		}
		
		/// <summary>
		/// Send notification
		/// </summary>
		public static Request<SendResponse> SendRequest(string appId, string recipientId, string template, string href) {
			// There are four escaped segments in a fixed order. appId "a1", recipientId "u1",
			// template "t" and href "x y" give "/r/send/a1/u1/t/x%20y".
			string path = string.Join("", new string[] {
				"/r/send/",
				global::System.Uri.EscapeDataString(appId),
				"/",
				global::System.Uri.EscapeDataString(recipientId),
				"/",
				global::System.Uri.EscapeDataString(template),
				"/",
				global::System.Uri.EscapeDataString(href),
			});
			// A GET with no body. The reply is parsed by SendResponse.ParseJson.
			return new Request<SendResponse>("GET", path, null, SendResponse.ParseJson);
		}
		public static IPromise<Response<SendResponse>> SendSendRequest(IContext ctx, string appId, string recipientId, string template, string href) {
			var request = SendRequest(appId, recipientId, template, href);
			request.Send(ctx);
			return request.P;
		}
		#endregion
		#region Structs
		
		[StructLayout(LayoutKind.Sequential)]
		public struct Send_deprecated20151022Response {
			/// <summary>
			/// The field is hidden from the debugger, so only the Response property shows when
			/// inspecting a value.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			/// <summary>
			/// Notification data send response
			/// </summary>
			string response;
			/// <summary>
			/// Notification data send response
			/// </summary>
			public string Response {
				get { return response; }
				set { response = value; }
			}
			
			/// <summary>
			/// Reads only the "response" key and ignores any others. The indexer throws
			/// KeyNotFoundException if the key is missing, and the cast throws InvalidCastException
			/// if the value is not a string. A JSON null becomes a null Response.
			/// </summary>
			public static Send_deprecated20151022Response ParseJson(global::System.Collections.Generic.Dictionary<string, object> json) {
				return new Send_deprecated20151022Response {
					Response = (string)json["response"],
				};
			}
			
			private static void AOT_Fix() {
				Deferred<Send_deprecated20151022Response> deferred = null;
				global::System.Func<global::Taldavex.Functional.Exceptional<Send_deprecated20151022Response>, global::Taldavex.Functional.Exceptional<Response<Send_deprecated20151022Response>>> finalizer = null;
				deferred.Finally<Response<Send_deprecated20151022Response>>(finalizer);
			}
		}
		
		[StructLayout(LayoutKind.Sequential)]
		public struct SendResponse {
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			/// <summary>
			/// Notification data send response
			/// </summary>
			string response;
			/// <summary>
			/// Notification data send response
			/// </summary>
			public string Response {
				get { return response; }
				set { response = value; }
			}
			
			/// <summary>
			/// Follows the same rules as the deprecated parser: "response" must be present and hold
			/// a string or null.
			/// </summary>
			public static SendResponse ParseJson(global::System.Collections.Generic.Dictionary<string, object> json) {
				return new SendResponse {
					Response = (string)json["response"],
				};
			}
			
			private static void AOT_Fix() {
				Deferred<SendResponse> deferred = null;
				global::System.Func<global::Taldavex.Functional.Exceptional<SendResponse>, global::Taldavex.Functional.Exceptional<Response<SendResponse>>> finalizer = null;
				deferred.Finally<Response<SendResponse>>(finalizer);
			}
		}
	}
	#endregion
}
