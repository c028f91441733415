// Stand-in for the Steam store's app details service: a small HTTP server on loopback that answers
// /api/appdetails?appids=N from a data file of "APPID NAME" lines ('#' starts a comment).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Steamworks
{
    public static class SteamStore
    {
        static HttpListener listener;
        public static int Asked;

        // Starts the server; the address to put in STEAM_STORE_URL.
        public static string Start(string dataFile)
        {
            var names = File.ReadAllLines(dataFile).Select(l => l.Split('#')[0].Trim()).Where(l => l.Length > 0)
                .Select(l => l.Split(' ', 2)).ToDictionary(p => p[0], p => p[1]);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var url = $"http://127.0.0.1:{port}/";
            listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(() => Serve(names));
            return url.TrimEnd('/');
        }

        static async Task Serve(Dictionary<string, string> names)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                Asked++;
                var id = context.Request.QueryString["appids"] ?? "";
                // Every listed id answers with type game and only name and steam_appid; the Steam
                // store's appdetails reply gives the app's own type, such as dlc, and many more
                // fields.
                var body = names.TryGetValue(id, out var name)
                    ? $"{{\"{id}\":{{\"success\":true,\"data\":{{\"type\":\"game\",\"name\":\"{name.Replace("\\", "\\\\").Replace("\"", "\\\"")}\",\"steam_appid\":{id}}}}}}}"
                    : $"{{\"{id}\":{{\"success\":false}}}}";
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }
    }
}
