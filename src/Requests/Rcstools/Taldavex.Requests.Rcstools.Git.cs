namespace Taldavex.Requests.Rcstools {

  /// <summary>
  /// Endpoints for fetching information about what versions of the service are
  /// presently deployed
  /// </summary>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("Taldavex:rcstools-git", "0.0.1")]
  public static class Git {

    // public api

    public static Request<System.Collections.Generic.Dictionary<string,object>> VersionRequest() {
      var ___requestUrl = string.Join("", new string[] { "/r/git/version" });
      return new Request<System.Collections.Generic.Dictionary<string,object>>("GET", ___requestUrl, null, Request.DoNotParse);
    }

    public static Taldavex.Promise.IPromise<Response<System.Collections.Generic.Dictionary<string,object>>> SendVersionRequest(IContext ctx) {
      var ___request = VersionRequest();
      ___request.Send(ctx);
      return ___request.P;
    }
    
  }
}
