using Taldavex.Functional;

namespace Taldavex
{
	/// <summary>
	/// The outcome of a request: the parsed reply, or the exception that ended it.
	/// </summary>
	public class Response<T>
	{
		public readonly Exceptional<T> Result;

		public Response(Exceptional<T> result)
		{
			Result = result;
		}
	}
}
