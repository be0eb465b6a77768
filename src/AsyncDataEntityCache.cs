using Taldavex.Promise;
using Taldavex.Data;

namespace Taldavex
{
	/// <summary>
	/// Cache whose reads and writes finish later, so each returns a promise. The context is passed
	/// in so the work can run and log within it.
	/// </summary>
	public interface AsyncDataEntityCache
	{
		///
		/// Gets the async.
		///
		/// <returns>The async.</returns>
		/// <param name="entityId">Entity identifier.</param>
		IPromise<T> GetAsync<T>(IContext ctx, string entityId) where T : DataEntity;

		///
		/// Sets the async.
		///
		/// <returns>The async.</returns>
		/// <param name="entityId">Entity identifier.</param>
		/// <param name="entity">Entity.</param>
		IPromise SetAsync(IContext ctx, string entityId, DataEntity entity);
	}
}
