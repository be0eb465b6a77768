/*
 * Builds and sends one POST request to /store/ios/receipt, carrying a production flag, the receipt
 * and swrveUser, and reads back whether the receipt is valid. SendVerifyReceiptRequest builds the
 * request, sends it on the given context and returns the promise that ParseJson's result
 * completes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;

using Taldavex;
using Taldavex.Promise;

namespace Taldavex.Requests.StoreReceipt {
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Taldavex:storeReceipt-ios", "0.0.1")]
	public static class Ios {
		#region Requests
		
		/// <summary>
		/// verify receipt
		/// </summary>
		public static Request<VerifyReceiptResponse> VerifyReceiptRequest(bool production, string receipt, string swrveUser) {
			// The path is fixed, so no argument needs escaping, and a null receipt or swrveUser
			// simply becomes a null body entry.
			string path = string.Join("", new string[] {
				"/store/ios/receipt",
			});
			// production is boxed as a bool in the body, so it goes out as a true or false value
			// rather than a string.
			var body = new global::System.Collections.Generic.Dictionary<string, object> {
				{ "production", production },
				{ "receipt", receipt },
				{ "swrveUser", swrveUser },
			};
			return new Request<VerifyReceiptResponse>("POST", path, body, VerifyReceiptResponse.ParseJson);
		}
		public static IPromise<Response<VerifyReceiptResponse>> SendVerifyReceiptRequest(IContext ctx, bool production, string receipt, string swrveUser) {
			var request = VerifyReceiptRequest(production, receipt, swrveUser);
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
			/// "valid" must be present and hold a bool. Otherwise the indexer or the unboxing cast
			/// throws and no result is produced.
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
