/*
 * Builds and sends one POST request that submits a receipt for checking and reads back whether it
 * is valid. VerifyReceiptRequest places userId, receipt and swrveUser in the body under a fixed
 * path. SendVerifyReceiptRequest builds that request, sends it on the given context and returns
 * its promise, whose result ParseJson fills from the reply.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;

using Taldavex;
using Taldavex.Promise;

namespace Taldavex.Requests.StoreReceipt {
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Taldavex:storeReceipt-amazon", "0.0.1")]
	public static class Amazon {
		#region Requests
		
		/// <summary>
		/// verify receipt
		/// </summary>
		public static Request<VerifyReceiptResponse> VerifyReceiptRequest(string userId, string receipt, string swrveUser) {
			// The path has no variable segment, so nothing is escaped. All three arguments travel
			// in the body, and null ones are kept as null entries.
			string path = string.Join("", new string[] {
				"/r/receipt",
			});
			var body = new global::System.Collections.Generic.Dictionary<string, object> {
				{ "userId", userId },
				{ "receipt", receipt },
				{ "swrveUser", swrveUser },
			};
			return new Request<VerifyReceiptResponse>("POST", path, body, VerifyReceiptResponse.ParseJson);
		}
		public static IPromise<Response<VerifyReceiptResponse>> SendVerifyReceiptRequest(IContext ctx, string userId, string receipt, string swrveUser) {
			var request = VerifyReceiptRequest(userId, receipt, swrveUser);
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
			/// "valid" must hold a boxed bool. A missing key throws KeyNotFoundException, and a
			/// null or non-bool value makes the unboxing cast throw, so a bad reply never silently
			/// reads as false.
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
	}
	#endregion
}
