/*
 * Keeps DataEntity objects by id in an in-memory LRU in front of one JSON file per id under a
 * folder, optionally encrypted with the context's key. Get checks the LRU first and, on a miss,
 * reads and deserializes the file and fills the LRU. Set writes through to both, and a null entity
 * removes the id from both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Taldavex.Data;
using MiniJSON;

namespace Taldavex
{
    public class FileCache : SyncDataEntityCache
    {
		private readonly LruCache<string, DataEntity> Lru;
		private readonly string CacheFolder;
		private readonly bool Encrypted;

        public FileCache(string cacheFolder, bool encrypted = false, int lruSize = 50) : base()
        {
            CacheFolder = cacheFolder;
			Encrypted = encrypted;

            // With an empty folder string no directory is created, and Path.Combine yields the
            // bare entity id as the path.
            if (CacheFolder != string.Empty) {
                Directory.CreateDirectory(CacheFolder);
            }

			Lru = new LruCache<string, DataEntity>(lruSize);
        }

        public override Functional.Exceptional<T> Get<T>(IContext ctx, string entityId) {
			if (entityId == null) {
				return Functional.Exceptional<T>.Exception(new Exception("null entityId"));
			}

			// return the in-memory entry if present
			DataEntity cached;
			// A hit skips the file entirely; the cast throws if the stored entity is not a T.
			if (Lru.Find(ref entityId, out cached)) {
				return Functional.Exceptional<T>.Value((T)cached);
			}

			// load the file containing the JSON
			Functional.Exceptional<Dictionary<string, object>> fileJson;
			var fullPath = Path.Combine(CacheFolder, entityId);
			if (Encrypted) {
				fileJson = FileUtil.LoadEncryptedJson(ctx, fullPath, ctx.EncryptionKey);
			}
			else {
				fileJson = FileUtil.LoadJson(ctx, fullPath);
			}
			
			// deserialize into a DataEntity
			return fileJson
				.ApplyRight(json => {
					// Runs only when the load succeeded; a failed load passes its exception
					// through and leaves the LRU untouched.
					var entity = DataEntity.Deserialize<T>(entityId, json);
					Lru[entityId] = entity;
					return entity;
				});
        }

        public override void Set(IContext ctx, string entityId, DataEntity entity) {
			// Save with null data deletes both the file and its .bak, so a later Get misses in
			// memory and on disk.
			if (entity == null) {
				Lru.Remove(entityId);
				FileUtil.Save<byte[]>(ctx, null, Path.Combine(CacheFolder, entityId));
			}
			else {
				var jsonString = Json.Serialize(entity);
				Lru[entityId] = entity;
				if (Encrypted) {
					FileUtil.SaveEncrypted<string>(ctx, jsonString, Path.Combine(CacheFolder, entityId), ctx.EncryptionKey);
				}
				else {
					FileUtil.Save<string>(ctx, jsonString, Path.Combine(CacheFolder, entityId));
				}
			}
        }
	}
}
