using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using quant.Models;
using quant.Properties;
using quant.Utils;
using Server;
using Xunit;

namespace quant.Tests.Jobs
{
    /// <summary>
    /// The back-end that the job tests talk to: the stand-in server in-process on a free port of 127.0.0.1,
    /// with the program's ServerAddress setting pointed at it before anything sends.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        internal static Backend Server;

        public ServerFixture()
        {
            Server = Backend.StartLocal();
            Settings.Default["ServerAddress"] = Server.Address;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// The tests that touch the program's one signed-in User run one at a time, against the in-process server.
    /// </summary>
    [CollectionDefinition("User")]
    public class UserCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>Ways of the job tests: signing in a user of the server and waiting for the program's callbacks.</summary>
    internal static class Job
    {
        /// <summary>Signs in that user of the server (the local one by default) as the program's user.</summary>
        internal static User SignIn(string unionid = "local", string nickname = "本机用户")
        {
            return SetUser(ServerFixture.Server.SignIn(unionid, nickname));
        }

        /// <summary>
        /// User.SetUser, waiting for the account refresh that it starts, so that no later refresh writes the
        /// user's file at the same time.
        /// </summary>
        internal static User SetUser(JObject record)
        {
            using (var refreshed = new ManualResetEventSlim())
            {
                User.UserChangeHandler onRefresh = (sender, keys) => refreshed.Set();
                User before = User.GetInstance();
                if (before != null)
                    before.UserChanged += onRefresh;
                User user = User.SetUser(record);
                if (before == null)
                    user.UserChanged += onRefresh;
                Assert.True(refreshed.Wait(TimeSpan.FromSeconds(10)), "no account refresh");
                user.UserChanged -= onRefresh;
                return user;
            }
        }

        internal static void Until(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10)), "timed out");
        }

        /// <summary>The value that a request of the program calls back with; its error text fails the test.</summary>
        internal static T Reply<T>(Action<Action<T>, Action<string>> request)
        {
            Task<T> reply = Start(request);
            if (!reply.Wait(TimeSpan.FromSeconds(10)))
                throw new TimeoutException();
            return reply.Result;
        }

        internal static T Reply<T>(Promise<T, string> promise)
        {
            return Reply<T>((resolve, reject) => promise.Then(resolve, reject));
        }

        /// <summary>The error text that a request of the program calls back with.</summary>
        internal static string Refusal<T>(Action<Action<T>, Action<string>> request)
        {
            Task<T> reply = Start(request);
            Assert.True(reply.ContinueWith(_ => { }).Wait(TimeSpan.FromSeconds(10)), "no reply");
            Assert.True(reply.IsFaulted, "not refused");
            return reply.Exception.InnerException.Message;
        }

        internal static string Refusal<T>(Promise<T, string> promise)
        {
            return Refusal<T>((resolve, reject) => promise.Then(resolve, reject));
        }

        private static Task<T> Start<T>(Action<Action<T>, Action<string>> request)
        {
            var reply = new TaskCompletionSource<T>();
            request(value => reply.TrySetResult(value), error => reply.TrySetException(new Exception(error)));
            return reply.Task;
        }
    }
}
