using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SteamFriendsTab;

// scrolling one tick moves a whole row, so it settles on a row boundary instead of
// stopping wherever the wheel happens to land
internal sealed class RowWheel : MonoBehaviour, IScrollHandler
{
  private ScrollRect scroll;
  private float row;

  internal void Set(ScrollRect target, float height)
  {
    scroll = target;
    row = height;
  }

  public void OnScroll(PointerEventData data)
  {
    if (scroll == null || !scroll.vertical || scroll.content == null ||
        Mathf.Abs(data.scrollDelta.y) < 0.0001f)
    {
      return;
    }

    RectTransform content = scroll.content;
    // Furthest the content can move up; zero when it is shorter than the view, so the clamp then
    // pins it at the top.
    float bottom = Mathf.Max(0f, content.rect.height - ((RectTransform) scroll.transform).rect.height);
    float wanted = content.anchoredPosition.y + (data.scrollDelta.y > 0f ? -row : row);
    // Snaps to a whole row. With row 54 at 100, scrolling down gives 154 / 54, which rounds to 3,
    // so the content lands at 162.
    wanted = Mathf.Clamp(Mathf.Round(wanted / row) * row, 0f, bottom);
    content.anchoredPosition = new Vector2(content.anchoredPosition.x, wanted);
  }
}
