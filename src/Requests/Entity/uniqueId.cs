using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace Taldavex.Requests.Entity
{
  /// <summary>
  /// Unique ID
  /// </summary>
  [GeneratedCode("Taldavex:entity-uniqueId", "0.0.1")]
  public static class UniqueId
  {
    /// <summary>
    /// Associate id. Platform will generate new id, and associate it to specified id
    /// </summary>
    public static Request<AssociateIdResponse> AssociateIdRequest(string aliasOf)
    {
      var pathQuery = string.Join(string.Empty, new string[] { "/r/idgenerator/"
        , System.Uri.EscapeDataString(aliasOf) ?? string.Empty });
      return new Request<AssociateIdResponse>("GET", pathQuery, null, AssociateIdResponse.ParseJson);
    }

    /// <summary>
    /// Associate id. Platform will generate new id, and associate it to specified id
    /// </summary>
    public static Promise.IPromise<Response<AssociateIdResponse>> SendAssociateIdRequest(IContext ctx, string aliasOf)
    {
      var req = AssociateIdRequest(aliasOf);
      req.Send(ctx);
      return req.P;
    }

    /// <summary>
    /// produce platform generated association from id
    /// </summary>
    public struct AssociateIdResponse
    {
      public string Id { get; set; }

      public static AssociateIdResponse ParseJson(Dictionary<string, object> json)
      {
        return new AssociateIdResponse
        {
          Id = (string)json["id"]
        };
      }

      private static void AOT_Fix()
      {
        Promise.Deferred<AssociateIdResponse> deferred = null;
        System.Func<Functional.Exceptional<AssociateIdResponse>, Functional.Exceptional<Response<AssociateIdResponse>>> func = null;
        deferred.Finally<Response<AssociateIdResponse>>(func);
      }
    }

    /// <summary>
    /// Get player external id or associate ids from all id given in data
    /// </summary>
    public static Request<GetByIdsRequestResponse> GetByIdsRequestRequest(ICollection<string> ids)
    {
      var pathQuery = string.Join(string.Empty, new string[] { "/r/getbyid/"
        , System.Uri.EscapeDataString(MiniJSON.Json.Serialize(ids)) ?? string.Empty });
      return new Request<GetByIdsRequestResponse>("GET", pathQuery, null, GetByIdsRequestResponse.ParseJson);
    }

    /// <summary>
    /// Get player external id or associate ids from all id given in data
    /// </summary>
    public static Promise.IPromise<Response<GetByIdsRequestResponse>> SendGetByIdsRequestRequest(IContext ctx, ICollection<string> ids)
    {
      var req = GetByIdsRequestRequest(ids);
      req.Send(ctx);
      return req.P;
    }

    /// <summary>
    /// produce platform generated association from id
    /// </summary>
    public struct GetByIdsRequestResponse
    {
      public Dictionary<string, object> Aliases { get; set; }

      public static GetByIdsRequestResponse ParseJson(Dictionary<string, object> json)
      {
        return new GetByIdsRequestResponse
        {
          Aliases = (Dictionary<string, object>)json["aliases"]
        };
      }

      private static void AOT_Fix()
      {
        Promise.Deferred<GetByIdsRequestResponse> deferred = null;
        System.Func<Functional.Exceptional<GetByIdsRequestResponse>, Functional.Exceptional<Response<GetByIdsRequestResponse>>> func = null;
        deferred.Finally<Response<GetByIdsRequestResponse>>(func);
      }
    }
  }
}
