// WARNING: DO NOT EDIT! This code is auto-generated; all edits to this file will be lost.

using System.Collections.Generic;
using System;

using Taldavex.Promise;

namespace Taldavex
{
    namespace Requests
    {
        namespace User
        {
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Taldavex:user-notifications", "0.0.1")]
			public static class Notifications
			{
				public static Taldavex.Request<Notifications.DeprecatedNotificationResponse> DeprecatedNotificationRequest(string userId, string targetUserId, long version, string type1, string type2, Dictionary<string, object> content)
				{
					var path = ""
						+ "/r/"
						+ System.Uri.EscapeDataString(userId)
						+ "/notifications/"
						+ System.Uri.EscapeDataString(targetUserId)
						+ "/"
						+ System.Uri.EscapeDataString(type1)
						+ "/"
						+ System.Uri.EscapeDataString(type2);

					var body = new Dictionary<string, object>{
						{ "version", version },
						{ "content", content }
					};

					return new Taldavex.Request<Notifications.DeprecatedNotificationResponse>("POST", path, body, Notifications.DeprecatedNotificationResponse.ParseJson);
				}

				public static Taldavex.Promise.IPromise<Taldavex.Response<Notifications.DeprecatedNotificationResponse>> SendDeprecatedNotificationRequest(Taldavex.IContext ctx, string userId, string targetUserId, long version, string type1, string type2, Dictionary<string, object> content)
				{
					var request = Notifications.DeprecatedNotificationRequest(userId, targetUserId, version, type1, type2, content);

					request.Send(ctx);

					return request.P;
				}

				public static Taldavex.Request<Notifications.NotificationResponse> NotificationRequest(string userId, System.Collections.Generic.ICollection<string> targetUserIds, long version, string type1, string type2, Dictionary<string, object> content)
				{
					var path = ""
						+ "/r/"
						+ System.Uri.EscapeDataString(userId)
						+ "/notifications/"
						+ System.Uri.EscapeDataString(MiniJSON.Json.Serialize(targetUserIds))
						+ "/"
						+ System.Uri.EscapeDataString(type1);

					var body = new Dictionary<string, object>{
						{ "version", version },
						{ "type2", type2 },
						{ "content", content }
					};

					return new Taldavex.Request<Notifications.NotificationResponse>("POST", path, body, Notifications.NotificationResponse.ParseJson);
				}

				public static Taldavex.Promise.IPromise<Taldavex.Response<Notifications.NotificationResponse>> SendNotificationRequest(Taldavex.IContext ctx, string userId, System.Collections.Generic.ICollection<string> targetUserIds, long version, string type1, string type2, Dictionary<string, object> content)
				{
					var request = Notifications.NotificationRequest(userId, targetUserIds, version, type1, type2, content);

					request.Send(ctx);

					return request.P;
				}

				public static Taldavex.Request<Dictionary<string, object>> GetNotificationsRequest(string userId, long maxVersion)
				{
					var path = ""
						+ "/r/"
						+ System.Uri.EscapeDataString(userId)
						+ "/notifications/"
						+ System.Uri.EscapeDataString(MiniJSON.Json.Serialize(maxVersion));


					return new Taldavex.Request<Dictionary<string, object>>("GET", path, null, Request.DoNotParse);
				}

				public static Taldavex.Promise.IPromise<Taldavex.Response<Dictionary<string, object>>> SendGetNotificationsRequest(Taldavex.IContext ctx, string userId, long maxVersion)
				{
					var request = Notifications.GetNotificationsRequest(userId, maxVersion);

					request.Send(ctx);

					return request.P;
				}

				public static Taldavex.Request<Dictionary<string, object>> GetFilteredNotificationsRequest(string userId, string notifUserId, long maxVersion)
				{
					var path = ""
						+ "/r/"
						+ System.Uri.EscapeDataString(userId)
						+ "/notifications/"
						+ System.Uri.EscapeDataString(notifUserId)
						+ "/"
						+ System.Uri.EscapeDataString(MiniJSON.Json.Serialize(maxVersion));


					return new Taldavex.Request<Dictionary<string, object>>("GET", path, null, Request.DoNotParse);
				}

				public static Taldavex.Promise.IPromise<Taldavex.Response<Dictionary<string, object>>> SendGetFilteredNotificationsRequest(Taldavex.IContext ctx, string userId, string notifUserId, long maxVersion)
				{
					var request = Notifications.GetFilteredNotificationsRequest(userId, notifUserId, maxVersion);

					request.Send(ctx);

					return request.P;
				}

