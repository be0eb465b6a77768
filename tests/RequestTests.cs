/*
 * Checks every request wrapper against the HTTP test server reached through Helpers.Server. A test
 * registers a canned reply for a route, runs the request through the context, then checks the
 * typed result and what the server received: method, path, query and JSON body. A route with no
 * canned reply answers with an echo of the request, a dictionary with method, path, query and
 * body, which the transport tests read directly. Further tests cover failed transports and the
 * alias cache in AliasProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using MiniJSON;
using Stubs;
using Taldavex.Requests.Entity;
using Taldavex.Requests.External;
using Taldavex.Requests.Facebook;
using Taldavex.Requests.Network;
using Taldavex.Requests.Rcstools;
using Taldavex.Requests.Social;
using Taldavex.Requests.StoreReceipt;
using Taldavex.Requests.User;
using Xunit;
using NetworkTest = Taldavex.HardcodedNetworkServiceSample.Network.Test;
using StoreFacebook = Taldavex.Requests.StoreReceipt.Facebook;

namespace Taldavex.Tests
{
	/// <summary>
	/// Each request class sends its calls to the stand-in server. JSON here is written with single
	/// quotes.
	/// </summary>
	public class RequestTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets a fresh context. The server
		/// behind Helpers.Server is shared.
		/// </summary>
		private readonly Example.Context ctx = Helpers.NewContext();

		/// <summary>
		/// Also needed for paths, since array arguments appear in paths as JSON text, for example
		/// ['u3'].
		/// </summary>
		static string Quoted(string json)
		{
			return json.Replace('\'', '"');
		}

		/// <summary>
		/// The route key is "METHOD path", and it is converted the same way as the body.
		/// </summary>
		static void Reply(string methodAndPath, string json)
		{
			Helpers.Server.Reply(Quoted(methodAndPath), Quoted(json));
		}

		/// <summary>
		/// Checks what the server saw last: method, unescaped path and JSON body.
		/// </summary>
		static void Seen(string method, string path, string body = "null")
		{
			var last = Helpers.Server.Last;
			Assert.Equal(method, last.Method);
			Assert.Equal(Quoted(path), last.Path);
			Assert.Equal(Quoted(body), Json.Serialize(last.Body));
		}

		T Value<T>(Promise.IPromise<Response<T>> promise)
		{
			// Call runs the promise to completion. ThrowOrExtract rethrows a failed result, so any
			// request failure fails the test with its own exception.
			return ctx.Call(promise).Result.ThrowOrExtract();
		}

		[Fact]
		public void TransportPutsGetDataInTheQueryAndOtherDataInTheBody()
		{
			// With GET, every value goes into the query as a string: 2 becomes "2" and the array
			// becomes its JSON text. The body stays null. "a b&c" comes back intact, so the space
			// and ampersand survive query encoding.
			var get = Value(Status.SendStatusRequest(ctx, new Dictionary<string, object> { { "name", "a b&c" }, { "count", 2 }, { "ids", new[] { "x" } } }));
			Assert.Equal(Quoted("{'name':'a b&c','count':'2','ids':'[\\'x\\']'}"), Json.Serialize(get["query"]));
			Assert.Null(get["body"]);

			// With POST, the query is empty and the data travels as the JSON body. Numbers parse
			// back as long, so 1 returns as 1L.
			var post = Value(NetworkTest.SendEchoRequest(ctx, new Dictionary<string, object> { { "n", 1 } }));
			Assert.Equal("POST", post["method"]);
			Assert.Empty((Dictionary<string, object>)post["query"]);
			Assert.Equal(1L, ((Dictionary<string, object>)post["body"])["n"]);
		}

		[Fact]
		public void TransportFailuresEndInAFailedResult()
		{
			// A separate server keeps these error replies away from the shared one. It is disposed
			// before the last call.
			var server = new GameServer();
			var context = Helpers.NewContext(null, server.Url);
			server.Reply("GET /r/git/version", "{}", 503);
			server.Reply("GET /r/location", "not json");
			server.Reply("GET /r/session", "{}");

			// A 503 status ends in a failed result holding HttpRequestException; nothing is thrown
			// out of the call.
			Assert.IsType<HttpRequestException>(context.Call(Git.SendVersionRequest(context)).Result.LeftValue);
			// A body that is not JSON also yields a failed result. Only the failure itself is
			// checked, not the exception type.
			Assert.True(context.Call(Location.SendExtractLocationRequest(context)).Result.IsLeft);
			// "{}" parses but lacks the fields the session result reads, which gives
			// KeyNotFoundException.
			Assert.IsType<KeyNotFoundException>(context.Call(NetworkTest.SendShowSessionRequest(context)).Result.LeftValue);
			server.Dispose();
			// Once the server is disposed, the connection itself fails, again as
			// HttpRequestException.
			Assert.IsType<HttpRequestException>(context.Call(Git.SendVersionRequest(context)).Result.LeftValue);
		}

		[Fact]
		public void NetworkStatus()
		{
			// No reply is registered, so the echo returns the path that was requested.
			Assert.Equal("/r/status", Value(Status.SendStatusRequest(ctx, new Dictionary<string, object> { { "client", "game" } }))["path"]);
			Seen("GET", "/r/status");
			Assert.Equal("game", Helpers.Server.Last.Query["client"]);

			Reply("GET /r/time", "{'time':'2026-12-13T10:00:00Z'}");
			// The reply's time text is parsed into a DateTime and compared in UTC.
			Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc), Value(Status.SendTimeRequest(ctx)).Time.ToUniversalTime());
			Seen("GET", "/r/time");
		}

		[Fact]
		public void RcstoolsGit()
		{
			Assert.Equal("/r/git/version", Value(Git.SendVersionRequest(ctx))["path"]);
			Seen("GET", "/r/git/version");
		}

		[Fact]
		public void FacebookCoupons()
		{
			Reply("PUT /r/coupons/c1", "{'created':true}");
			Reply("DELETE /r/coupons/c1", "{'deleted':true}");
			Reply("GET /r/coupons/c1/fb1", "{'success':true}");

			// The coupon id goes into the path. The remaining arguments form the body in the order
			// shown under Seen.
			Assert.True(Value(Coupons.SendCreateCouponRequest(ctx, "c1", "push", "gems", new Dictionary<string, object> { { "en", "Hi" } }, "s", 5, new[] { "x" })).Created);
			Seen("PUT", "/r/coupons/c1", "{'notifType':'push','notifValue':'gems','text':{'en':'Hi'},'secretKey':'s','newerThan':5,'exclude':['x']}");
			Assert.True(Value(Coupons.SendDeleteCouponRequest(ctx, "c1", "s")).Deleted);
			// A DELETE here carries a JSON body with the secret key.
			Seen("DELETE", "/r/coupons/c1", "{'secretKey':'s'}");
			Assert.True(Value(Coupons.SendRedeemCouponRequest(ctx, "c1", "fb1")).Success);
			Seen("GET", "/r/coupons/c1/fb1");
		}

		[Fact]
		public void SocialLeaderboard()
		{
			// User, board and score form the path in that order. Friend ids and the reverse flag
			// go in the body.
			Value(Leaderboard.SendHighscoreRequest(ctx, "u", new[] { "f" }, 100, "b", true));
			Seen("PUT", "/leaderboard/u/b/100", "{'friendIds':['f'],'reverse':true}");
			Value(Leaderboard.SendHighscoreBatchRequest(ctx, "u", new[] { new Dictionary<string, object> { { "b", 1 } } }));
			Seen("POST", "/leaderboard/u/batch", "{'scores':[{'b':1}]}");

			Reply("GET /leaderboard/u/b/ranks/1/10", "{'data':[1,2]}");
			// The data list parses as longs.
			Assert.Equal(new List<object> { 1L, 2L }, Value(Leaderboard.SendGetRangeByRankRequest(ctx, "u", "b", 1, 10, false)).Data);
			Seen("GET", "/leaderboard/u/b/ranks/1/10");
			// For GET, the boolean travels as the query text "false".
			Assert.Equal("false", Helpers.Server.Last.Query["reverse"]);

			Value(Leaderboard.SendGetRangeByScoreRequest(ctx, "u", "b", 0, 500, true));
			Seen("GET", "/leaderboard/u/b/scores/0/500");
			Value(Leaderboard.SendGetNearMultiRequest(ctx, "u", new[] { "b1", "b2" }, false));
			// An array argument is written as JSON into a single path segment. Seen compares the
			// unescaped path.
			Seen("GET", "/leaderboard/u/near/['b1','b2']");

			Reply("GET /leaderboard/u/b/near", "{'rank':3,'score':90,'nearId':'v','nearRank':2,'nearScore':95}");
			var near = Value(Leaderboard.SendGetNearRequest(ctx, "u", "b", false));
			// Every numeric field in the near result is a long.
			Assert.Equal(new object[] { 3L, 90L, "v", 2L, 95L }, new object[] { near.Rank, near.Score, near.NearId, near.NearRank, near.NearScore });

			Value(Leaderboard.SendRemoveRequest(ctx, "u", "b", new[] { "x" }));
			Seen("DELETE", "/leaderboard/u/b/['x']");
		}

		[Fact]
		public void SocialChallengeFriend()
		{
			// Same shape as the leaderboard calls under /r/challengefriend, except that Data here
			// is a dictionary keyed by friend id.
			Value(ChallengeFriend.SendHighscoreRequest(ctx, "u", new[] { "f" }, 7, "b", false));
			Seen("PUT", "/r/challengefriend/u/b/7", "{'friendIds':['f'],'reverse':false}");
			Reply("GET /r/challengefriend/u/b/ranks/1/2", "{'data':{'f':7}}");
			Assert.Equal(7L, Value(ChallengeFriend.SendGetRangeByRankRequest(ctx, "u", "b", 1, 2, false)).Data["f"]);
			Value(ChallengeFriend.SendRemoveRequest(ctx, "u", "b", new[] { "f" }));
			Seen("DELETE", "/r/challengefriend/u/b/['f']");
		}

		[Fact]
		public void SocialNotification()
		{
			// The app segment comes before the recipient in the path, and time, template and href
			// go in the body.
			Value(Notification.SendScheduleRequest(ctx, 60, "app", "r", "t", "h"));
			Seen("PUT", "/r/schedule/app/r", "{'time':60,'template':'t','href':'h'}");
			Value(Notification.SendCancelRequest(ctx, "app", "r", "t", "h"));
			Seen("POST", "/r/cancel/app/r", "{'template':'t','href':'h'}");
			Reply("GET /r/send/app/r/t/h", "{'response':'sent'}");
			Assert.Equal("sent", Value(Notification.SendSendRequest(ctx, "app", "r", "t", "h")).Response);

			// The deprecated variants leave out the app path segment but send the same bodies.
			Value(Notification.SendSchedule_deprecated20151022Request(ctx, 60, "r", "t", "h"));
			Seen("PUT", "/r/schedule/r", "{'time':60,'template':'t','href':'h'}");
			Value(Notification.SendCancel_deprecated20151022Request(ctx, "r", "t", "h"));
			Seen("POST", "/r/cancel/r", "{'template':'t','href':'h'}");
			Reply("GET /r/send/r/t/h", "{'response':'old'}");
			Assert.Equal("old", Value(Notification.SendSend_deprecated20151022Request(ctx, "r", "t", "h")).Response);
		}

		[Fact]
		public void UserNotifications()
		{
			// One reply text serves both notification routes below.
			const string sent = "{'Sender':'u','Type1':'a','Type2':'b','Content':'c','Id':'1','SentDate':'2026-12-13T10:00:00Z'}";
			var content = new Dictionary<string, object> { { "k", "v" } };
			Reply("POST /r/u/notifications/t/a/b", sent);
			Reply("POST /r/u/notifications/['t1','t2']/a", sent);

			// In this variant type1 and type2 are both path segments, and only version and content
			// go in the body.
			Assert.Equal("u", Value(Notifications.SendDeprecatedNotificationRequest(ctx, "u", "t", 2, "a", "b", content)).Sender);
			Seen("POST", "/r/u/notifications/t/a/b", "{'version':2,'content':{'k':'v'}}");
			// Several targets become one JSON array path segment, and type2 moves from the path
			// into the body.
			Assert.Equal("c", Value(Notifications.SendNotificationRequest(ctx, "u", new[] { "t1", "t2" }, 2, "a", "b", content)).Content);
			Seen("POST", "/r/u/notifications/['t1','t2']/a", "{'version':2,'type2':'b','content':{'k':'v'}}");
			Value(Notifications.SendGetNotificationsRequest(ctx, "u", 5));
			Seen("GET", "/r/u/notifications/5");
			Value(Notifications.SendGetFilteredNotificationsRequest(ctx, "u", "n", 5));
			Seen("GET", "/r/u/notifications/n/5");
			Value(Notifications.SendDeleteNotificationsRequest(ctx, "u", "n", new[] { "1" }));
			Seen("DELETE", "/r/u/notifications/n", "{'notifIds':['1']}");
			Value(Notifications.SendIgnoreNotificationsRequest(ctx, "u", "n", new[] { "1" }));
			Seen("POST", "/r/u/notifications/n", "{'notifIds':['1']}");
		}

		[Fact]
		public void UserLocation()
		{
			Reply("GET /r/location", "{'country':'NL','region':'NH','city':'Amsterdam'}");
			var location = Value(Location.SendExtractLocationRequest(ctx));
			Assert.Equal("NL NH Amsterdam", location.Country + " " + location.Region + " " + location.City);
			Seen("GET", "/r/location");
		}

		[Fact]
		public void StoreReceiptAndroid()
		{
			// With no canned reply, the receipt result reports Valid as false.
			Assert.False(Value(Android.SendVerifyReceiptRequest(ctx, "r", "sig", "u")).Valid);
			Seen("POST", "/store/android/receipt", "{'receipt':'r','signature':'sig','swrveUser':'u'}");
		}

		[Fact]
		public void StoreReceiptAmazon()
		{
			Assert.False(Value(Amazon.SendVerifyReceiptRequest(ctx, "id", "r", "u")).Valid);
			// Amazon receipts go to /r/receipt rather than under /store.
			Seen("POST", "/r/receipt", "{'userId':'id','receipt':'r','swrveUser':'u'}");
		}

		[Fact]
		public void StoreReceiptIos()
		{
			Assert.False(Value(Ios.SendVerifyReceiptRequest(ctx, true, "r", "u")).Valid);
			Seen("POST", "/store/ios/receipt", "{'production':true,'receipt':'r','swrveUser':'u'}");
		}

		[Fact]
		public void StoreReceiptFacebook()
		{
			Assert.False(Value(StoreFacebook.SendVerifyReceiptRequest(ctx, "signed", "u 1")).Valid);
			// The user id with a space appears raw because Seen compares the unescaped path.
			Seen("POST", "/store/facebook/receipt/u 1", "{'signedrequest':'signed'}");

			Reply("GET /store/facebook/callback", "{'raw':'ch','rawOutput':true}");
			var callback = Value(StoreFacebook.SendCallbackRequest(ctx, "subscribe", "ch"));
			Assert.Equal("ch", callback.Raw);
			Assert.True(callback.RawOutput);
			Seen("GET", "/store/facebook/callback");
			// The mode argument is sent as the query parameter "hub.mode".
			Assert.Equal("subscribe", Helpers.Server.Last.Query["hub.mode"]);
		}

		[Fact]
		public void ExternalGiftSender()
		{
			// The first three arguments form the path. Keys, text and comment form the body.
			Value(GiftSender.SendOutsourceRequest(ctx, "s", "push", "gems", "k", "sk", new Dictionary<string, object> { { "en", "Hi" } }, "c"));
			Seen("POST", "/r/support/s/push/gems", "{'apiKey':'k','secretKey':'sk','text':{'en':'Hi'},'comment':'c'}");
		}

		[Fact]
		public void EntityUniqueId()
		{
			Reply("GET /r/idgenerator/fb:1", "{'id':'new'}");
			// The id "fb:1", colon included, is used as the path segment.
			Assert.Equal("new", Value(UniqueId.SendAssociateIdRequest(ctx, "fb:1")).Id);
			Reply("GET /r/getbyid/['a','b']", "{'aliases':{'a':'1'}}");
			Assert.Equal("1", Value(UniqueId.SendGetByIdsRequestRequest(ctx, new[] { "a", "b" })).Aliases["a"]);
			Seen("GET", "/r/getbyid/['a','b']");
		}

		[Fact]
		public void HardcodedNetworkTest()
		{
			Reply("GET /r/time", "{'time':'2026-12-13T10:00:00Z'}");
			Assert.Equal(2026, Value(NetworkTest.SendTimeRequest(ctx, new Dictionary<string, object> { { "zone", "utc" } })).Time.Year);
			Assert.Equal("utc", Helpers.Server.Last.Query["zone"]);
			Assert.Equal("/r/echo", Value(NetworkTest.SendEchoRequest(ctx, new Dictionary<string, object> { { "n", 1 } }))["path"]);
			Seen("POST", "/r/echo", "{'n':1}");
			Value(NetworkTest.SendMsgRequest(ctx, "u", "t", "hello"));
			Seen("POST", "/r/u/notify/t", "{'text':'hello'}");
			Reply("GET /r/session", "{'session':'s1','ttl':60}");
			var session = Value(NetworkTest.SendShowSessionRequest(ctx));
			Assert.Equal("s1", session.Session);
			Assert.Equal(60, session.Ttl);
			Assert.Equal("/r/config", Value(NetworkTest.SendShowConfigRequest(ctx))["path"]);
		}

		[Fact]
		public void AliasProviderAsksOnlyForUnknownAliasesAndKeepsThem()
		{
			var changes = new List<ICollection<string>>();
			Reply("GET /r/aliases/friends/['u1','u2']", "{'aliases':{'u1':'Ada','u2':'Bob'}}");
			Reply("GET /r/aliases/friends/['u3']", "{'aliases':{'u3':'Cy'}}");
			var provider = new AliasProvider(ctx, "friends");
			provider.OnChanged += added => changes.Add(added);

			provider.Register(ctx, new[] { "u1", "u2" }).Done(ctx);
			ctx.Drain();
			provider.Register(ctx, new[] { "u1", "u3" }).Done(ctx);
			ctx.Drain();
			Seen("GET", "/r/aliases/friends/['u3']");
			Assert.Equal(new[] { new[] { "Ada", "Bob" }, new[] { "Cy" } }, changes.Select(added => added.ToArray()));

			// Registered without Quoted, so the route is written with double quotes directly. The
			// 500 reply must reach Catch, and u4 must not be stored.
			Helpers.Server.Reply("GET /r/aliases/friends/[\"u4\"]", "{}", 500);
			Exception failure = null;
			provider.Register(ctx, new[] { "u4" }).Catch(ex => failure = ex).Done(ctx);
			ctx.Drain();
			Assert.IsType<HttpRequestException>(failure);
			Assert.False(provider.Aliases.ContainsKey("u4"));

			// A new provider with the same name starts with the aliases kept by the first, without
			// a request.
			var again = new AliasProvider(ctx, "friends");
			Assert.Equal("Cy", again.Aliases["u3"]);
			Reply("GET /r/aliases/friends/['u1','u2','u3']", "{'aliases':{'u1':'Ada','u2':'Bo','u3':'Cy'}}");
			again.OnChanged += added => changes.Add(added);
			// Run asks for all three known ids again. OnChanged then reports only the alias whose
			// value differs from the stored one, so the change list holds a single entry.
			again.Run(ctx);
			// Pumps until the third change arrives, since Run's request finishes asynchronously.
			ctx.PumpUntil(() => changes.Count == 3);
			Assert.Equal(new[] { "Bo" }, changes[2]);
		}
	}
}
