namespace Taldavex.Requests.Social {

  /// <summary>
  /// Endpoints for creating and accessing score leaderboards
  /// </summary>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("Taldavex:social-leaderboard", "0.0.1")]
  public static class Leaderboard {

    // public api

    public static Request<System.Collections.Generic.Dictionary<string,object>> HighscoreRequest(string userId, System.Collections.Generic.ICollection<string> friendIds, long score, string boardId, bool reverse) {
      var ___requestUrl = string.Join("", new string[] { "/leaderboard/", System.Uri.EscapeDataString(userId), "/", System.Uri.EscapeDataString(boardId), "/", System.Uri.EscapeDataString(MiniJSON.Json.Serialize(score)) });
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

    public static Request<System.Collections.Generic.Dictionary<string,object>> HighscoreBatchRequest(string userId, System.Collections.Generic.ICollection<System.Collections.Generic.Dictionary<string,object>> scores) {
      var ___requestUrl = string.Join("", new string[] { "/leaderboard/", System.Uri.EscapeDataString(userId), "/batch" });
      var ___data = new System.Collections.Generic.Dictionary<string, object> {
        { "scores", scores },
      };
      return new Request<System.Collections.Generic.Dictionary<string,object>>("POST", ___requestUrl, ___data, Request.DoNotParse);
    }

    public static Taldavex.Promise.IPromise<Response<System.Collections.Generic.Dictionary<string,object>>> SendHighscoreBatchRequest(IContext ctx, string userId, System.Collections.Generic.ICollection<System.Collections.Generic.Dictionary<string,object>> scores) {
      var ___request = HighscoreBatchRequest(userId, scores);
      ___request.Send(ctx);
      return ___request.P;
    }

    public static Request<GetRangeByRankResponse> GetRangeByRankRequest(string userId, string boardId, long first, long last, bool reverse) {
      var ___requestUrl = string.Join("", new string[] { "/leaderboard/", System.Uri.EscapeDataString(userId), "/", System.Uri.EscapeDataString(boardId), "/ranks/", System.Uri.EscapeDataString(MiniJSON.Json.Serialize(first)), "/", System.Uri.EscapeDataString(MiniJSON.Json.Serialize(last)) });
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

    public static Request<System.Collections.Generic.Dictionary<string,object>> GetRangeByScoreRequest(string userId, string boardId, long first, long last, bool reverse) {
      var ___requestUrl = string.Join("", new string[] { "/leaderboard/", System.Uri.EscapeDataString(userId), "/", System.Uri.EscapeDataString(boardId), "/scores/", System.Uri.EscapeDataString(MiniJSON.Json.Serialize(first)), "/", System.Uri.EscapeDataString(MiniJSON.Json.Serialize(last)) });
      var ___data = new System.Collections.Generic.Dictionary<string, object> {
        { "reverse", reverse },
      };
      return new Request<System.Collections.Generic.Dictionary<string,object>>("GET", ___requestUrl, ___data, Request.DoNotParse);
    }

    public static Taldavex.Promise.IPromise<Response<System.Collections.Generic.Dictionary<string,object>>> SendGetRangeByScoreRequest(IContext ctx, string userId, string boardId, long first, long last, bool reverse) {
      var ___request = GetRangeByScoreRequest(userId, boardId, first, last, reverse);
      ___request.Send(ctx);
      return ___request.P;
    }

    public static Request<System.Collections.Generic.Dictionary<string,object>> GetNearMultiRequest(string userId, System.Collections.Generic.ICollection<string> boardIds, bool reverse) {
      var ___requestUrl = string.Join("", new string[] { "/leaderboard/", System.Uri.EscapeDataString(userId), "/near/", System.Uri.EscapeDataString(MiniJSON.Json.Serialize(boardIds)) });
      var ___data = new System.Collections.Generic.Dictionary<string, object> {
        { "reverse", reverse },
      };
      return new Request<System.Collections.Generic.Dictionary<string,object>>("GET", ___requestUrl, ___data, Request.DoNotParse);
    }

    public static Taldavex.Promise.IPromise<Response<System.Collections.Generic.Dictionary<string,object>>> SendGetNearMultiRequest(IContext ctx, string userId, System.Collections.Generic.ICollection<string> boardIds, bool reverse) {
      var ___request = GetNearMultiRequest(userId, boardIds, reverse);
      ___request.Send(ctx);
      return ___request.P;
    }

    public static Request<GetNearResponse> GetNearRequest(string userId, string boardId, bool reverse) {
      var ___requestUrl = string.Join("", new string[] { "/leaderboard/", System.Uri.EscapeDataString(userId), "/", System.Uri.EscapeDataString(boardId), "/near" });
      var ___data = new System.Collections.Generic.Dictionary<string, object> {
        { "reverse", reverse },
      };
      return new Request<GetNearResponse>("GET", ___requestUrl, ___data, GetNearResponse.ParseJson);
    }

    public static Taldavex.Promise.IPromise<Response<GetNearResponse>> SendGetNearRequest(IContext ctx, string userId, string boardId, bool reverse) {
      var ___request = GetNearRequest(userId, boardId, reverse);
      ___request.Send(ctx);
      return ___request.P;
    }

    public static Request<System.Collections.Generic.Dictionary<string,object>> RemoveRequest(string userId, string boardId, System.Collections.Generic.ICollection<string> idsToRemove) {
      var ___requestUrl = string.Join("", new string[] { "/leaderboard/", System.Uri.EscapeDataString(userId), "/", System.Uri.EscapeDataString(boardId), "/", System.Uri.EscapeDataString(MiniJSON.Json.Serialize(idsToRemove)) });
      return new Request<System.Collections.Generic.Dictionary<string,object>>("DELETE", ___requestUrl, null, Request.DoNotParse);
    }

    public static Taldavex.Promise.IPromise<Response<System.Collections.Generic.Dictionary<string,object>>> SendRemoveRequest(IContext ctx, string userId, string boardId, System.Collections.Generic.ICollection<string> idsToRemove) {
      var ___request = RemoveRequest(userId, boardId, idsToRemove);
      ___request.Send(ctx);
      return ___request.P;
    }

    public struct GetRangeByRankResponse {

      public object Data { get; set; }

      public static GetRangeByRankResponse ParseJson(System.Collections.Generic.Dictionary<string,object> json) {
        return new GetRangeByRankResponse {
          Data = (object) json["data"],
        };
      }

      private static void AOT_Fix() {
        Taldavex.Promise.Deferred<GetRangeByRankResponse> ___deferred = null;
        System.Func<Taldavex.Functional.Exceptional<GetRangeByRankResponse>, Taldavex.Functional.Exceptional<Response<GetRangeByRankResponse>>> ___mapper = null;
        ___deferred.Finally<Response<GetRangeByRankResponse>>(___mapper);
      }
      
    }

    public struct GetNearResponse {

      public long Rank { get; set; }

      public long Score { get; set; }

      public string NearId { get; set; }

      public long NearRank { get; set; }

      public long NearScore { get; set; }

      public static GetNearResponse ParseJson(System.Collections.Generic.Dictionary<string,object> json) {
        return new GetNearResponse {
          Rank = (long) json["rank"],
          Score = (long) json["score"],
          NearId = (string) json["nearId"],
          NearRank = (long) json["nearRank"],
          NearScore = (long) json["nearScore"],
        };
      }

      private static void AOT_Fix() {
        Taldavex.Promise.Deferred<GetNearResponse> ___deferred = null;
        System.Func<Taldavex.Functional.Exceptional<GetNearResponse>, Taldavex.Functional.Exceptional<Response<GetNearResponse>>> ___mapper = null;
        ___deferred.Finally<Response<GetNearResponse>>(___mapper);
      }
      
    }
    
  }
}
