/*
 * Runs the library end to end against a local GameServer, in five steps. A promise chain runs
 * first. A player entity is written by the local cache and read back from disk, then
 * round-tripped, encrypted, through the persistent cache. Two server requests follow, and last
 * comes an alias registration. Each step hands its work to the context and then calls PumpAll,
 * which returns only when no coroutine is left, so the steps finish in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MiniJSON;
using Stubs;
using Taldavex;
using Taldavex.Data;
using Taldavex.Promise;
using Taldavex.Requests.Network;
using Taldavex.Requests.Social;

namespace Example
{
	/// <summary>
	/// A game's own entity: a name and a score, kept at version 1.
	/// </summary>
	public class Player : DataEntity
	{
		public Player(string entityId, System.Collections.Generic.IDictionary<string, object> data = null) : base(entityId, data) { }

		/// <summary>
		/// The third argument supplies the value read when none is stored, here "" and 0.
		/// </summary>
		public Datum<string> Name { get { return GetOrCreateCachedDatum(1, "Name", () => ""); } }
		public Datum<int> Score { get { return GetOrCreateCachedDatum(1, "Score", () => 0); } }
	}

	public static class Program
	{
		public static void Main()
		{
			var dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
			var server = new GameServer();
			// The context is given the server's URL, so every request goes to the local listener.
			var ctx = new Context(dataFolder, server.Url);
			ctx.Logger.Info("Example data in {0}", dataFolder);

			// A promise chain, stepped by the context.
			Deferred<int>.Success(20)
				.Then(x => x + 1)
				.ThenAsync(x => Deferred<int>.Success(x * 2))
				.Then(x => Console.WriteLine("Promise chain gave {0}", x))
				.Then(() => { throw new InvalidOperationException("a failing step"); })
				.Catch(ex => Console.WriteLine("Caught: {0}", ex.Message))
				.Done(ctx);
			// Runs the chain to its end: 20 becomes 21, then 42, which is printed; the next step
			// throws and Catch prints its message.
			PumpAll(ctx);

			// An entity saved through the local cache, read back from disk by a new cache.
			var player = new Player("player-1");
			player.Name.Set("Ada");
			player.Score.Set(42);
			ctx.LocalCache.Set(ctx, "player-1", player);
			// A new FileCache over the same folder reads the file, so the values shown come from
			// disk.
			var readBack = new FileCache(ctx.GetAbsolutePath("local")).Get<Player>(ctx, "player-1").ThrowOrExtract();
			Console.WriteLine("Read back {0}: {1} with score {2}", readBack.EntityId.Get(), readBack.Name.Get(), readBack.Score.Get());

			// The same entity, encrypted, through the asynchronous cache.
			ctx.PersistentCache.SetAsync(ctx, "player-1", player)
				.ThenAsync(() => ctx.PersistentCache.GetAsync<Player>(ctx, "player-1"))
				.Then(saved => Console.WriteLine("Encrypted copy holds {0} with score {1}", saved.Name.Get(), saved.Score.Get()))
				.Done(ctx);
			PumpAll(ctx);

			// Requests to the stand-in server.
			server.Reply("GET /r/time", "{\"time\": \"2026-12-13T10:00:00Z\"}");
			// The reply is registered before the request is sent; ThrowOrExtract rethrows inside
			// Then if the request failed.
			Status.SendTimeRequest(ctx)
				.Then(response => Console.WriteLine("Server time: {0:u}", response.Result.ThrowOrExtract().Time.ToUniversalTime()))
				.Done(ctx);
			Leaderboard.SendHighscoreRequest(ctx, "ada", new List<string> { "bob" }, 1200, "weekly", false)
				.Then(response => Console.WriteLine("Highscore answer: {0}", Json.Serialize(response.Result.ThrowOrExtract())))
				.Done(ctx);
			// Waits for both requests, which run side by side as separate coroutines.
			PumpAll(ctx);

			// Two aliases registered through the server.
			server.Reply("GET /r/aliases/players/[\"urn:user:1\",\"urn:user:2\"]", "{\"aliases\": {\"urn:user:1\": \"Ada\", \"urn:user:2\": \"Bob\"}}");
			var aliases = new AliasProvider(ctx, "players");
			aliases.OnChanged += added => Console.WriteLine("New aliases: {0}", string.Join(", ", added));
			// The reply key holds the path Alias.GetAliasesRequest builds for these ids, with the
			// list JSON-serialized and escaped; the server unescapes the path before lookup.
			aliases.Register(ctx, new[] { "urn:user:1", "urn:user:2" }).Done(ctx);
			PumpAll(ctx);
			// Read only after pumping, once the registration has finished.
			foreach (var alias in aliases.Aliases)
				Console.WriteLine("Alias {0} = {1}", alias.Key, alias.Value);

			// Closing the listener makes GetContext throw, which ends the serving thread.
			server.Dispose();
		}

		/// <summary>
		/// Sleeps 1 ms a round so the loop yields while HTTP replies are awaited; there is no time
		/// limit.
		/// </summary>
		static void PumpAll(Context ctx)
		{
			while (ctx.Pump())
				Thread.Sleep(1);
		}
	}
}
