/*
 * Defers storage device selector requests to Update, which the game calls each frame, and returns
 * to each caller at once a result object that completes when the Guide answers. Message boxes go
 * straight to the Guide. Pending requests are kept in a list that the requesting thread and Update
 * share under a lock.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Ixrero.Threading;

namespace Ixrero.GamerServices
{
    /// <summary>
    /// Calls the Guide from Update, so a storage device selector never answers before its Begin call returns.
    /// </summary>
    public static class GuideHelper
    {
        static readonly List<Action> pending = new List<Action>();

        public static void Update(GameTime gameTime)
        {
            Action[] calls;
            lock (pending)
            {
                // The queue is copied and emptied under the lock, then run outside it, so a
                // request queued while these run waits for the next Update instead of changing the
                // list being walked.
                calls = pending.ToArray();
                pending.Clear();
            }
            foreach (Action call in calls)
                call();
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return Guide.BeginShowMessageBox(player, title, text, buttons, focusButton, icon, callback, state);
        }

        public static IAsyncResult<StorageDevice> BeginShowStorageDeviceSelector(Action<IAsyncResult<StorageDevice>> callback, object state)
        {
            // Both overloads wrap the matching Guide call in a delegate that takes the completion
            // callback; the Guide gets null state because the caller's state is kept on the
            // result.
            return ShowStorageDeviceSelector(delegate(AsyncCallback done) { Guide.BeginShowStorageDeviceSelector(done, null); }, callback, state);
        }

        public static IAsyncResult<StorageDevice> BeginShowStorageDeviceSelector(PlayerIndex player, Action<IAsyncResult<StorageDevice>> callback, object state)
        {
            return ShowStorageDeviceSelector(delegate(AsyncCallback done) { Guide.BeginShowStorageDeviceSelector(player, done, null); }, callback, state);
        }

        static IAsyncResult<StorageDevice> ShowStorageDeviceSelector(Action<AsyncCallback> begin, Action<IAsyncResult<StorageDevice>> callback, object state)
        {
            DummyIAsyncResult<StorageDevice> result = new DummyIAsyncResult<StorageDevice>();
            result.AsyncState = state;
            lock (pending)
            {
                pending.Add(delegate
                {
                    begin(delegate(IAsyncResult guideResult)
                    {
                        // Result is set before IsCompleted, so a poller that sees completion also
                        // sees the device; the caller's callback, if one was given, runs last.
                        result.Result = Guide.EndShowStorageDeviceSelector(guideResult);
                        result.IsCompleted = true;
                        if (callback != null)
                            callback(result);
                    });
                });
            }
            return result;
        }
    }
}
