namespace Taldavex.Requests.Facebook {

  /// <summary>
  /// Endpoints related to authentication and ownership of facebook coupons
  /// </summary>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("Taldavex:facebook-coupons", "0.0.1")]
  public static class Coupons {

    // public api

    public static Request<CreateCouponResponse> CreateCouponRequest(string code, string notifType, string notifValue, System.Collections.Generic.Dictionary<string,object> text, string secretKey, long newerThan, System.Collections.Generic.ICollection<string> exclude) {
      var ___requestUrl = string.Join("", new string[] { "/r/coupons/", System.Uri.EscapeDataString(code) });
      var ___data = new System.Collections.Generic.Dictionary<string, object> {
        { "notifType", notifType },
        { "notifValue", notifValue },
        { "text", text },
        { "secretKey", secretKey },
        { "newerThan", newerThan },
        { "exclude", exclude },
      };
      return new Request<CreateCouponResponse>("PUT", ___requestUrl, ___data, CreateCouponResponse.ParseJson);
    }

    public static Taldavex.Promise.IPromise<Response<CreateCouponResponse>> SendCreateCouponRequest(IContext ctx, string code, string notifType, string notifValue, System.Collections.Generic.Dictionary<string,object> text, string secretKey, long newerThan, System.Collections.Generic.ICollection<string> exclude) {
      var ___request = CreateCouponRequest(code, notifType, notifValue, text, secretKey, newerThan, exclude);
      ___request.Send(ctx);
      return ___request.P;
    }

    public static Request<DeleteCouponResponse> DeleteCouponRequest(string code, string secretKey) {
      var ___requestUrl = string.Join("", new string[] { "/r/coupons/", System.Uri.EscapeDataString(code) });
      var ___data = new System.Collections.Generic.Dictionary<string, object> {
        { "secretKey", secretKey },
      };
      return new Request<DeleteCouponResponse>("DELETE", ___requestUrl, ___data, DeleteCouponResponse.ParseJson);
    }

    public static Taldavex.Promise.IPromise<Response<DeleteCouponResponse>> SendDeleteCouponRequest(IContext ctx, string code, string secretKey) {
      var ___request = DeleteCouponRequest(code, secretKey);
      ___request.Send(ctx);
      return ___request.P;
    }

    public static Request<RedeemCouponResponse> RedeemCouponRequest(string code, string facebookId) {
      var ___requestUrl = string.Join("", new string[] { "/r/coupons/", System.Uri.EscapeDataString(code), "/", System.Uri.EscapeDataString(facebookId) });
      return new Request<RedeemCouponResponse>("GET", ___requestUrl, null, RedeemCouponResponse.ParseJson);
    }

    public static Taldavex.Promise.IPromise<Response<RedeemCouponResponse>> SendRedeemCouponRequest(IContext ctx, string code, string facebookId) {
      var ___request = RedeemCouponRequest(code, facebookId);
      ___request.Send(ctx);
      return ___request.P;
    }

    public struct CreateCouponResponse {

      public bool Created { get; set; }

      public static CreateCouponResponse ParseJson(System.Collections.Generic.Dictionary<string,object> json) {
        return new CreateCouponResponse {
          Created = (bool) json["created"],
        };
      }

      private static void AOT_Fix() {
        Taldavex.Promise.Deferred<CreateCouponResponse> ___deferred = null;
        System.Func<Taldavex.Functional.Exceptional<CreateCouponResponse>, Taldavex.Functional.Exceptional<Response<CreateCouponResponse>>> ___mapper = null;
        ___deferred.Finally<Response<CreateCouponResponse>>(___mapper);
      }
      
    }

    public struct DeleteCouponResponse {

      public bool Deleted { get; set; }

      public static DeleteCouponResponse ParseJson(System.Collections.Generic.Dictionary<string,object> json) {
        return new DeleteCouponResponse {
          Deleted = (bool) json["deleted"],
        };
      }

      private static void AOT_Fix() {
        Taldavex.Promise.Deferred<DeleteCouponResponse> ___deferred = null;
        System.Func<Taldavex.Functional.Exceptional<DeleteCouponResponse>, Taldavex.Functional.Exceptional<Response<DeleteCouponResponse>>> ___mapper = null;
        ___deferred.Finally<Response<DeleteCouponResponse>>(___mapper);
      }
      
    }

    public struct RedeemCouponResponse {

      public bool Success { get; set; }

      public static RedeemCouponResponse ParseJson(System.Collections.Generic.Dictionary<string,object> json) {
        return new RedeemCouponResponse {
          Success = (bool) json["success"],
        };
      }

      private static void AOT_Fix() {
        Taldavex.Promise.Deferred<RedeemCouponResponse> ___deferred = null;
        System.Func<Taldavex.Functional.Exceptional<RedeemCouponResponse>, Taldavex.Functional.Exceptional<Response<RedeemCouponResponse>>> ___mapper = null;
        ___deferred.Finally<Response<RedeemCouponResponse>>(___mapper);
      }
      
    }
    
  }
}
