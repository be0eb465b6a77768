/*
 * Sends a request as an enumerator, which callers step like a coroutine.
 */
using System.Collections;

namespace Taldavex
{
	public interface IWebHandler
	{
		IEnumerator Send(Request rq);
	}
}
