/*
 * Builds and sends two kinds of request. One verifies a receipt, with swrveUser in the path and
 * signedrequest in the body. The other is a callback GET carrying "hub.mode" and "hub.challenge".
 * Each request method only assembles the Request, and its Send partner sends it on the given
 * context and returns the promise. Receipt replies are parsed into a validity flag. Callback
 * replies are parsed into a raw string plus a flag that says whether that string should be
 * returned as is.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;

using Taldavex;
using Taldavex.Promise;

namespace Taldavex.Requests.StoreReceipt {
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Taldavex:storeReceipt-facebook", "0.0.1")]
	public static class Facebook {
		#region Requests
		
		/// <summary>
		/// verify receipt
		/// </summary>
		public static Request<VerifyReceiptResponse> VerifyReceiptRequest(string signedrequest, string swrveUser) {
			// swrveUser is the only path segment and is escaped, so "p q" gives
			// "/store/facebook/receipt/p%20q". A null value throws ArgumentNullException here.
			string path = string.Join("", new string[] {
				"/store/facebook/receipt/",
				global::System.Uri.EscapeDataString(swrveUser),
			});
			// The body holds only signedrequest, under the key written all in lower case.
			var body = new global::System.Collections.Generic.Dictionary<string, object> {
				{ "signedrequest", signedrequest },
			};
			return new Request<VerifyReceiptResponse>("POST", path, body, VerifyReceiptResponse.ParseJson);
		}
		public static IPromise<Response<VerifyReceiptResponse>> SendVerifyReceiptRequest(IContext ctx, string signedrequest, string swrveUser) {
			var request = VerifyReceiptRequest(signedrequest, swrveUser);
			request.Send(ctx);
			return request.P;
		}
		
		/// <summary>
		/// verify receipt callback
		/// </summary>
		public static Request<CallbackResponse> CallbackRequest(string hub_mode, string hub_challenge) {
			string path = string.Join("", new string[] {
				"/store/facebook/callback",
			});
			// The keys contain dots, while the parameters use underscores. The dictionary keys,
			// not the parameter names, are what the request carries.
			var body = new global::System.Collections.Generic.Dictionary<string, object> {
				{ "hub.mode", hub_mode },
				{ "hub.challenge", hub_challenge },
			};
			// This is a GET that still passes the dictionary as its data. How it is sent depends
			// on Request.
			return new Request<CallbackResponse>("GET", path, body, CallbackResponse.ParseJson);
		}
		public static IPromise<Response<CallbackResponse>> SendCallbackRequest(IContext ctx, string hub_mode, string hub_challenge) {
			var request = CallbackRequest(hub_mode, hub_challenge);
			request.Send(ctx);
			return request.P;
		}
		#endregion
		#region Structs
		
		[StructLayout(LayoutKind.Sequential)]
		public struct VerifyReceiptResponse {
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			bool valid;
			public bool Valid {
				get { return valid; }
				set { valid = value; }
			}
			
			/// <summary>
			/// Same rule as the other receipt parsers: "valid" must be present and be a bool, or
			/// the parse throws.
			/// </summary>
			public static VerifyReceiptResponse ParseJson(global::System.Collections.Generic.Dictionary<string, object> json) {
				return new VerifyReceiptResponse {
					Valid = (bool)json["valid"],
				};
			}
			
			private static void AOT_Fix() {
				Deferred<VerifyReceiptResponse> deferred = null;
				global::System.Func<global::Taldavex.Functional.Exceptional<VerifyReceiptResponse>, global::Taldavex.Functional.Exceptional<Response<VerifyReceiptResponse>>> finalizer = null;
				deferred.Finally<Response<VerifyReceiptResponse>>(finalizer);
			}
		}
		
		[StructLayout(LayoutKind.Sequential)]
		public struct CallbackResponse {
			/// <summary>
			/// The field is hidden from the debugger, so only the Raw property shows.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			/// <summary>
			/// hub_challenge back to facebook server if hub_mode is 'subscription'
			/// </summary>
			string raw;
			/// <summary>
			/// hub_challenge back to facebook server if hub_mode is 'subscription'
			/// </summary>
			public string Raw {
				get { return raw; }
				set { raw = value; }
			}
			
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			/// <summary>
			/// if raw should be sent back
			/// </summary>
			bool rawOutput;
			/// <summary>
			/// if raw should be sent back
			/// </summary>
			public bool RawOutput {
				get { return rawOutput; }
				set { rawOutput = value; }
			}
			
			/// <summary>
			/// Both keys must be present. "raw" may be null, but "rawOutput" must be a boxed bool,
			/// or the unboxing cast throws.
			/// </summary>
			public static CallbackResponse ParseJson(global::System.Collections.Generic.Dictionary<string, object> json) {
				return new CallbackResponse {
					Raw = (string)json["raw"],
					RawOutput = (bool)json["rawOutput"],
				};
			}
			
			private static void AOT_Fix() {
				Deferred<CallbackResponse> deferred = null;
				global::System.Func<global::Taldavex.Functional.Exceptional<CallbackResponse>, global::Taldavex.Functional.Exceptional<Response<CallbackResponse>>> finalizer = null;
				deferred.Finally<Response<CallbackResponse>>(finalizer);
			}
		}
	}
	#endregion
}
