// Stand-in for NAppUpdate.Framework (not served by any package registry here): the members
// MainWindow calls for its update check. It never finds an update: a check completes at once
// with UpdatesAvailable = 0, and preparing or applying updates does nothing.
using System;
using NAppUpdate.Framework.Common;
using NAppUpdate.Framework.Sources;

namespace NAppUpdate.Framework
{
    public sealed class UpdateManager
    {
        public enum UpdateProcessState
        {
            NotChecked,
            AfterRestart,
            AppliedSuccessfully,
        }

        private static readonly UpdateManager instance = new UpdateManager();

        private UpdateManager()
        {
        }

        public static UpdateManager Instance
        {
            get { return instance; }
        }

        public IUpdateSource UpdateSource { get; set; }

        public UpdateProcessState State
        {
            get { return UpdateProcessState.NotChecked; }
        }

        public int UpdatesAvailable
        {
            get { return 0; }
        }

        /// <summary>Nothing was applied by an earlier run, so there is nothing to reinstate.</summary>
        public void ReinstateIfRestarted()
        {
        }

        public void CleanUp()
        {
        }

        /// <summary>Completes at once, finding no update, and calls the callback on this thread.</summary>
        public IAsyncResult BeginCheckForUpdates(AsyncCallback callback, object state)
        {
            var result = new UpdateProcessAsyncResult(state);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public void PrepareUpdates()
        {
        }

        public void ApplyUpdates(bool relaunchApplication)
        {
        }
    }
}

namespace NAppUpdate.Framework.Common
{
    using System.Threading;

    /// <summary>The result of a finished update check.</summary>
    public class UpdateProcessAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent waitHandle = new ManualResetEvent(true);

        public UpdateProcessAsyncResult(object state)
        {
            AsyncState = state;
        }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get { return waitHandle; }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }

        public void EndInvoke()
        {
        }
    }
}

namespace NAppUpdate.Framework.Sources
{
    public interface IUpdateSource
    {
    }

    /// <summary>An update feed at a URL; never read, since the stand-in finds no update.</summary>
    public class SimpleWebSource : IUpdateSource
    {
        public SimpleWebSource(string feedUrl)
        {
        }
    }
}
