/*
 * Keeps a per-group map from keys to alias strings, loaded from the local cache at construction
 * and refreshed by asking the engine for aliases. Register and Run both lead into Update, which
 * sends one request and hands the reply to Set. Set writes each entry into the shared Aliases
 * dictionary, saves the whole entity back to the local cache, and then raises OnChanged.
 */
using Taldavex.Data;
using Taldavex.Functional;
using Taldavex.EngineRequests;
using Taldavex.Promise;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Taldavex
{
    /// <summary>
    /// Entity holding the cached alias map as a single version-1 datum named Aliases, which is an
    /// empty dictionary when absent.
    /// </summary>
    class AliasData : DataEntity
    {
        public AliasData(string entityId, IDictionary<string, object> data = null) : base(entityId, data) { }

        public Datum<Dictionary<string,string>> Aliases { get { return GetOrCreateCachedDatum(1, "Aliases", () => new Dictionary<string, string>()); } }
    }

    public class AliasProvider
    {
        private AliasData mAliasData;
        private readonly string Group;

        public readonly Dictionary<string, string> Aliases;

        public delegate void ChangedEventHandler(ICollection<string> added);

        public event ChangedEventHandler OnChanged
        {
            add { mOnChanged += value; }
            remove { mOnChanged -= value; }
        }

        /// <summary>
        /// Starts as a no-op so Set can invoke it when nobody has subscribed.
        /// </summary>
        protected ChangedEventHandler mOnChanged = added => { };

        protected readonly int MaxBatchSize;
        protected readonly long MinUpdateDelay;

        public AliasProvider(IContext ctx, string aliasGroup, int maxBatchSize = 50, float updateDelaySeconds = -1)
        {
            Group = aliasGroup;
            MaxBatchSize = maxBatchSize;
            // A non-positive delay falls back to ten seconds, so the default of -1 gives
            // 100,000,000 ticks.
            MinUpdateDelay = updateDelaySeconds > 0 ? TimeSpan.FromSeconds(updateDelaySeconds).Ticks : TimeSpan.FromSeconds(10).Ticks;

            string id = "aliases:" + aliasGroup;

            // Any cache failure yields a fresh empty entity with the same id, so a cold cache
            // still gives a usable provider.
            mAliasData = ctx.LocalCache.Get<AliasData>(ctx, id).Match(ex => new AliasData(id), aliasData => aliasData);

            Aliases = mAliasData.Aliases.Get();
        }

        public void Run(IContext ctx)
        {
            // Refreshes every known key every 30 seconds; errors from each round are caught and
            // logged at debug level.
            ctx.LoopPromise(() => Update(ctx, Aliases.Keys).Catch(ex => ctx.Logger.Debug(ex.ToString())), TimeSpan.FromSeconds(30), -1);
        }

        public IPromise Register(IContext ctx, IEnumerable<string> aliases)
        {
            List<string> unknownAliases = new List<string>(aliases);

            List<string> unregistered = new List<string>();

            // Only keys not already in Aliases are requested; if all are known, Update gets an
            // empty list and resolves at once.
            for (int i = 0; i < unknownAliases.Count; i++)
                if (!Aliases.ContainsKey(unknownAliases[i]))
                    unregistered.Add(unknownAliases[i]);

            return Update(ctx, unregistered);
        }

        protected void Set(IContext ctx, IDictionary<string, object> aliases)
        {
            HashSet<string> changedAliases = new HashSet<string>();

            foreach (var alias in aliases)
            {
                string urn = alias.Key;
                // Non-string reply values are stored as null.
                string newAlias = alias.Value as String;

                string oldAlias = null;

                Aliases.TryGetValue(urn, out oldAlias);

                Aliases[urn] = newAlias;

                // Adds the new alias value only when it differs from the stored one, so re-sending
                // an unchanged alias adds nothing to the set passed to OnChanged.
                if (newAlias != oldAlias)
                    changedAliases.Add(newAlias);
            }

            mAliasData.Aliases.Set(Aliases);

            ctx.LocalCache.Set(ctx, mAliasData.EntityId.Get(), mAliasData);

            mOnChanged(changedAliases);
        }

        public IPromise Update(IContext ctx, ICollection<string> aliases)
        {
            if (aliases.Count <= 0)
                return Promise.Deferred<Object>.Success(null);

            return Alias.SendGetAliasesRequest(ctx, Group, aliases).Then(response =>
            {
                Set(ctx, response.Result.ThrowOrExtract().Aliases);
            });
        }
    }
}
