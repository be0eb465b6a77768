namespace Taldavex.Requests.Social {

  /// <summary>
  /// Endpoints for powering leaderboards against friend scores
  /// </summary>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("Taldavex:social-challengeFriend", "0.0.1")]
  public static class ChallengeFriend {

    // public api

    public static Request<System.Collections.Generic.Dictionary<string,object>> HighscoreRequest(string userId, System.Collections.Generic.ICollection<string> friendIds, long score, string boardId, bool reverse) {
      var ___requestUrl = string.Join("", new string[] { "/r/challengefriend/", System.Uri.EscapeDataString(userId), "/", System.Uri.EscapeDataString(boardId), "/", System.Uri.EscapeDataString(MiniJSON.Json.Serialize(score)) });
      var ___data = new System.Collections.Generic.Dictionary<string, object> {
        { "friendIds", friendIds },
        { "reverse", reverse },
      };
      return new Request<System.Collections.Generic.Dictionary<string,object>>("PUT", ___requestUrl, ___data, Request.DoNotParse);
    }

    public static Taldavex.Promise.IPromise<Response<System.Collections.Generic.Dictionary<string,object>>> SendHighscoreRequest(IContext ctx, string userId, System.Collections.Generic.ICollection<string> friendIds, long score, string boardId, bool reverse) {
      var ___request = HighscoreRequest(userId, friendIds, score, boardId, reverse);
      ___request.Send(ctx);
      return ___request.P;
    }

    public static Request<GetRangeByRankResponse> GetRangeByRankRequest(string userId, string boardId, long first, long last, bool reverse) {
      var ___requestUrl = string.Join("", new string[] { "/r/challengefriend/", System.Uri.EscapeDataString(userId), "/", System.Uri.EscapeDataString(boardId), "/ranks/", System.Uri.EscapeDataString(MiniJSON.Json.Serialize(first)), "/", System.Uri.EscapeDataString(MiniJSON.Json.Serialize(last)) });
      var ___data = new System.Collections.Generic.Dictionary<string, object> {
        { "reverse", reverse },
      };
      return new Request<GetRangeByRankResponse>("GET", ___requestUrl, ___data, GetRangeByRankResponse.ParseJson);
    }

    public static Taldavex.Promise.IPromise<Response<GetRangeByRankResponse>> SendGetRangeByRankRequest(IContext ctx, string userId, string boardId, long first, long last, bool reverse) {
      var ___request = GetRangeByRankRequest(userId, boardId, first, last, reverse);
      ___request.Send(ctx);
      return ___request.P;
    }

    public static Request<System.Collections.Generic.Dictionary<string,object>> RemoveRequest(string userId, string boardId, System.Collections.Generic.ICollection<string> idsToRemove) {
      var ___requestUrl = string.Join("", new string[] { "/r/challengefriend/", System.Uri.EscapeDataString(userId), "/", System.Uri.EscapeDataString(boardId), "/", System.Uri.EscapeDataString(MiniJSON.Json.Serialize(idsToRemove)) });
      return new Request<System.Collections.Generic.Dictionary<string,object>>("DELETE", ___requestUrl, null, Request.DoNotParse);
    }

    public static Taldavex.Promise.IPromise<Response<System.Collections.Generic.Dictionary<string,object>>> SendRemoveRequest(IContext ctx, string userId, string boardId, System.Collections.Generic.ICollection<string> idsToRemove) {
      var ___request = RemoveRequest(userId, boardId, idsToRemove);
      ___request.Send(ctx);
      return ___request.P;
    }

    public struct GetRangeByRankResponse {

      public System.Collections.Generic.Dictionary<string,object> Data { get; set; }

      public static GetRangeByRankResponse ParseJson(System.Collections.Generic.Dictionary<string,object> json) {
        return new GetRangeByRankResponse {
          Data = (System.Collections.Generic.Dictionary<string,object>) json["data"],
        };
      }

      private static void AOT_Fix() {
        Taldavex.Promise.Deferred<GetRangeByRankResponse> ___deferred = null;
        System.Func<Taldavex.Functional.Exceptional<GetRangeByRankResponse>, Taldavex.Functional.Exceptional<Response<GetRangeByRankResponse>>> ___mapper = null;
        ___deferred.Finally<Response<GetRangeByRankResponse>>(___mapper);
      }
      
    }
    
  }
}
