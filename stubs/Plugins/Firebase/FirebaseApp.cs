// Stand-in for the Firebase Unity SDK core (namespace Firebase): FirebaseApp, the dependency check,
// FirebaseException, and Firebase.Extensions' ContinueWithOnMainThread. Nothing here touches the network.
using System;
using System.Threading.Tasks;
using PluginStandIns;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableDisabled,
        UnavailableInvalid,
        UnavailableMissing,
        UnavailablePermission,
        UnavailableUpdaterequired,
        UnavailableUpdating,
        UnavailableOther
    }

    /// <summary>An error from a Firebase call; ErrorCode holds the service's error (e.g. Firebase.Auth.AuthError).</summary>
    public class FirebaseException : Exception
    {
        public FirebaseException() { }
        public FirebaseException(int errorCode) { ErrorCode = errorCode; }
        public FirebaseException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public FirebaseException(int errorCode, string message, Exception inner) : base(message, inner) { ErrorCode = errorCode; }

        public int ErrorCode { get; private set; }
    }

    /// <summary>The default app. Here everything a Firebase service needs is present, so the check answers Available.</summary>
    public sealed class FirebaseApp : IDisposable
    {
        static FirebaseApp defaultInstance;

        FirebaseApp(string name) { Name = name; }

        public static FirebaseApp DefaultInstance
        {
            get
            {
                if (defaultInstance == null) defaultInstance = new FirebaseApp("__FIRAPP_DEFAULT");
                return defaultInstance;
            }
        }

        public string Name { get; private set; }

        /// <summary>
        /// Here Dispose only forgets the default instance, so the next DefaultInstance makes a new
        /// one; the SDK's Dispose also releases the native app behind it.
        /// </summary>
        public void Dispose() { if (ReferenceEquals(this, defaultInstance)) defaultInstance = null; }

        internal static void ResetStandIn()
        {
            defaultInstance = null;
            Auth.FirebaseAuth.ResetStandIn();
            Auth.PhoneAuthProvider.ResetStandIn();
            Analytics.FirebaseAnalytics.ResetStandIn();
            DynamicLinks.DynamicLinks.ResetStandIn();
        }
    }
}

namespace Firebase.Extensions
{
    /// <summary>
    /// Continuations that run on the engine's main thread: inline when the task is already complete
    /// (every stand-in task is), otherwise at the next frame after it completes.
    /// A plain Task.ContinueWith runs on a thread-pool thread, as in Unity.
    /// </summary>
    public static class TaskExtension
    {
        public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation)
        {
            return Continue<bool>(task, t => { continuation(t); return true; });
        }

        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            return Continue<bool>(task, t => { continuation((Task<T>)t); return true; });
        }

        public static Task<TResult> ContinueWithOnMainThread<TResult>(this Task task, Func<Task, TResult> continuation)
        {
            return Continue(task, continuation);
        }

        public static Task<TResult> ContinueWithOnMainThread<T, TResult>(this Task<T> task, Func<Task<T>, TResult> continuation)
        {
            return Continue(task, t => continuation((Task<T>)t));
        }

        static Task<TResult> Continue<TResult>(Task task, Func<Task, TResult> continuation)
        {
            if (task == null) throw new ArgumentNullException("task");
            if (continuation == null) throw new ArgumentNullException("continuation");
            var done = new TaskCompletionSource<TResult>();
            Action run = () =>
            {
                try { done.SetResult(continuation(task)); }
                catch (Exception e) { done.SetException(e); }
            };
            if (task.IsCompleted)
            {
                run();
            }
            else
            {
                var unused = PluginRunner.Instance; // created here, on the caller's (main) thread
                task.ContinueWith(t => PluginRunner.Post(run), TaskContinuationOptions.ExecuteSynchronously);
            }
            return done.Task;
        }
    }
}
