using System.Collections;
using UnityEngine;

/// <summary>
/// Fits a tk2d scrollable area to the screen, measures its laid-out content and shows its scrollbar
/// for a moment when there is something to scroll.
/// </summary>
public class ScrollHelperBehavior : MonoBehaviour
{
    public tk2dUIScrollableArea scrollArea;
    public GameObject scrollbar;

    /// <summary>
    /// The visible part becomes the screen height; the scrollbar starts hidden.
    /// </summary>
    public void SetupMasksAndScrollbar()
    {
        scrollArea.VisibleAreaLength = Globals.norvitiaPlatform.ScreenExtendsHeight;
        if (scrollbar != null)
        {
            scrollbar.SetActive(false);
        }
    }

    /// <summary>
    /// Content length is the height of everything in the content container plus extra.
    /// </summary>
    public void SetupContentLength(int extra)
    {
        Transform content = scrollArea.contentContainer.transform;
        scrollArea.ContentLength = GetRendererBoundsInChildren(content, content).size.y + extra;
    }

    /// <summary>
    /// Shows the scrollbar for the given seconds, only when the content is longer than the view.
    /// </summary>
    public void FadeInScrollbar(float seconds)
    {
        if (scrollbar == null || scrollArea.ContentLength <= scrollArea.VisibleAreaLength)
        {
            return;
        }
        scrollbar.SetActive(true);
        StopAllCoroutines();
        StartCoroutine(HideScrollbar(seconds));
    }

    private IEnumerator HideScrollbar(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        scrollbar.SetActive(false);
    }

    /// <summary>
    /// Estimated bounds of the active tk2d texts and sprites under root, in the space of relativeTo
    /// (root itself or one of its parents). Rotation and scale are not taken into account.
    /// </summary>
    public Bounds GetRendererBoundsInChildren(Transform root, Transform relativeTo)
    {
        Vector3 offset = Vector3.zero;
        for (Transform t = root; t != null && t != relativeTo; t = t.parent)
        {
            offset += t.localPosition;
        }

        // x and y of the lowest and highest corner found so far.
        float[] area = { float.MaxValue, float.MaxValue, float.MinValue, float.MinValue };
        AddBounds(root, offset.x, offset.y, area);
        if (area[0] > area[2])
        {
            return new Bounds(offset, Vector3.zero);
        }
        return new Bounds(new Vector3((area[0] + area[2]) / 2f, (area[1] + area[3]) / 2f, offset.z), new Vector3(area[2] - area[0], area[3] - area[1], 0f));
    }

    private void AddBounds(Transform t, float x, float y, float[] area)
    {
        tk2dTextMesh textMesh = t.GetComponent<tk2dTextMesh>();
        tk2dSlicedSprite slicedSprite = t.GetComponent<tk2dSlicedSprite>();
        tk2dTiledSprite tiledSprite = t.GetComponent<tk2dTiledSprite>();
        tk2dBaseSprite sprite = t.GetComponent<tk2dBaseSprite>();

        // Texts and plain sprites know their own centre; sliced and tiled sprites count as centred.
        Vector3 centre = Vector3.zero;
        Vector3 size = Vector3.zero;
        if (textMesh != null)
        {
            Bounds b = textMesh.GetEstimatedMeshBoundsForString(textMesh.text);
            centre = b.center;
            size = b.size;
        }
        else if (slicedSprite != null)
        {
            size = new Vector3(slicedSprite.dimensions.x, slicedSprite.dimensions.y, 0f);
        }
        else if (tiledSprite != null)
        {
            size = new Vector3(tiledSprite.dimensions.x, tiledSprite.dimensions.y, 0f);
        }
        else if (sprite != null && sprite.CurrentSprite != null)
        {
            Bounds b = sprite.CurrentSprite.GetBounds();
            centre = b.center;
            size = b.size;
        }

        if (size.x > 0f || size.y > 0f)
        {
            area[0] = System.Math.Min(area[0], x + centre.x - size.x / 2f);
            area[1] = System.Math.Min(area[1], y + centre.y - size.y / 2f);
            area[2] = System.Math.Max(area[2], x + centre.x + size.x / 2f);
            area[3] = System.Math.Max(area[3], y + centre.y + size.y / 2f);
        }

        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                AddBounds(child, x + child.localPosition.x, y + child.localPosition.y, area);
            }
        }
    }
}
