using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace SteamFriendsTab;

// Everyone in the party appears at the fire in the main menu, sitting with
// their own look. The camera keeps every seat in frame and pulls back as the
// group grows.
internal sealed partial class PartyFire : MonoBehaviour
{
    /// <summary>
    /// One per other party member, keyed in figures by Steam ID. Seat is 1 to 9 from FreeSeat and
    /// picks the place in Seat().
    /// </summary>
    private sealed class Figure
    {
        internal GameObject Go;
        internal string Look;
        internal string Emote;
        internal TextMeshPro Label;
        internal int Seat;
        internal Animator[] Animators;
        internal float SitAgainAt;
    }

    /// <summary>
    /// Keyed by m_SteamID, so a member keeps the same figure and seat across syncs.
    /// </summary>
    private readonly Dictionary<ulong, Figure> figures = new();
    private FejdStartup menu;
    /// <summary>
    /// Starts at -1, so the first Update runs Sync as soon as the party's revision differs from it.
    /// </summary>
    private int seen = -1;
    private bool placed;

    // The circle round the fire, measured from the place the preview stands.
    private bool ring;
    private Vector3 center;
    private Vector3 start;
    private float radius;
    private Quaternion facing;

    private static PartyFire current;

    /// <summary>
    /// Read by CameraPatch and comes from the last instance given Init. For example, a ring of
    /// radius 3.5 gives 6.1 m; with no ring it is 3 m.
    /// </summary>
    internal static float ViewDistance => current != null && current.ring
        ? current.radius + 2.6f
        : 3f;

    internal void Init(FejdStartup owner)
    {
        menu = owner;
        current = this;
    }

    private void Update()
    {
        if (menu == null)
        {
            return;
        }
        // Figures are rebuilt only when the party's revision changes, not every frame.
        if (Party.Revision != seen)
        {
            seen = Party.Revision;
            Sync();
        }
        if (figures.Count == 0)
        {
            return;
        }
        Camera main = Camera.main;
        foreach (Figure f in figures.Values)
        {
            // The names face the camera.
            if (f.Label != null && main != null)
            {
                f.Label.transform.rotation = Quaternion.LookRotation(
                    f.Label.transform.position - main.transform.position);
            }
        }
        // Once a dance has had its time, the figure sits down again.
        if (Time.unscaledTime >= nextSit)
        {
            // Checked once a second, so a figure sits down up to about a second after its
            // SitAgainAt.
            nextSit = Time.unscaledTime + 1f;
            foreach (Figure f in figures.Values)
            {
                if (Time.unscaledTime >= f.SitAgainAt)
                {
                    Sit(f);
                }
            }
        }
    }

    private float nextSit;

    private void OnDestroy()
    {
        foreach (Figure f in figures.Values)
        {
            if (f.Go != null)
            {
                Destroy(f.Go);
            }
        }
    }

    private void Sync()
    {
        // Zero when Friends is not ready, so no member is filtered out as the local player.
        ulong me = Friends.Ready ? Friends.Me.m_SteamID : 0;
        // At most nine others. With leavers removed first, at most eight figures exist when one is
        // added, so FreeSeat always finds a seat from 1 to 9.
        List<Party.Member> wanted = Party.InParty
            ? new List<Party.Member>(Party.Members)
                .FindAll(m => m.Id.m_SteamID != me)
                .Take(9)
                .ToList()
            : new List<Party.Member>();

        // Figures for players who left.
        foreach (ulong id in new List<ulong>(figures.Keys))
        {
            if (wanted.All(m => m.Id.m_SteamID != id))
            {
                if (figures[id].Go != null)
                {
                    Destroy(figures[id].Go);
                }
                figures.Remove(id);
            }
        }

        foreach (Party.Member m in wanted)
        {
            if (!figures.TryGetValue(m.Id.m_SteamID, out Figure f))
            {
                // Make returns null without a player prefab. The member is then skipped until the
                // next revision.
                f = Make(FreeSeat());
                if (f == null)
                {
                    continue;
                }
                figures[m.Id.m_SteamID] = f;
            }
            if (f.Look != m.Look)
            {
                f.Look = m.Look;
                // Dressed by the demo where it can; otherwise the equipment
                // is set from the look itself.
                if (!Demo.Dress(f.Go, m.Look))
                {
                    PartyLook.Apply(f.Go.GetComponent<VisEquipment>(), m.Look);
                }
            }
            if (f.Emote != m.Emote)
            {
                // The first emote seen for a new figure is not played, so a player who joins
                // mid-gesture just sits.
                bool first = f.Emote == null;
                f.Emote = m.Emote;
                // Only the text before the first '|' names the gesture. For example, "wave|x"
                // gives "wave".
                string emote = (m.Emote ?? "").Split('|')[0];
                // Sitting is the seat the figure was made in, not a gesture
                // to play back; each dance plays once and leaves it seated.
                if (!first && emote.Length > 0 && emote != "sit")
                {
                    Play(f.Animators, emote);
                    // After 4.5 s the once-a-second check in Update seats the figure again.
                    f.SitAgainAt = Time.unscaledTime + 4.5f;
                }
            }
            if (f.Label != null)
            {
                // The closing tag is stripped from the name, so the name cannot end the noparse
                // block and be read as rich text. A null name becomes empty.
                f.Label.text = "<noparse>" + (m.Name ?? "").Replace("</noparse>", "")
                    + "</noparse>"
                    + (m.Host ? " <size=70%>(" + Texts.Get(S.PartyHost) + ")</size>" : "")
                    + (m.Ready ? "\n<color=#8fd14f><size=80%>"
                        + Texts.Get(S.PartyReady) + "</size></color>" : "");
            }
        }
    }

