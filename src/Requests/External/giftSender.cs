using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace Taldavex.Requests.External
{
  /// <summary>
  /// External Integration
  /// </summary>
  [GeneratedCode("Taldavex:external-giftSender", "0.0.1")]
  public static class GiftSender
  {
    public static Request<Dictionary<string, object>> OutsourceRequest(string supportId, string notifType, string notifValue, string apiKey, string secretKey, System.Collections.Generic.Dictionary<string, object> text, string comment)
    {
      var pathQuery = string.Join(string.Empty, new string[] { "/r/support/"
        , System.Uri.EscapeDataString(supportId) ?? string.Empty, "/"
        , System.Uri.EscapeDataString(notifType) ?? string.Empty, "/"
        , System.Uri.EscapeDataString(notifValue) ?? string.Empty });
      var data = new Dictionary<string, object> {
  { "apiKey", apiKey },
  { "secretKey", secretKey },
  { "text", text },
  { "comment", comment }};
      return new Request<Dictionary<string, object>>("POST", pathQuery, data, Request.DoNotParse);
    }

    public static Promise.IPromise<Response<Dictionary<string, object>>> SendOutsourceRequest(IContext ctx, string supportId, string notifType, string notifValue, string apiKey, string secretKey, System.Collections.Generic.Dictionary<string, object> text, string comment)
    {
      var req = OutsourceRequest(supportId, notifType, notifValue, apiKey, secretKey, text, comment);
      req.Send(ctx);
      return req.P;
    }
  }
}
