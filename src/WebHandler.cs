using System.Collections;

namespace Taldavex {
    /// <summary>
    /// An abstract class responsible for transfering the <see cref="Request"/> from
    /// the client to the server.
    /// </summary>
    public abstract class WebHandler : IWebHandler {
        /// <summary>
        /// The default time to wait for a server response in milliseconds.
        /// </summary>
        public const int DefaultTimeout = 10000;

        /// <summary>
        /// Sends the request.
        /// </summary>
        /// <returns>A Unity coroutine routine.</returns>
        /// <param name="rq">The request to send.</param>
        public abstract IEnumerator Send(Request rq);
    }
}
