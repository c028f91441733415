/*
 * Turns a VisEquipment's appearance into one pipe-joined string and back. Capture reads the
 * private fields by reflection and writes 24 fields: the version tag, two colours, the twenty
 * integers in the order of ints, then the trinket. Apply reads them by the same positions and
 * calls the public setters. PreviewPatch captures the preview a frame after it is built and hands
 * the string to Party.SetLook.
 */
using System.Globalization;
using HarmonyLib;
using UnityEngine;

namespace SteamFriendsTab;

// The preview's appearance as one pipe-separated string: a version, the skin
// and hair colours, twenty numbers for the model and the items shown, and the
// trinket.
internal static class PartyLook
{
    /// <summary>
    /// Entry k here is field 3 + k of the string, so Apply's I(k) calls must follow this order; the
    /// trinket at index 23 and Apply's 24-field check hold only while there are exactly twenty
    /// names.
    /// </summary>
    private static readonly string[] ints =
    {
        // VisEquipment fields, in the order they are written.
        "m_modelIndex", "m_hairItem", "m_beardItem",
        "m_rightItem", "m_rightItemQuality",
        "m_leftItem", "m_leftItemVariant", "m_leftItemQuality",
        "m_chestItem", "m_legItem", "m_helmetItem",
        "m_shoulderItem", "m_shoulderItemVariant", "m_shoulderItemQuality",
        "m_utilityItem",
        "m_leftBackItem", "m_leftBackItemVariant", "m_leftBackItemQuality",
        "m_rightBackItem", "m_rightBackItemQuality",
    };

    internal static string Capture(VisEquipment vis)
    {
        if (vis == null)
        {
            return "";
        }
        Traverse tr = Traverse.Create(vis);
        string[] parts = new string[3 + ints.Length + 1];
        parts[0] = "v1";
        parts[1] = Vec(tr.Field("m_skinColor").GetValue<Vector3>());
        parts[2] = Vec(tr.Field("m_hairColor").GetValue<Vector3>());
        for (int i = 0; i < ints.Length; i++)
        {
            parts[3 + i] = tr.Field(ints[i]).GetValue<int>().ToString(CultureInfo.InvariantCulture);
        }
        // Pipes are stripped from the trinket name so splitting on '|' always gives exactly 24
        // fields.
        parts[23] = (tr.Field("m_trinketItem").GetValue<string>() ?? "").Replace("|", "");
        return string.Join("|", parts);
    }

    internal static void Apply(VisEquipment vis, string look)
    {
        string[] p = (look ?? "").Split('|');
        int I(int k) => int.TryParse(p[3 + k], NumberStyles.Integer,
            CultureInfo.InvariantCulture, out int n) ? n : 0;
        if (vis == null || p.Length < 24 || p[0] != "v1")
        {
            return;
        }
        vis.SetModel(I(0));
        vis.SetSkinColor(ParseVec(p[1]));
        vis.SetHairColor(ParseVec(p[2]));
        vis.SetHairItem(I(1));
        vis.SetBeardItem(I(2));
        vis.SetRightItem(I(3), I(4));
        vis.SetLeftItem(I(5), I(6), I(7));
        vis.SetChestItem(I(8));
        vis.SetLegItem(I(9));
        vis.SetHelmetItem(I(10));
        vis.SetShoulderItem(I(11), I(12), I(13));
        vis.SetUtilityItem(I(14));
        vis.SetLeftBackItem(I(15), I(16), I(17));
        vis.SetRightBackItem(I(18), I(19));
        vis.SetTrinketItem(p[23]);
    }

    /// <summary>
    /// Three decimals in the invariant culture, so (0.12345, 1, 0.5) becomes "0.123,1,0.5".
    /// </summary>
    private static string Vec(Vector3 v) => string.Format(CultureInfo.InvariantCulture,
        "{0:0.###},{1:0.###},{2:0.###}", v.x, v.y, v.z);

    private static Vector3 ParseVec(string text)
    {
        string[] p = (text ?? "").Split(',');
        // A missing or unreadable part becomes 1, so "0.5,x" reads as (0.5, 1, 1).
        float F(int i) => i < p.Length && float.TryParse(p[i], NumberStyles.Float,
            CultureInfo.InvariantCulture, out float f) ? f : 1f;
        return new Vector3(F(0), F(1), F(2));
    }

    // The preview's look is captured a frame after it is set up, so the
    // party is told the look as it stands.
    [HarmonyPatch(typeof(FejdStartup), "SetupCharacterPreview")]
    private static class PreviewPatch
    {
        private static void Postfix(FejdStartup __instance)
        {
            try
            {
                GameObject go = Traverse.Create(__instance).Field("m_playerInstance").GetValue<GameObject>();
                if (go != null)
                {
                    __instance.StartCoroutine(Later(go));
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Warn("party look: " + ex.Message);
            }
        }

        private static System.Collections.IEnumerator Later(GameObject preview)
        {
            // Waits one frame, then checks the preview again, since it may have been destroyed in
            // between.
            yield return null;
            if (preview != null)
            {
                Party.SetLook(Capture(preview.GetComponent<VisEquipment>()));
            }
        }
    }
}
