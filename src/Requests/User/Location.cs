/*
 * Fetches a location record from a fixed path with a bodiless GET and parses it into country,
 * region and city strings. ExtractLocationRequest takes no arguments and only assembles the
 * request. SendExtractLocationRequest sends it on the given context and returns the promise of the
 * parsed reply.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;

using Taldavex;
using Taldavex.Promise;

namespace Taldavex.Requests.User {
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Taldavex:user-location", "0.0.1")]
	public static class Location {
		#region Requests
		
		/// <summary>
		/// Extract location from geo ip (Country, Region, City)
		/// </summary>
		public static Request<ExtractLocationResponse> ExtractLocationRequest() {
			// There are no arguments and the path is fixed, so every call builds an identical
			// request.
			string path = string.Join("", new string[] {
				"/r/location",
			});
			// A GET without a body, so the data is null.
			return new Request<ExtractLocationResponse>("GET", path, null, ExtractLocationResponse.ParseJson);
		}
		/// <summary>
		/// Builds the location request, sends it on ctx and returns its promise.
		/// </summary>
		public static IPromise<Response<ExtractLocationResponse>> SendExtractLocationRequest(IContext ctx) {
			var request = ExtractLocationRequest();
			request.Send(ctx);
			return request.P;
		}
		#endregion
		#region Structs
		
		[StructLayout(LayoutKind.Sequential)]
		public struct ExtractLocationResponse {
			/// <summary>
			/// The field is hidden from the debugger, so only the Country property shows. The same
			/// applies to region and city.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			string country;
			public string Country {
				get { return country; }
				set { country = value; }
			}
			
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			string region;
			public string Region {
				get { return region; }
				set { region = value; }
			}
			
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			string city;
			public string City {
				get { return city; }
				set { city = value; }
			}
			
			/// <summary>
			/// All three keys must be present, or the indexer throws KeyNotFoundException. Each
			/// value may be a string or null, and any other type makes the cast throw. Extra keys
			/// in the reply are ignored.
			/// </summary>
			public static ExtractLocationResponse ParseJson(global::System.Collections.Generic.Dictionary<string, object> json) {
				return new ExtractLocationResponse {
					Country = (string)json["country"],
					Region = (string)json["region"],
					City = (string)json["city"],
				};
			}
			
			private static void AOT_Fix() {
				Deferred<ExtractLocationResponse> deferred = null;
				global::System.Func<global::Taldavex.Functional.Exceptional<ExtractLocationResponse>, global::Taldavex.Functional.Exceptional<Response<ExtractLocationResponse>>> finalizer = null;
				deferred.Finally<Response<ExtractLocationResponse>>(finalizer);
			}
		}
	}
	#endregion
}
