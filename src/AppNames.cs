/*
 * Looks up game names from the Steam store by app id and caches them in memory and in a
 * tab-separated file. Get loads the file once, returns a known name, or queues an unseen id. Tick,
 * driven by a host MonoBehaviour, starts at most one Fetch coroutine at a time, with at least 1.5
 * seconds between them. A fetched name is stored in memory, appended to the file, and passed to
 * Friends.AppNameArrived.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.Networking;

namespace SteamFriendsTab
{
    internal static class AppNames
    {
        /// <summary>
        /// Holds every id ever queued, so each id is requested at most once per session, even when
        /// its lookup fails.
        /// </summary>
        private static readonly HashSet<uint> asked = new HashSet<uint>();
        private static readonly Queue<uint> queue = new Queue<uint>();
        private static Dictionary<uint, string> names;
        private static bool busy;
        /// <summary>
        /// Unscaled time before which Tick starts no new fetch.
        /// </summary>
        private static float next;

        private static string FilePath
        {
            get { return Path.Combine(Path.Combine(BepInEx.Paths.CachePath, "SteamFriends"), "appnames.txt"); }
        }

        // The store's name for a game, or null until it has arrived.
        internal static string Get(uint app)
        {
            // Id 0, or GameNames off, returns null without loading the cache or queuing a lookup.
            if(app == 0u || !Plugin.GameNames.Value)
                return null;
            Load();
            string name;
            if(names.TryGetValue(app, out name))
                return string.IsNullOrEmpty(name) ? null : name;
            if(asked.Add(app))
                queue.Enqueue(app);
            return null;
        }

        internal static void Tick(MonoBehaviour host)
        {
            // The busy flag keeps requests one at a time.
            if(busy || queue.Count == 0 || Time.unscaledTime < next)
                return;
            host.StartCoroutine(Fetch(queue.Dequeue()));
        }

        private static IEnumerator Fetch(uint app)
        {
            busy = true;
            using(UnityWebRequest request = UnityWebRequest.Get(
                "https://store.steampowered.com/api/appdetails?appids=" + app + "&filters=basic&l=english"))
            {
                request.timeout = 10;
                yield return request.SendWebRequest();
                string name = null;
                if(request.result == UnityWebRequest.Result.Success)
                {
                    // Takes the first quoted "name" value in the response, allowing backslash
                    // escapes inside it. Regex.Unescape can throw on an escape it rejects, which
                    // leaves the name null.
                    System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(
                        request.downloadHandler.text, "\"name\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
                    if(m.Success)
                        try
                        {
                            name = System.Text.RegularExpressions.Regex.Unescape(m.Groups[1].Value).Trim();
                        }
                        catch
                        {
                            name = null;
                        }
                }
                else
                    Plugin.Debug("game name " + app + ": " + request.error);
                // Failed or nameless lookups are not cached, and because the id stays in asked,
                // they are not retried.
                if(!string.IsNullOrEmpty(name))
                {
                    names[app] = name;
                    Save(app, name);
                    Friends.AppNameArrived(app);
                }
            }
            // Runs after both success and failure, so a failed request still delays the next fetch
            // by 1.5 seconds.
            busy = false;
            next = Time.unscaledTime + 1.5f;
        }

        private static void Load()
        {
            if(names != null)
                return;
            // The dictionary is assigned before reading, so a read error keeps whatever lines were
            // parsed and Load does not try again.
            names = new Dictionary<uint, string>();
            try
            {
                if(!File.Exists(FilePath))
                    return;
                foreach(string line in File.ReadAllLines(FilePath))
                {
                    int split = line.IndexOf('\t');
                    uint app;
                    // A line needs a number before its first tab. Lines that do not are skipped,
                    // and a later line for the same id overwrites an earlier one.
                    if(split > 0 && uint.TryParse(line.Substring(0, split), out app))
                        names[app] = line.Substring(split + 1);
                }
            }
            catch(Exception e)
            {
                Plugin.Warn("game names: " + e.Message);
            }
        }

        private static void Save(uint app, string name)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // Tabs and line breaks become spaces so the entry stays on one line and Load
                // splits it at the first tab.
                File.AppendAllText(FilePath, app.ToString() + "\t" + name.Replace("\t", " ").Replace("\n", " ").Replace("\r", " ") + "\n");
            }
            catch(Exception e)
            {
                Plugin.Warn("game names: " + e.Message);
            }
        }
    }
}
