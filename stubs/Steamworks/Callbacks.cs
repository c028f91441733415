// Stand-in for Steam's callbacks (Steamworks: Callback<T>, CallResult<T>, SteamAPI.RunCallbacks):
// what the stand-in posts waits in a queue until the game pumps Steam.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        static readonly Queue<(object data, ulong call)> queue = new Queue<(object, ulong)>();
        internal static readonly List<object> callbacks = new List<object>();
        internal static readonly Dictionary<ulong, object> results = new Dictionary<ulong, object>();
        static ulong nextCall;

        internal static void Post(object data) => queue.Enqueue((data, 0));
        internal static SteamAPICall_t Result(object data)
        {
            var call = new SteamAPICall_t(++nextCall);
            queue.Enqueue((data, call.m_SteamAPICall));
            return call;
        }

        /// <summary>
        /// Always succeeds; the real SteamAPI.Init returns false when the Steam client is not
        /// running or the app can't be identified.
        /// </summary>
        public static bool Init() => true;
        public static void Shutdown() { queue.Clear(); }

        // Delivers what was posted before this call, in order.
        public static void RunCallbacks()
        {
            for (int n = queue.Count; n > 0; n--)
            {
                var (data, call) = queue.Dequeue();
                if (call != 0)
                {
                    if (results.TryGetValue(call, out var result)) { results.Remove(call); ((ICallResult)result).Deliver(data); }
                    continue;
                }
                foreach (var c in callbacks.ToArray()) if (c is Callback cb) cb.Deliver(data);
            }
        }
    }

    public abstract class Callback
    {
        internal abstract void Deliver(object data);
    }

    public sealed class Callback<T> : Callback, IDisposable
    {
        public delegate void DispatchDelegate(T param);
        readonly DispatchDelegate handler;
        Callback(DispatchDelegate handler) { this.handler = handler; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var c = new Callback<T>(func);
            SteamAPI.callbacks.Add(c);
            return c;
        }

        internal override void Deliver(object data) { if (data is T t) handler(t); }
        public void Dispose() => SteamAPI.callbacks.Remove(this);
        public static int Registered
        {
            get { int n = 0; foreach (var c in SteamAPI.callbacks) if (c is Callback<T>) n++; return n; }
        }
    }

    interface ICallResult { void Deliver(object data); }

    public sealed class CallResult<T> : ICallResult, IDisposable
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);
        readonly APIDispatchDelegate handler;
        ulong pending;
        CallResult(APIDispatchDelegate handler) { this.handler = handler; }

        public static CallResult<T> Create(APIDispatchDelegate func) => new CallResult<T>(func);

        // A new call replaces the one waited for.
        public void Set(SteamAPICall_t call)
        {
            if (pending != 0) SteamAPI.results.Remove(pending);
            pending = call.m_SteamAPICall;
            SteamAPI.results[pending] = this;
        }

        void ICallResult.Deliver(object data)
        {
            pending = 0;
            // The handler never sees an I/O failure here; in Steamworks.NET a failed call reaches
            // it with bIOFailure true.
            if (data is T t) handler(t, false);
        }

        public void Dispose() { if (pending != 0) SteamAPI.results.Remove(pending); pending = 0; }
    }
}
