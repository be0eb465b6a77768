/*
 * Covers utility pieces: AtomicBoolean, the LoggerAdapter level methods, AES through CryptoUtil,
 * file saving and loading on the context, JSON loading from plain, Base64 and BSON content with
 * fallback to a backup, and FileCache storage in memory and on disk. Most calls return an
 * Exceptional value: IsLeft marks a failure, and ThrowOrExtract returns the value or throws the
 * failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Example;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using Taldavex.Logger;
using Xunit;

namespace Taldavex.Tests
{
	public class UtilTests
	{
		[Fact]
		public void AtomicBooleanGetSetReturnsThePreviousValue()
		{
			var flag = new AtomicBoolean(false);
			// GetSet stores the new value and returns the one it replaced: first false, then true.
			Assert.False(flag.GetSet(true));
			Assert.True(flag.GetSet(true));
			Assert.True(flag.Value);
		}

		[Fact]
		public void EveryLevelAndFormatReachesTheWriter()
		{
			var log = new List<LogData>();
			// The adapter hands each entry to the given delegate, so entries collect in the list.
			var logger = new LoggerAdapter(log.Add);
			var before = DateTime.UtcNow;

			logger.Emergency("t"); logger.Alert("t"); logger.Critical("t"); logger.Error("t"); logger.Warn("t");
			logger.Notice("t"); logger.Info("t"); logger.Debug("t"); logger.Verbose("t"); logger.Silly("t");
			logger.Emergency("{0}", "f"); logger.Alert("{0}", "f"); logger.Critical("{0}", "f"); logger.Error("{0}", "f"); logger.Warn("{0}", "f");
			logger.Notice("{0}", "f"); logger.Info("{0}", "f"); logger.Debug("{0}", "f"); logger.Verbose("{0}", "f"); logger.Silly("{0}", "f");

			// The calls above follow the order of the LogLevel values, ten levels in all. The two
			// passes, plain text and then format, must each match that order.
			var levels = Enum.GetValues<LogLevel>();
			Assert.Equal(levels.Concat(levels), log.Select(entry => entry.mLevel));
			Assert.Equal(Enumerable.Repeat("t", 10).Concat(Enumerable.Repeat("f", 10)), log.Select(entry => entry.mText));
			// Each entry records the calling method's name, so it must name this test.
			Assert.All(log, entry => Assert.Equal(nameof(EveryLevelAndFormatReachesTheWriter), entry.mDebug.mMethod));
			// Entry times must be UTC, because they are checked against a window read from
			// DateTime.UtcNow.
			Assert.All(log, entry => Assert.InRange(entry.mTime, before, DateTime.UtcNow));
		}

		[Fact]
		public void AesRoundTripsAndFailsWithoutThrowing()
		{
			var salt = Encoding.ASCII.GetBytes("salt-of-eight");
			var cipher = CryptoUtil.EncryptAES("secret text", "key", salt).ThrowOrExtract();
			Assert.Equal("secret text", Encoding.UTF8.GetString(CryptoUtil.DecryptAES(cipher, "key", salt).ThrowOrExtract()));
			var bytes = new byte[] { 0, 1, 2, 250 };
			// The byte overload must round-trip bytes that are not text, such as 250.
			Assert.Equal(bytes, CryptoUtil.DecryptAES(CryptoUtil.EncryptAES(bytes, "key", salt).ThrowOrExtract(), "key", salt).ThrowOrExtract());

			// A wrong key may fail, or may by chance pass padding and yield other text. Either
			// outcome is accepted.
			var wrongSecret = CryptoUtil.DecryptAES(cipher, "other key", salt);
			Assert.True(wrongSecret.IsLeft || Encoding.UTF8.GetString(wrongSecret.RightValue) != "secret text");
			// Truncated ciphertext must come back as a failed result, not as an exception.
			Assert.True(CryptoUtil.DecryptAES(cipher.Take(10).ToArray(), "key", salt).IsLeft);
			Assert.True(CryptoUtil.DecryptAES(cipher.Take(3).ToArray(), "key", salt).IsLeft);

			// A salt with the same bytes in another order derives its own key.
			var secret = Guid.NewGuid().ToString();
			// Derives a key for this secret and salt first, so that the next step checks that a
			// salt with the same bytes in another order gets its own key instead of this one.
			CryptoUtil.EncryptAES("first", secret, salt);
			var swapped = CryptoUtil.EncryptAES("secret text", secret, Encoding.ASCII.GetBytes("aslt-of-eight")).ThrowOrExtract();
			var crossed = CryptoUtil.DecryptAES(swapped, secret, salt);
			Assert.True(crossed.IsLeft || Encoding.UTF8.GetString(crossed.RightValue) != "secret text");

			// Threads that need the same new key at once all succeed.
			for (int round = 0; round < 20; round++)
			{
				var shared = Guid.NewGuid().ToString();
				var start = new Barrier(4);
				var results = new Functional.Exceptional<byte[]>[4];
				var threads = Enumerable.Range(0, 4).Select(i => new Thread(() => { start.SignalAndWait(); results[i] = CryptoUtil.EncryptAES("text", shared, salt); })).ToList();
				threads.ForEach(thread => thread.Start());
				threads.ForEach(thread => thread.Join());
				Assert.All(results, result => Assert.False(result.IsLeft));
			}
		}

		[Fact]
		public void FileSaveAndLoad()
		{
			var ctx = Helpers.NewContext();
			var path = ctx.GetAbsolutePath("note.txt");

			ctx.Save("first text", "note.txt");
			ctx.Save("second text", "note.txt");
			Assert.Equal("second text", ctx.Load("note.txt").ThrowOrExtract());
			// A finished save must leave neither its .temp nor its .bak file behind.
			Assert.False(File.Exists(path + ".temp") || File.Exists(path + ".bak"));
			// Saving null deletes the file, and loading afterwards fails.
			ctx.Save<string>(null, "note.txt");
			Assert.False(File.Exists(path));
			Assert.True(ctx.Load("note.txt").IsLeft);

			ctx.Save(new byte[] { 0, 1, 2 }, "data.bin");
			// The identity converter returns the stored bytes unchanged.
			Assert.Equal(new byte[] { 0, 1, 2 }, ctx.Load("data.bin", data => data).ThrowOrExtract());

			ctx.SaveEncrypted("hidden words", "secret.bin", ctx.EncryptionKey);
			// The encrypted file must not contain the plain words.
			Assert.DoesNotContain("hidden", File.ReadAllText(ctx.GetAbsolutePath("secret.bin")));
			Assert.Equal("hidden words", Encoding.UTF8.GetString(ctx.LoadEncrypted("secret.bin", ctx.EncryptionKey).ThrowOrExtract()));
		}

		[Fact]
		public void JsonBase64AndBsonContentLoad()
		{
			var ctx = Helpers.NewContext();
			// The same kind of object is stored as plain JSON, as Base64 text and as BSON;
			// LoadJson reads all three.
			File.WriteAllText(ctx.GetAbsolutePath("plain.json"), "{\"n\":1}");
			File.WriteAllText(ctx.GetAbsolutePath("base64.json"), Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"n\":2}")));
			var bson = new MemoryStream();
			using (var writer = new BsonDataWriter(bson))
			{
				writer.WriteStartObject();
				writer.WritePropertyName("n");
				writer.WriteValue(3);
				writer.WritePropertyName("list");
				new JArray(4, "five").WriteTo(writer);
				writer.WriteEndObject();
			}
			File.WriteAllBytes(ctx.GetAbsolutePath("doc.bson"), bson.ToArray());

			Assert.Equal(1L, ctx.LoadJson("plain.json").ThrowOrExtract()["n"]);
			Assert.Equal(2L, ctx.LoadJson("base64.json").ThrowOrExtract()["n"]);
			var document = ctx.LoadJson("doc.bson").ThrowOrExtract();
			Assert.Equal(3L, document["n"]);
			// A BSON array comes back as a List<object>, and its integer as a long.
			Assert.Equal(new List<object> { 4L, "five" }, document["list"]);
		}

		[Fact]
		public void BrokenMainFileFallsBackToBackup()
		{
			var ctx = Helpers.NewContext();
			var path = ctx.GetAbsolutePath("state.json");
			// The main file holds broken JSON, so loading falls back to the .bak copy. Once the
			// backup is deleted, loading fails.
			File.WriteAllText(path, "{\"n\":");
			File.WriteAllText(path + ".bak", "{\"n\":1}");

			Assert.Equal(1L, ctx.LoadJson("state.json").ThrowOrExtract()["n"]);
			File.Delete(path + ".bak");
			Assert.True(ctx.LoadJson("state.json").IsLeft);
		}

		[Fact]
		public void AsyncSaveAndLoad()
		{
			var ctx = Helpers.NewContext();
			string text = null;
			Dictionary<string, object> json = null;

			ctx.SaveAsync("async text", "async.txt").ThenAsync(() => ctx.LoadAsync("async.txt")).Then(loaded => { text = loaded; }).Done(ctx);
			ctx.SaveEncryptedAsync("{\"n\":4}", "async.bin", ctx.EncryptionKey)
				.ThenAsync(() => ctx.LoadEncryptedJsonAsync("async.bin", ctx.EncryptionKey)).Then(loaded => { json = loaded; }).Done(ctx);
			ctx.Drain();

			Assert.Equal("async text", text);
			Assert.Equal(4L, json["n"]);

			// Saves to one path that overlap all succeed and leave one whole text.
			var failures = 0;
			// Twenty async saves to one path overlap. None may fail, and the file must end with
			// one complete text.
			ctx.Save("start", "busy.txt");
			for (int i = 0; i < 20; i++)
				ctx.SaveAsync("text " + i, "busy.txt").Catch(ex => failures++).Done(ctx);
			ctx.Drain();
			Assert.Equal(0, failures);
			Assert.StartsWith("text ", ctx.Load("busy.txt").ThrowOrExtract());
		}

		[Fact]
		public void FileCacheKeepsEntitiesInMemoryAndOnDisk()
		{
			var ctx = Helpers.NewContext();
			var player = new Player("p1");
			player.Name.Set("Ada");
			player.Score.Set(3);

			// The cache keeps this same instance in memory and also writes it under "local", where
			// a new FileCache on that folder reads back an equal copy.
			ctx.LocalCache.Set(ctx, "p1", player);
			Assert.Same(player, ctx.LocalCache.Get<Player>(ctx, "p1").ThrowOrExtract());
			var fromDisk = new FileCache(ctx.GetAbsolutePath("local")).Get<Player>(ctx, "p1").ThrowOrExtract();
			Assert.Equal("Ada", fromDisk.Name.Get());
			Assert.Equal(3, fromDisk.Score.Get());

			Player saved = null;
			// The cast exposes GetAsync on a new cache over the persistent folder. The stored file
			// must not contain the name as plain text.
			ctx.PersistentCache.SetAsync(ctx, "p1", player)
				.ThenAsync(() => ((AsyncDataEntityCache)new FileCache(ctx.GetAbsolutePath("persistent"), true)).GetAsync<Player>(ctx, "p1"))
				.Then(loaded => { saved = loaded; }).Done(ctx);
			ctx.Drain();
			Assert.Equal("Ada", saved.Name.Get());
			Assert.DoesNotContain("Ada", File.ReadAllText(ctx.GetAbsolutePath("persistent/p1")));

			// Setting null removes the entry, so a later Get fails.
			ctx.LocalCache.Set(ctx, "p1", null);
			Assert.True(ctx.LocalCache.Get<Player>(ctx, "p1").IsLeft);
		}

		[Fact]
		public void FileCacheDropsTheLeastRecentlyUsedEntity()
		{
			var ctx = Helpers.NewContext();
			// Capacity 2. Trace: a and b are stored, reading a makes it the most recent, and
			// adding c drops b from memory. a is still the same instance, while b is read back
			// from disk as a new one.
			var cache = new FileCache(ctx.GetAbsolutePath("lru"), false, 2);
			var a = new Player("a");
			var b = new Player("b");
			cache.Set(ctx, "a", a);
			cache.Set(ctx, "b", b);
			cache.Get<Player>(ctx, "a");
			cache.Set(ctx, "c", new Player("c"));

			Assert.Same(a, cache.Get<Player>(ctx, "a").ThrowOrExtract());
			Assert.NotSame(b, cache.Get<Player>(ctx, "b").ThrowOrExtract());
		}
	}
}
