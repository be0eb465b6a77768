/*
 * Bundles what callers share: logger, web handler, async persistent and sync local entity caches,
 * coroutine running with optional delay, exception reporting, device identity, encryption key and
 * path resolution.
 */
using System;
using System.Collections;
using Taldavex.Logger;

namespace Taldavex
{
	public interface IContext
	{
		LoggerAdapter Logger { get; }
		IWebHandler WebHandler { get; }
		AsyncDataEntityCache PersistentCache { get; }
		SyncDataEntityCache LocalCache { get; }

		void Run(IEnumerator co, float waitForSeconds = 0, string executionName = null);
		bool Throw(Exception ex);

		string DeviceIdentifier { get; }
		string EncryptionKey { get; }
		string GetAbsolutePath(string relativePath);
	}
}
