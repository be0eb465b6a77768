namespace Taldavex.Requests.Network {

  /// <summary>
  /// Basic network endpoints related to connectivity
  /// </summary>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("Taldavex:network-status", "0.0.1")]
  public static class Status {

    // public api

    public static Request<System.Collections.Generic.Dictionary<string,object>> StatusRequest(System.Collections.Generic.Dictionary<string,object> data) {
      var ___requestUrl = string.Join("", new string[] { "/r/status" });
      return new Request<System.Collections.Generic.Dictionary<string,object>>("GET", ___requestUrl, data, Request.DoNotParse);
    }

    public static Taldavex.Promise.IPromise<Response<System.Collections.Generic.Dictionary<string,object>>> SendStatusRequest(IContext ctx, System.Collections.Generic.Dictionary<string,object> data) {
      var ___request = StatusRequest(data);
      ___request.Send(ctx);
      return ___request.P;
    }

    public static Request<TimeResponse> TimeRequest() {
      var ___requestUrl = string.Join("", new string[] { "/r/time" });
      return new Request<TimeResponse>("GET", ___requestUrl, null, TimeResponse.ParseJson);
    }

    public static Taldavex.Promise.IPromise<Response<TimeResponse>> SendTimeRequest(IContext ctx) {
      var ___request = TimeRequest();
      ___request.Send(ctx);
      return ___request.P;
    }

    public struct TimeResponse {

      public System.DateTime Time { get; set; }

      public static TimeResponse ParseJson(System.Collections.Generic.Dictionary<string,object> json) {
        return new TimeResponse {
          Time = json["time"] is System.DateTime ? (System.DateTime) json["time"] : System.DateTime.Parse((string)json["time"]),
        };
      }

      private static void AOT_Fix() {
        Taldavex.Promise.Deferred<TimeResponse> ___deferred = null;
        System.Func<Taldavex.Functional.Exceptional<TimeResponse>, Taldavex.Functional.Exceptional<Response<TimeResponse>>> ___mapper = null;
        ___deferred.Finally<Response<TimeResponse>>(___mapper);
      }
      
    }
    
  }
}
