/*
 * Saves and loads files under the context's absolute paths, with synchronous calls that return or
 * throw and thread-pool wrappers that settle a promise. Save writes through a .temp file and
 * File.Replace, so the previous content sits in a .bak file during the swap. Load reads the main
 * file first and falls back to that .bak on any read or parse error. The encrypted variants wrap
 * AES around the same calls, with the device identifier as the default extra secret, and the JSON
 * loaders accept BSON, base64 or plain JSON text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using MiniJSON;
using Taldavex.Promise;
using Metsys.Bson;

namespace Taldavex
{
    public static partial class FileUtil
    {
		// One lock per destination path, held for the whole of each save to it.
		static readonly ConcurrentDictionary<string, object> mSaveLocks = new ConcurrentDictionary<string, object>();

		#region Save File
		/// <summary>
		/// T is checked by its static type: only string and byte[] are accepted, and anything else
		/// throws ArgumentException before any file is touched.
		/// </summary>
		public static void Save<T>(this IContext ctx, T data, string relativePath) where T : class {
			Action<string> saveFile;
			if (typeof(T) == typeof(string)) {
				saveFile = dest => File.WriteAllText(dest, data as string);
			}
			else if (typeof(T) == typeof(byte[])) {
				saveFile = dest => File.WriteAllBytes(dest, data as byte[]);
			}
			else {
				throw new ArgumentException();
			}

			var absolutePath = ctx.GetAbsolutePath(relativePath);
			var pathBackupFile = absolutePath + ".bak";
			// Every save to one path uses these same two names, so saves to that path take its
			// lock below and run one at a time.
			var pathTempFile = absolutePath + ".temp";

			lock (mSaveLocks.GetOrAdd(absolutePath, path => new object())) {
				// Make sure there is no temperary file
				if (File.Exists(pathTempFile)) File.Delete(pathTempFile);

				// Saving file content
				if (data == null) {
					// Just delete old data if null
					if (File.Exists(pathBackupFile)) File.Delete(pathBackupFile);
					// Null data removes both the file and its backup, so a later Load of this path
					// finds nothing.
					if (File.Exists(absolutePath)) File.Delete(absolutePath);
				}
				else if (!File.Exists(absolutePath)) {
					// Simple saving if no file
					saveFile(absolutePath);
				}
				else {
					// Save temp file,
					// Move old file to backup,
					// And then overwrite old file
					saveFile(pathTempFile);
					// A stale backup left by an earlier failed cleanup is removed first, so the
					// backup made next holds the content being replaced now.
					if (File.Exists(pathBackupFile)) File.Delete(pathBackupFile);
					// Until this call the old file is untouched; afterwards the new content is at
					// the path and the old one at .bak, which Load falls back to.
					File.Replace(pathTempFile, absolutePath, pathBackupFile, true);

					ctx.Logger.Silly("Successfully Saved File : `{0}`", relativePath);

					// Try to delete backup file
					// If, sorry we just let it be there
					try { File.Delete(pathBackupFile); }
					catch(Exception ex) {
						// A leftover .bak is not fatal: the next save to this path deletes it
						// before its own Replace.
						ctx.Logger.Warn("Exception occured while deleting `{0}` : `{1}`", pathBackupFile, ex);
					}
				}
			}
		}

		/// <summary>
		/// Runs Save on a thread-pool thread; the promise resolves after the write or rejects with
		/// whatever Save threw, including the ArgumentException for an unsupported T.
		/// </summary>
		public static IPromise SaveAsync<T>(this IContext ctx, T data, string relativePath) where T : class {
			Deferred deferred = new Deferred();
			ThreadPool.QueueUserWorkItem(state => {
				try {
					ctx.Save(data, relativePath);
					deferred.Resolve();
				}
				catch(Exception ex) {
					deferred.Reject(ex);
				}
			});
			return deferred;
		}

		public static void SaveEncrypted<T>(this IContext ctx, T data, string relativePath, string key) where T : class {
			// The device identifier's ASCII bytes go in as the extra secret, matching
			// LoadEncrypted's default; an encryption failure throws here, so nothing is written.
			var cipherText = CryptoUtil.EncryptAES<T>(data, key, System.Text.Encoding.ASCII.GetBytes(ctx.DeviceIdentifier)).ThrowOrExtract();
			ctx.Save(cipherText, relativePath);
		}

		public static IPromise SaveEncryptedAsync<T>(this IContext ctx, T data, string relativePath, string key) where T : class {
			Deferred deferred = new Deferred();
			ThreadPool.QueueUserWorkItem(state => {
				try {
					ctx.SaveEncrypted(data, relativePath, key);
					deferred.Resolve();
				}
				catch(Exception ex) {
					deferred.Reject(ex);
				}
			});
			return deferred;
		}
		#endregion

		#region Load File
		/// <summary>
		/// Tries the main file, then its .bak. A missing file is skipped quietly, while a read,
		/// filter or parser exception is logged as a warning and the next candidate is tried. If
		/// both are absent or fail, the result holds a FileLoadException instead of throwing.
		/// </summary>
		public static Functional.Exceptional<T> Load<T>(this IContext ctx, string relativePath, Func<byte[], T> parser) {
			var absolutePath = ctx.GetAbsolutePath(relativePath);
			var pathBackupFile = absolutePath + ".bak";

			foreach(var filePath in new string[] { absolutePath, pathBackupFile }) {
				try {
					if (File.Exists(filePath)) {
						// Every parser sees the data after PreFilterData, so a file holding base64
						// text reaches it already decoded.
						var filtered = PreFilterData(File.ReadAllBytes(filePath));
						var value = parser.Invoke(filtered);
						ctx.Logger.Debug("Successfully read file `{0}`", filePath);
						return Functional.Exceptional<T>.Value(value);
					}
				}
				catch(Exception ex) {
					ctx.Logger.Warn("Exception occured while reading `{0}` : `{1}`", filePath, ex);
				}
			}

			return Functional.Exceptional<T>.Exception(new FileLoadException());
		}

		public static IPromise<T> LoadAsync<T>(this IContext ctx, string relativePath, Func<byte[], T> parser) {
			Deferred<T> deferred = new Deferred<T>();
			ThreadPool.QueueUserWorkItem(state => deferred.Complete(ctx.Load(relativePath, parser)));
			return deferred;
		}

		public static Functional.Exceptional<string> Load(this IContext ctx, string relativePath) {
			return ctx.Load(relativePath, data => Encoding.UTF8.GetString(data));
		}

		public static IPromise<string> LoadAsync(this IContext ctx, string relativePath) {
			Deferred<string> deferred = new Deferred<string>();
			ThreadPool.QueueUserWorkItem(state => deferred.Complete(ctx.Load(relativePath)));
			return deferred;
		}

		/// <summary>
		/// Decrypt the file using the specified parser.
		/// </summary>
		/// <param name="relativePath">relative path of the file to decrypt</param>
		/// <param name="key">key used in conjunction with secret to decrypt with.</param>
		/// <param name="secret">(Optional) additional secret for decryption</param>
		/// <param name="parser">parses the decrypted byte array</param>
		public static Functional.Exceptional<T> LoadEncrypted<T>(this IContext ctx, string relativePath, string key, Func<byte[], T> parser, byte[] secret = null) {
			return ctx.Load(relativePath, cipherText => {
				// Decryption runs inside the parser, so a main file that fails to decrypt falls
				// back to decrypting .bak through Load's catch; secret defaults to the device
				// identifier bytes that SaveEncrypted uses.
				var plainText = CryptoUtil.DecryptAES<byte[]>(cipherText, key, secret ?? Encoding.ASCII.GetBytes(ctx.DeviceIdentifier)).ThrowOrExtract();
				return parser(plainText);
			});
		}

		public static IPromise<T> LoadEncryptedAsync<T>(this IContext ctx, string relativePath, string key, Func<byte[], T> parser) {
			Deferred<T> deferred = new Deferred<T>();
			// The async variants take no secret, so they use the device identifier default.
			ThreadPool.QueueUserWorkItem(state => deferred.Complete(ctx.LoadEncrypted(relativePath, key, parser)));
			return deferred;
		}

		public static Functional.Exceptional<byte[]> LoadEncrypted(this IContext ctx, string relativePath, string key) {
			return ctx.LoadEncrypted(relativePath, key, data => data);
		}

		public static IPromise<byte[]> LoadEncryptedAsync(this IContext ctx, string relativePath, string key) {
			Deferred<byte[]> deferred = new Deferred<byte[]>();
			ThreadPool.QueueUserWorkItem(state => deferred.Complete(ctx.LoadEncrypted(relativePath, key)));
			return deferred;
		}

		public static Functional.Exceptional<Dictionary<string, object>> LoadJson(this IContext ctx, string relativePath) {
			return ctx.Load(relativePath, DecodeObjectFromBytes);
		}

		public static IPromise<Dictionary<string, object>> LoadJsonAsync(this IContext ctx, string relativePath) {
			Deferred<Dictionary<string, object>> deferred = new Deferred<Dictionary<string, object>>();
			ThreadPool.QueueUserWorkItem(state => deferred.Complete(ctx.LoadJson(relativePath)));
			return deferred;
		}

		public static Functional.Exceptional<Dictionary<string, object>> LoadEncryptedJson(this IContext ctx, string relativePath, string key, byte[] secret = null) {
			return ctx.LoadEncrypted(relativePath, key, DecodeObjectFromBytes, secret);
		}

		public static IPromise<Dictionary<string, object>> LoadEncryptedJsonAsync(this IContext ctx, string relativePath, string key) {
			Deferred<Dictionary<string, object>> deferred = new Deferred<Dictionary<string, object>>();
			ThreadPool.QueueUserWorkItem(state => deferred.Complete(ctx.LoadEncryptedJson(relativePath, key)));
			return deferred;
		}

		// Attempt to convert byte[] to dictionary
		private static Dictionary<string, object> DecodeObjectFromBytes(byte[] data) {
			// looks like BSON	
			if (data[data.Length - 1] == 0) {
				// A trailing zero byte is taken as BSON, whose documents end with one;
				// LongIntegers is passed through to the BSON deserializer.
				return Deserializer.Deserialize<Dictionary<string, object>>(data, new Deserializer.Options() { LongIntegers = true });
			}

			var text = System.Text.Encoding.UTF8.GetString(data);

			// looks like base64 encoding
			if (IsBase64(text)) {
				// Recurses on the decoded bytes, so nested base64 or base64-wrapped BSON is
				// unwrapped; inside Load, PreFilterData has already removed one layer.
				return DecodeObjectFromBytes(Convert.FromBase64String(text));
			}

			// just a normal JSON TEXT
			return (Dictionary<string, object>) Json.Deserialize(text);
		}

		// Decodes the file content if it is base64 encoded
		private static byte[] PreFilterData(byte[] data) {
			var text = Encoding.UTF8.GetString(data);
			// An empty file counts as base64 and becomes an empty array, on which
			// DecodeObjectFromBytes throws when it reads the last byte; Load then tries the
			// backup.
			return IsBase64(text) ? Convert.FromBase64String(text) : data;
		}

		private static bool IsBase64(string str) {
			// True only when the length is a multiple of 4 and the text uses only the base64
			// alphabet with up to three trailing '=' signs. JSON fails as soon as it has a brace
			// or quote, but any plain 8-letter word passes.
			return (str.Length % 4 == 0)
				&& Regex.IsMatch(str, "^[a-zA-Z0-9\\+/]*={0,3}$");
		}
		#endregion
	}
}
