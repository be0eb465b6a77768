/*
 * Adapts a synchronous Get/Set cache to the AsyncDataEntityCache interface by running each call at
 * once on the caller's thread and returning an already completed promise.
 */
using System;
using Taldavex.Promise;

namespace Taldavex {
	/// <summary>
	/// A cache that has both synchronous and asynchronous methods
	/// Synchronous methods are default for performance
	/// </summary>
	public abstract class SyncDataEntityCache : AsyncDataEntityCache
	{
		protected SyncDataEntityCache()
    	{
		}

		#region SyncDataEntityCache
		public abstract Functional.Exceptional<T> Get<T>(IContext ctx, string entityId) where T : Data.DataEntity;
		public abstract void Set(IContext ctx, string entityId, Data.DataEntity entity);
		#endregion

		#region AsyncDataEntityCache
		IPromise<T> AsyncDataEntityCache.GetAsync<T>(IContext ctx, string entityId) {
			return new Deferred<T>().Complete(Get<T>(ctx, entityId));
		}

		/// <summary>
		/// An exception from Set is caught and returned as a completed failed promise; success
		/// completes with a null value.
		/// </summary>
		IPromise AsyncDataEntityCache.SetAsync(IContext ctx, string entityId, Data.DataEntity entity) {
			try {
				Set(ctx, entityId, entity);
				return new Deferred().Complete(Functional.Exceptional<object>.Value(null));
			}
			catch(Exception ex) {
				return new Deferred().Complete(Functional.Exceptional<object>.Exception(ex));
			}
		}
        #endregion
	}
}
