using System.Collections.Generic;
using System.CodeDom.Compiler;
namespace Taldavex.EngineRequests
{
  /// <summary>
  /// Aliases
  /// </summary>
  [GeneratedCode("Taldavex:engine-alias", "0.0.1")]
  public static class Alias
  {
    /// <summary>
    /// Get the aliases of the given ids in a group
    /// </summary>
    public static Request<GetAliasesResponse> GetAliasesRequest(string group, ICollection<string> aliases)
    {
      var pathQuery = string.Join(string.Empty, new string[] { "/r/aliases/"
        , System.Uri.EscapeDataString(group) ?? string.Empty, "/"
        , System.Uri.EscapeDataString(MiniJSON.Json.Serialize(aliases)) ?? string.Empty });
      return new Request<GetAliasesResponse>("GET", pathQuery, null, GetAliasesResponse.ParseJson);
    }

    /// <summary>
    /// Get the aliases of the given ids in a group
    /// </summary>
    public static Promise.IPromise<Response<GetAliasesResponse>> SendGetAliasesRequest(IContext ctx, string group, ICollection<string> aliases)
    {
      var req = GetAliasesRequest(group, aliases);
      req.Send(ctx);
      return req.P;
    }

    /// <summary>
    /// the aliases found, by id
    /// </summary>
    public struct GetAliasesResponse
    {
      public Dictionary<string, object> Aliases { get; set; }

      public static GetAliasesResponse ParseJson(Dictionary<string, object> json)
      {
        return new GetAliasesResponse
        {
          Aliases = (Dictionary<string, object>)json["aliases"]
        };
      }
    }
  }
}