				public static Taldavex.Request<Dictionary<string, object>> DeleteNotificationsRequest(string userId, string notifUserId, System.Collections.Generic.ICollection<string> notifIds)
				{
					var path = ""
						+ "/r/"
						+ System.Uri.EscapeDataString(userId)
						+ "/notifications/"
						+ System.Uri.EscapeDataString(notifUserId);

					var body = new Dictionary<string, object>{
						{ "notifIds", notifIds }
					};

					return new Taldavex.Request<Dictionary<string, object>>("DELETE", path, body, Request.DoNotParse);
				}

				public static Taldavex.Promise.IPromise<Taldavex.Response<Dictionary<string, object>>> SendDeleteNotificationsRequest(Taldavex.IContext ctx, string userId, string notifUserId, System.Collections.Generic.ICollection<string> notifIds)
				{
					var request = Notifications.DeleteNotificationsRequest(userId, notifUserId, notifIds);

					request.Send(ctx);

					return request.P;
				}

				public static Taldavex.Request<Dictionary<string, object>> IgnoreNotificationsRequest(string userId, string notifUserId, System.Collections.Generic.ICollection<string> notifIds)
				{
					var path = ""
						+ "/r/"
						+ System.Uri.EscapeDataString(userId)
						+ "/notifications/"
						+ System.Uri.EscapeDataString(notifUserId);

					var body = new Dictionary<string, object>{
						{ "notifIds", notifIds }
					};

					return new Taldavex.Request<Dictionary<string, object>>("POST", path, body, Request.DoNotParse);
				}

				public static Taldavex.Promise.IPromise<Taldavex.Response<Dictionary<string, object>>> SendIgnoreNotificationsRequest(Taldavex.IContext ctx, string userId, string notifUserId, System.Collections.Generic.ICollection<string> notifIds)
				{
					var request = Notifications.IgnoreNotificationsRequest(userId, notifUserId, notifIds);

					request.Send(ctx);

					return request.P;
				}

				public struct DeprecatedNotificationResponse
				{
					public string Sender { get; set; }
					public string Type1 { get; set; }
					public string Type2 { get; set; }
					public string Content { get; set; }
					public string Id { get; set; }
					public System.DateTime SentDate { get; set; }

					public static Notifications.DeprecatedNotificationResponse ParseJson(Dictionary<string, object> json)
					{
						return new Notifications.DeprecatedNotificationResponse()
						{
							Sender = (string) json["Sender"],
							Type1 = (string) json["Type1"],
							Type2 = (string) json["Type2"],
							Content = (string) json["Content"],
							Id = (string) json["Id"],
							SentDate = json["SentDate"] is System.DateTime ? (System.DateTime) json["SentDate"] : System.DateTime.Parse((string) json["SentDate"])

						};
					}

					private static void AOT_Fix()
					{
						Taldavex.Promise.Deferred<Notifications.DeprecatedNotificationResponse> deferred = null;
						System.Func<Taldavex.Functional.Exceptional<Notifications.DeprecatedNotificationResponse>, Taldavex.Functional.Exceptional<Taldavex.Response<Notifications.DeprecatedNotificationResponse>>> callback = null;
						deferred.Finally<Taldavex.Response<Notifications.DeprecatedNotificationResponse>>(callback);
					}
				}

				public struct NotificationResponse
				{
					public string Sender { get; set; }
					public string Type1 { get; set; }
					public string Type2 { get; set; }
					public string Content { get; set; }
					public string Id { get; set; }
					public System.DateTime SentDate { get; set; }

					public static Notifications.NotificationResponse ParseJson(Dictionary<string, object> json)
					{
						return new Notifications.NotificationResponse()
						{
							Sender = (string) json["Sender"],
							Type1 = (string) json["Type1"],
							Type2 = (string) json["Type2"],
							Content = (string) json["Content"],
							Id = (string) json["Id"],
							SentDate = json["SentDate"] is System.DateTime ? (System.DateTime) json["SentDate"] : System.DateTime.Parse((string) json["SentDate"])

						};
					}

					private static void AOT_Fix()
					{
						Taldavex.Promise.Deferred<Notifications.NotificationResponse> deferred = null;
						System.Func<Taldavex.Functional.Exceptional<Notifications.NotificationResponse>, Taldavex.Functional.Exceptional<Taldavex.Response<Notifications.NotificationResponse>>> callback = null;
						deferred.Finally<Taldavex.Response<Notifications.NotificationResponse>>(callback);
					}
				}


			}
        }
    }
}
