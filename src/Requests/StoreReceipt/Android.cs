/*
 * Builds and sends one POST request to /store/android/receipt carrying a receipt, its signature
 * and swrveUser, and reads back a single validity flag. SendVerifyReceiptRequest builds the
 * request with VerifyReceiptRequest, sends it on the given context and returns the promise that
 * ParseJson's result completes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;

using Taldavex;
using Taldavex.Promise;

namespace Taldavex.Requests.StoreReceipt {
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Taldavex:storeReceipt-android", "0.0.1")]
	public static class Android {
		#region Requests
		
		/// <summary>
		/// verify receipt
		/// </summary>
		public static Request<VerifyReceiptResponse> VerifyReceiptRequest(string receipt, string signature, string swrveUser) {
			// The path is fixed, so no argument is escaped. The receipt and its signature go
			// together in the body, where the server can check one against the other.
			string path = string.Join("", new string[] {
				"/store/android/receipt",
			});
			var body = new global::System.Collections.Generic.Dictionary<string, object> {
				{ "receipt", receipt },
				{ "signature", signature },
				{ "swrveUser", swrveUser },
			};
			return new Request<VerifyReceiptResponse>("POST", path, body, VerifyReceiptResponse.ParseJson);
		}
		public static IPromise<Response<VerifyReceiptResponse>> SendVerifyReceiptRequest(IContext ctx, string receipt, string signature, string swrveUser) {
			var request = VerifyReceiptRequest(receipt, signature, swrveUser);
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
			/// The reply needs a "valid" key holding a bool. If the key is missing the indexer
			/// throws, and if the value is null or of another type the cast throws, rather than
			/// yielding false.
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
