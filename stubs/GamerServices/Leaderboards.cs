// Stand-in for Xbox LIVE leaderboards (Microsoft.Xna.Framework.GamerServices, not in MonoGame).
// The stand-in LIVE board holds only what was written to it in this process: nothing writes, so
// every read gives one empty page and there is no paging.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum LeaderboardKey
    {
        BestScoreLifeTime,
        BestTimeLifeTime
    }

    public struct LeaderboardIdentity
    {
        public LeaderboardKey Key;
        public int GameMode;

        public static LeaderboardIdentity Create(LeaderboardKey key, int gameMode)
        {
            LeaderboardIdentity id = new LeaderboardIdentity();
            id.Key = key;
            id.GameMode = gameMode;
            return id;
        }
    }

    public class LeaderboardReader
    {
        LeaderboardReader()
        {
        }

        public bool CanPageUp
        {
            get { return false; }
        }

        public bool CanPageDown
        {
            get { return false; }
        }

        /// <summary>
        /// Reads the page around the gamer; completes at once and runs the callback before returning.
        /// </summary>
        public static IAsyncResult BeginRead(LeaderboardIdentity leaderboardId, Gamer pivotGamer, int pageSize, AsyncCallback callback, object asyncState)
        {
            return CompletedResult.Run(new LeaderboardReader(), callback, asyncState);
        }

        public static LeaderboardReader EndRead(IAsyncResult result)
        {
            return (LeaderboardReader)((CompletedResult)result).Value;
        }

        public IAsyncResult BeginPageUp(AsyncCallback callback, object asyncState)
        {
            throw new InvalidOperationException("There is no earlier page.");
        }

        public void EndPageUp(IAsyncResult result)
        {
        }

        public IAsyncResult BeginPageDown(AsyncCallback callback, object asyncState)
        {
            throw new InvalidOperationException("There is no later page.");
        }

        public void EndPageDown(IAsyncResult result)
        {
        }
    }

    /// <summary>
    /// An async operation of the stand-in that has already finished.
    /// </summary>
    class CompletedResult : IAsyncResult
    {
        static readonly ManualResetEvent set = new ManualResetEvent(true);
        readonly object state;

        public readonly object Value;

        CompletedResult(object value, object state)
        {
            Value = value;
            this.state = state;
        }

        public static IAsyncResult Run(object value, AsyncCallback callback, object state)
        {
            CompletedResult result = new CompletedResult(value, state);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public object AsyncState
        {
            get { return state; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return set; }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }
    }
}
