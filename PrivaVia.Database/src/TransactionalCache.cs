/*
 * Wraps a source cache so that writes made while a database transaction is open are staged per
 * transaction, then applied to the source on commit or dropped on rollback. Static DBHandler
 * events drive it. A transaction start pushes a fresh staging context onto a stack kept in the
 * ambient DB context, under a key built from the cache name. Commit or rollback pops the top
 * context. Reads and writes check the top context first and fall back to the source cache when no
 * transaction is open or the key is not staged. Source cache events are re-raised unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using PrivaVia.Caching;

namespace PrivaVia.Database
{
    public class TransactionalCache : ICache, IDisposable
    {
        /// <summary>
        /// Staging state for one transaction: pending entries by cache key, plus a flag meaning the
        /// whole source cache is to be cleared at commit.
        /// </summary>
        private class TransactionContext
        {
            public Guid ConnectionId;
            public ConcurrentDictionary<string, TransactionCacheEntry> TransactionItems;
            public bool IsCleared;

            public TransactionContext(Guid connectionId)
            {
                ConnectionId = connectionId;
                TransactionItems = new ConcurrentDictionary<string, TransactionCacheEntry>();
                IsCleared = false;
            }
        }

        /// <summary>
        /// A staged change; when IsRemoved is set it is a pending delete, created with a null Value
        /// and a zero Timeout.
        /// </summary>
        private class TransactionCacheEntry
        {
            public object Value;
            public TimeSpan Timeout;
            public bool IsRemoved;

            public TransactionCacheEntry(object value, TimeSpan timeout, bool isRemoved)
            {
                Value = value;
                Timeout = timeout;
                IsRemoved = isRemoved;
            }
        }

        private ICache SourceCache { get; set; }
        
        public TransactionalCache(ICache source)
        {
            SourceCache = source;

            // Forwards source events with the original sender and args, so subscribers also see
            // the changes that commit applies to the source.
            source.ItemAdded += (o, e) => 
            {
                if (ItemAdded != null) ItemAdded(o, e);
            };
            source.ItemRemoved += (o, e) => 
            {
                if (ItemRemoved != null) ItemRemoved(o, e);
            };
            source.CacheCleared += (o, e) => 
            {
                if (CacheCleared != null) CacheCleared(o, e);
            };

            // These static subscriptions keep this instance reachable from DBHandler until Dispose
            // removes them.
            DBHandler.TransactionStarted += StartTransaction;
            DBHandler.TransactionCommitted += Commit;
            DBHandler.TransactionRolledback += Rollback;
        }

        /// <summary>
        /// When this yields null, every operation below skips staging and goes straight to the
        /// source cache.
        /// </summary>
        private IDBHandlerContext AmbientContext
        {
            get
            {
                return DBHandler.GetContext(false);
            }
        }

        public void StartTransaction(object sender, DBHandler.TransactionStartEventArgs args)
        {
            var db = (DBHandler)sender;
            // The connection id of the transaction identifies its context; commit and rollback
            // compare it with the TransactionId they receive.
            Guid connectionId = db.Transaction.Connection.ClientConnectionId;
            CreateTransactionItems(connectionId);
        }

        public void Rollback(object sender, DBHandler.TransactionRollbackEventArgs args)
        {
            TransactionContext txContext;
            // Passing true pops the top context off the stack; its staged entries are dropped when
            // the ids match.
            if (TryGetTransactionContext(out txContext, true))
            {
                if (txContext.ConnectionId == args.TransactionId)
                {
                    //If connectionId matches, clear context
                    txContext.TransactionItems.Clear();
                    txContext.IsCleared = false;
                }
            }
        }

        public void Commit(object sender, DBHandler.TransactionCommitEventArgs args)
        {
            TransactionContext txContext;
            // Pops the innermost context and, when its id matches, applies a pending clear before
            // the staged entries, so a Clear followed by Puts in one transaction leaves only the
            // new items in the source.
            if (TryGetTransactionContext(out txContext, true))
            {
                if (txContext.ConnectionId == args.TransactionId)
                {
                    //If connectionId matches , update caches and clear context
                    if (txContext.IsCleared)
                        SourceCache.Clear();

                    foreach (var entry in txContext.TransactionItems)
                    {
                        // Staged deletes remove the key from the source.
                        if (entry.Value.IsRemoved)
                        {
                            SourceCache.Remove(entry.Key);
                        }
                        else
                        {
                            if (SourceCache.ContainsKey(entry.Key))
                            {
                                SourceCache.Remove(entry.Key);
                            }
                            else
                            {
                                SourceCache.Put(entry.Key, entry.Value.Value, entry.Value.Timeout);
                            }
                        }
                    }

                    txContext.TransactionItems.Clear();
                    txContext.IsCleared = false;
                }
            }
        }

        public void Put(string key, object value, TimeSpan timeout)
        {
            TransactionContext txContext;

            if (TryGetTransactionContext(out txContext))
            {
                // Overwrites any earlier staged entry for the key, including a pending delete.
                txContext.TransactionItems[key] = new TransactionCacheEntry(value, timeout, false);
            }
            else
                SourceCache.Put(key, value, timeout);
        }

        public string CacheName { get => SourceCache.CacheName; }

        public bool Add(string key, object value, TimeSpan timeout)
        {
            TransactionContext txContext;
            if (TryGetTransactionContext(out txContext))
            {
                // Inside a transaction, Add fails if the key is staged as live, or if it is in the
                // source and no pending clear or staged delete hides it. Example: the key is in
                // the source, then Remove and Add run in one transaction; removedInTransaction is
                // true, so Add succeeds and stages the new value.
                bool removedInTransaction = false;
                if (txContext.TransactionItems.ContainsKey(key))
                {
                    removedInTransaction = txContext.TransactionItems[key].IsRemoved;
                    if (!removedInTransaction)
                        return false;
                }

                if (!txContext.IsCleared && !removedInTransaction && SourceCache.ContainsKey(key))
                    return false;

                txContext.TransactionItems[key] = new TransactionCacheEntry(value, timeout, false);
                return true;
            }

            // Outside a transaction, Add goes to the source unchanged.
            return SourceCache.Add(key, value, timeout);
        }

        public object Get(string key)
        {
            TransactionContext txContext;
            if (TryGetTransactionContext(out txContext))
            {
                TransactionCacheEntry entry;
                // Staged entries win, and a staged delete reads as null. After a pending Clear,
                // unstaged keys also read as null, as if the source were already empty.
                if (txContext.TransactionItems.TryGetValue(key, out entry))
                    return entry.IsRemoved ? null : entry.Value;

                if (txContext.IsCleared)
                    return null;
            }

            return SourceCache.Get(key);
        }

        public bool ContainsKey(string key)
        {
            TransactionContext txContext;
            if (TryGetTransactionContext(out txContext))
            {
                TransactionCacheEntry entry;
                // Same order as Get: staged entries first, then the pending clear, then the
                // source.
                if (txContext.TransactionItems.TryGetValue(key, out entry))
                    return !entry.IsRemoved;

                if (txContext.IsCleared)
                    return false;
            }

            return SourceCache.ContainsKey(key);
        }

        public void Remove(string key)
        {
            TransactionContext txContext;

            if (TryGetTransactionContext(out txContext))
            {
                // Stored as a tombstone rather than dropped, so later reads in this transaction
                // see the key as gone and commit removes it from the source.
                txContext.TransactionItems[key] = new TransactionCacheEntry(null, new TimeSpan(), true);
            }
            else
                SourceCache.Remove(key);
        }

        public void Clear()
        {
            TransactionContext txContext;
            if (TryGetTransactionContext(out txContext))
            {
                // Earlier staged entries are discarded because the clear supersedes them;
                // IsCleared makes reads ignore the source until commit.
                txContext.TransactionItems.Clear();
                txContext.IsCleared = true;
            }
            else
                SourceCache.Clear();
        }

        /// <summary>
        /// Including the cache name gives each named cache its own stack in the shared ambient
        /// context.
        /// </summary>
        private string GetTransactionItemsCacheKey() => "TransactionCache-" + CacheName;

        private void CreateTransactionItems(Guid connectionId)
        {
            var ac = AmbientContext;
            // Without an ambient context no staging context is created, so this transaction's
            // cache writes go directly to the source.
            if (ac != null)
            {
                string key = GetTransactionItemsCacheKey();
                // A stack allows nested transactions: each start pushes a context, and operations
                // use the innermost one.
                Stack<TransactionContext> stack = (Stack<TransactionContext>)ac[key];
                // Created on the first transaction for this cache in this ambient context.
                if (stack == null)
                {
                    stack = new Stack<TransactionContext>();
                    ac[key] = stack;
                }

                stack.Push(new TransactionContext(connectionId));
            }
        }

        private bool TryGetTransactionContext(out TransactionContext txContext, bool removeContext = false)
        {
            var ac = AmbientContext;
            if (ac != null)
            {
                string key = GetTransactionItemsCacheKey();
                if (ac.ContainsKey(key))
                {
                    Stack<TransactionContext> stack = (Stack<TransactionContext>)ac[key];
                    if (stack.Count > 0)
                    {
                        // Normal operations peek and only commit and rollback pop; a missing or
                        // empty stack means no transaction is open for this cache.
                        txContext = removeContext ? stack.Pop() : stack.Peek();
                        return true;
                    }
                }
            }

            txContext = null;
            return false;
        }

        public event System.EventHandler<ItemAddedEventArgs> ItemAdded;
        public event System.EventHandler<ItemRemovedEventArgs> ItemRemoved;
        public event System.EventHandler<CacheClearedEventArgs> CacheCleared;

        public void Dispose()
        {
            // This will outlive any member of this class, so we need to remove the underlying
            // callbacks, as they may point to disposed members.
            DBHandler.TransactionStarted -= StartTransaction;
            DBHandler.TransactionCommitted -= Commit;
            DBHandler.TransactionRolledback -= Rollback;
        }
    }
}
