/*
 * Loads a content asset on a thread-pool thread and passes the result to an optional callback, so
 * the caller returns before the load finishes.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using NowherePatrol.Engine;

namespace NowherePatrol
{
    static class ContentManagerExtensions
    {
        public static void Load<T>(this ContentManager contentManager, string assetName, Action<T> action)
        {
            ThreadPool.QueueUserWorkItem((s) =>
            {
                T result;
                try
                {
                    // Locking on the manager serializes every load made through this extension.
                    lock (contentManager)
                    {
                        result = contentManager.Load<T>(assetName);
                    }
                }
                catch (Exception)
                {
                    // A failed load ends quietly and the callback is never called.
                    return;
                }
                if (action != null)
                {
                    action.BeginInvoke(result, null, null);
                }
            });
        }
    }
}
