/*
 * Plays a short two-tone notification sound and builds the audio only on first use. Play creates a
 * hidden, persistent GameObject with a non-spatial AudioSource, has Make synthesize the clip once,
 * then plays it as a one-shot. Any failure is only logged.
 */
using System;
using UnityEngine;

namespace SteamFriendsTab;

//  Two notes, generated: there is nothing to ship or fail to load.
internal static class Chime
{
    private static AudioSource? source;
    private static AudioClip? clip;

    internal static void Play()
    {
        try
        {
            if (source == null)
            {
                var host = new GameObject("SteamFriends chime");
                // DontDestroyOnLoad keeps the host across scene loads, so the cached source stays
                // usable.
                UnityEngine.Object.DontDestroyOnLoad(host);
                source = host.AddComponent<AudioSource>();
                source.spatialBlend = 0f;
                source.playOnAwake = false;
                source.volume = 0.35f;
            }

            if (clip == null) clip = Make();
            source.PlayOneShot(clip);
        }
        catch (Exception e) { Plugin.Debug("chime: " + e.Message); }
    }

    private static AudioClip Make()
    {
        const int rate = 44100;
        const float first = 0.35f, second = 0.18f, length = 0.70f;
        // At 44100 Hz and 0.70 s this gives 30870 mono samples.
        int n = (int)(rate * length);
        var data = new float[n];

        for (int i = 0; i < n; i++)
        {
            float t = i / (float)rate;
            float v = 0f;
            // The 880 Hz tone sounds for the first 0.35 s and decays by exp(-7t). The 1320 Hz tone
            // starts at 0.18 s and decays by exp(-6(t-0.18)), so the two overlap from 0.18 to 0.35
            // s.
            if (t < first) v += Mathf.Sin(2f * Mathf.PI * 880f * t) * Mathf.Exp(-t * 7f);
            if (t >= second) v += Mathf.Sin(2f * Mathf.PI * 1320f * (t - second)) * Mathf.Exp(-(t - second) * 6f);
            // Each tone peaks at no more than 1, so halving their sum keeps every sample within
            // [-1, 1].
            data[i] = v * 0.5f;
        }

        var clip = AudioClip.Create("SteamFriends chime", n, 1, rate, false);
        clip.SetData(data, 0);
        return clip;
    }
}
