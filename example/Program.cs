// The start: what the game and BepInEx do at launch, then one console command a line from standard
// input, a few frames after each, until the input ends or `quit`.
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using Steamworks;
using UnityEngine;

var data = Path.Combine(AppContext.BaseDirectory, "data");
Environment.SetEnvironmentVariable("STEAM_STORE_URL", SteamStore.Start(Path.Combine(data, "apps.txt")));
Directory.CreateDirectory(Paths.PluginPath);
File.Copy(typeof(SteamFriendsTab.Plugin).Assembly.Location, Path.Combine(Paths.PluginPath, "SteamFriendsTab.dll"), true);
Scenes.Launch(data, () => Chainloader.Start());
var console = new GameObject("Console").AddComponent<Terminal>();
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine("> " + line);
    console.TryRunCommand(line);
    Frame.Run(3);
}
Scenes.Quit();