    /// <summary>
    /// Returns the lowest seat from 1 to 9 not in use, or 10 when all nine are taken.
    /// </summary>
    private int FreeSeat()
    {
        int seat = 1;
        while (seat < 10)
        {
            if (figures.Values.All(f => f.Seat != seat))
            {
                return seat;
            }
            seat++;
        }
        return 10;
    }

    // Looks for a fire near the preview to seat the party round.
    private void Place()
    {
        // Set first, so the scene search runs only once, even when it finds no fire.
        placed = true;
        Transform preview = menu.m_characterPreviewPoint;
        start = preview.position;
        facing = preview.rotation;
        // The nearest active object named with "fire", more than 0.6 m and
        // less than 12 m from the preview.
        Transform nearest = null;
        float best = 12f;
        // Scans every transform in the scene, which is affordable only because Place runs once.
        Transform[] all = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None);
        foreach (Transform t in all)
        {
            if (t.name.IndexOf("fire", System.StringComparison.OrdinalIgnoreCase) < 0
                || !t.gameObject.activeInHierarchy)
            {
                continue;
            }
            float d = Vector3.Distance(t.position, start);
            // The 0.6 m floor skips objects sitting at the preview point itself.
            if (d > 0.6f && d < best)
            {
                best = d;
                nearest = t;
            }
        }
        if (nearest != null)
        {
            // The circle goes round the fire, as far out as the preview stands.
            ring = true;
            center = nearest.position;
            Vector3 to = new Vector3(start.x - center.x, 0f, start.z - center.z);
            // Only the horizontal distance counts. For example, a preview 5 m out gives radius
            // 3.5, and one 1 m out gives 1.6.
            radius = Mathf.Clamp(to.magnitude, 1.6f, 3.5f);
            Plugin.Debug($"party fire: '{nearest.name}' at {best:0.0} m, radius {radius:0.0}");
            return;
        }
        Plugin.Debug("party fire: no fire near the preview; a row behind the character");
    }

    // A figure's place in the party circle, or in a row behind the preview
    // when there is no fire.
    private void Seat(int seat, out Vector3 position, out Quaternion rotation)
    {
        if (!placed)
        {
            Place();
        }
        if (ring)
        {
            Vector3 to = new Vector3(start.x - center.x, 0f, start.z - center.z);
            // This is the preview's bearing round the fire in degrees, with 0 along +z.
            float from = Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg;
            int step = (seat + 1) / 2;
            // Seats alternate either side of the preview in 36° steps. Seat 1 is at +36°, 2 at
            // -36°, 3 at +72°, and 9 at +180°, opposite the preview.
            float angle = from + (seat % 2 == 1 ? 1 : -1) * step * (360f / 10f);
            Vector3 away = Quaternion.Euler(0f, angle, 0f) * Vector3.forward;
            position = center + away * radius;
            // Each figure faces the fire.
            rotation = Quaternion.LookRotation(-away);
        }
        else
        {
            // Alternating either side behind the preview, each a step
            // further out, facing the way the preview does.
            int step = (seat + 1) / 2;
            // Each figure stands 1.6 m behind the preview. Seat 1 is 1.1 m to its right, 2 is 1.1
            // m left, 3 is 2.2 m right, and so on.
            position = start
                - facing * Vector3.forward * 1.6f
                + facing * Vector3.right * ((seat % 2 == 1 ? 1 : -1) * step * 1.1f);
            rotation = facing;
        }
        // Placed on the ground below; without a hit, at the preview's height.
        if (Physics.Raycast(position + Vector3.up * 3f, Vector3.down, out RaycastHit hit, 8f))
        {
            position.y = hit.point.y;
        }
        else
        {
            position.y = start.y;
        }
    }

    private Figure Make(int seat)
    {
        if (menu.m_playerPrefab == null)
        {
            return null;
        }
        Seat(seat, out Vector3 pos, out Quaternion rot);
        // Without this the copy runs ZNetView.Awake, which wants the network
        // scene the menu does not have.
        ZNetView.m_forceDisableInit = true;
        GameObject go;
        try
        {
            go = Object.Instantiate(menu.m_playerPrefab, pos, rot);
        }
        finally
        {
            ZNetView.m_forceDisableInit = false;
        }
        go.name = "SteamFriends party member";
        // It does not move.
        Object.Destroy(go.GetComponent<Rigidbody>());
        Animator[] all = go.GetComponentsInChildren<Animator>();
        foreach (Animator a in all)
        {
            a.updateMode = AnimatorUpdateMode.Normal;
        }
        Figure f = new() { Go = go, Seat = seat, Animators = all };

        GameObject tag = new("SteamFriends name", typeof(RectTransform));
        // The object is kept inactive while the TextMeshPro is added, and enabled only after the
        // font is assigned.
        tag.SetActive(false);
        tag.transform.SetParent(go.transform, false);
        // The label sits 1.75 m above the figure's origin.
        tag.transform.localPosition = new Vector3(0f, 1.75f, 0f);
        TextMeshPro t = tag.AddComponent<TextMeshPro>();
        if (menu.m_csName != null)
        {
            t.font = menu.m_csName.font;
        }
        tag.SetActive(true);
        t.fontSize = 2.2f;
        t.alignment = TextAlignmentOptions.Bottom;
        t.color = new Color(1f, 0.85f, 0.55f);
        // Always one line centred over the head.
        t.textWrappingMode = TextWrappingModes.NoWrap;
        t.richText = true;
        ((RectTransform)tag.transform).sizeDelta = new Vector2(4f, 1.2f);
        f.Label = t;

        // Every figure starts seated.
        Sit(f);
        return f;
    }

    private static void Play(Animator[] animators, string name)
    {
        if (animators == null)
        {
            return;
        }
        foreach (Animator a in animators)
        {
            if (a == null || !a.isActiveAndEnabled)
            {
                continue;
            }
            // A dance is a one-shot trigger; sitting is a flag, cleared first
            // so the dance can play.
            a.SetBool("emote_sit", false);
            a.ResetTrigger("emote_stop");
            a.SetTrigger("emote_" + name);
        }
    }

    // The player's own figure in the preview: a dance plays once, a seat
    // toggles.
    internal static void PlayOwn(string name)
    {
        FejdStartup menu = FejdStartup.instance;
        GameObject go = menu != null
            ? Traverse.Create(menu).Field("m_playerInstance").GetValue<GameObject>()
            : null;
        if (go == null)
        {
            return;
        }
        Animator[] all = go.GetComponentsInChildren<Animator>();
        if (!OneShot(name))
        {
            ownSitting = !ownSitting;
            foreach (Animator a in all)
            {
                if (a == null)
                {
                    continue;
                }
                // The flag is named after the emote itself. Turning it off also fires emote_stop.
                a.SetBool("emote_" + name, ownSitting);
                if (!ownSitting)
                {
                    a.SetTrigger("emote_stop");
                }
            }
            return;
        }
        ownSitting = false;
        Play(all, name);
    }

    private static bool ownSitting;

    private static void Sit(Figure f)
    {
        if (f.Animators == null)
        {
            return;
        }
        foreach (Animator a in f.Animators)
        {
            if (a == null || !a.isActiveAndEnabled)
            {
                continue;
            }
            a.ResetTrigger("emote_stop");
            a.SetBool("emote_sit", true);
        }
    }

    [HarmonyPatch(typeof(FejdStartup), "UpdateCamera")]
    private static class CameraPatch
    {
        // With a party in the room the menu's own pull (toward the save's
        // stored position, at its fixed height and distance) is replaced by one
        // framed on every seat; alone it is untouched.
        private static bool Prefix(FejdStartup __instance, float dt)
        {
            // Members includes the local player, so fewer than two means alone. Returning true
            // lets the menu's own camera code run.
            if (!Party.InParty || Party.Members.Count < 2
                || !__instance.m_characterSelectScreen.activeSelf
                || __instance.m_mainCamera == null)
            {
                return true;
            }
            Transform pivot = __instance.m_cameraMarkerCharacter;
            // Further back and above when the seats form a circle, so all of
            // it fits in the view.
            float dist = PartyFire.ViewDistance;
            // The camera sits behind and above the pivot. For example, dist 3 puts it 3 m back and
            // 1.05 m up, and dist 6.1 puts it 6.1 m back and 2.135 m up.
            Vector3 place = pivot.position - pivot.forward * dist + Vector3.up * dist * 0.35f;
            // The aim is the pivot's forward, tilted 6° down.
            Vector3 aim = Quaternion.AngleAxis(6f, pivot.right) * pivot.forward;
            Traverse tr = Traverse.Create(__instance);
            // The menu's smoothing velocities are used and written back, so control can pass
            // between this patch and the menu's code without a jump.
            Vector3 camSpeed = tr.Field("camSpeed").GetValue<Vector3>();
            Vector3 camRotSpeed = tr.Field("camRotSpeed").GetValue<Vector3>();
            Transform mc = __instance.m_mainCamera.transform;
            mc.position = Vector3.SmoothDamp(mc.position, place, ref camSpeed, 1.5f, 1000f, dt);
            Vector3 direction = Vector3.SmoothDamp(mc.forward, aim, ref camRotSpeed, 1.5f, 1000f, dt);
            // A SmoothDamp of a direction is not unit length, so it is normalized.
            mc.rotation = Quaternion.LookRotation(direction.normalized);
            tr.Field("camSpeed").SetValue(camSpeed);
            tr.Field("camRotSpeed").SetValue(camRotSpeed);
            // Returning false skips the menu's UpdateCamera.
            return false;
        }
    }
}
