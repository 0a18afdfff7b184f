using Microsoft.Maui.ApplicationModel;

namespace quavoza.top0CameraTool.TOP0CommonTools
{
    /// <summary>
    /// Alert and notify callbacks registered by key, several per key.
    /// The pages call them from any thread.
    /// </summary>
    public static class TOP0CameraToolMessage
    {
        static readonly Dictionary<string, List<Action<string, string, string>>> alertDict = new();
        static readonly Dictionary<string, List<Func<string, string, Task<bool>>>> alertHaveReturnDict = new();
        static readonly Dictionary<string, List<Action>> notifyEventDict = new();

        public static void RegisterAlert(Action<string, string, string> alert, string key)
        {
            Register(alertDict, alert, key);
        }

        public static void RegisterAlert_HaveReturn(Func<string, string, Task<bool>> alert, string key)
        {
            Register(alertHaveReturnDict, alert, key);
        }

        public static void RegisterNotifyEvent(Action notifyEvent, string key)
        {
            Register(notifyEventDict, notifyEvent, key);
        }

        /// <summary>
        /// Show the message with the alert registered under the key (title, msg, btn), on the main thread
        /// </summary>
        public static void ShowAlert(string msg, string title = "quavoza Camera Tool", string btn = "OK", string key = "ShowAlert")
        {
            foreach (var alert in GetCallbacks(alertDict, key))
            {
                MainThread.BeginInvokeOnMainThread(() => alert(title, msg, btn));
            }
        }

        /// <summary>
        /// Ask the question with the alert registered under the key; false where none is registered
        /// </summary>
        public static Task<bool> ShowAlert_HaveReturn(string msg, string key = "ShowAlertHaveReturn", string title = "quavoza Camera Tool")
        {
            var alert = GetCallbacks(alertHaveReturnDict, key).FirstOrDefault();
            if (alert == null)
            {
                return Task.FromResult(false);
            }
            return MainThread.InvokeOnMainThreadAsync(() => alert(title, msg));
        }

        /// <summary>
        /// Call every callback registered under the key
        /// </summary>
        public static void InvokeNotifyEvent(string key)
        {
            foreach (var notifyEvent in GetCallbacks(notifyEventDict, key))
            {
                notifyEvent();
            }
        }

        static void Register<T>(Dictionary<string, List<T>> dict, T callback, string key)
        {
            lock (dict)
            {
                if (!dict.ContainsKey(key))
                {
                    dict.Add(key, new List<T>());
                }
                dict[key].Add(callback);
            }
        }

        static List<T> GetCallbacks<T>(Dictionary<string, List<T>> dict, string key)
        {
            lock (dict)
            {
                return dict.ContainsKey(key) ? new List<T>(dict[key]) : new List<T>();
            }
        }
    }
}
