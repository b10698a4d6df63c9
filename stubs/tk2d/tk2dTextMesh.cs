// Stand-in for 2D Toolkit's text mesh: holds the text and its settings; no mesh is built.
// Size estimates assume 20 units per character wide and 30 units per line high.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
    public const float CharWidth = 20f;
    public const float LineHeight = 30f;

    public string text = string.Empty;
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;
    public int maxChars = 16;

    /// <summary>Project addition: the cached Transform of this text.</summary>
    public Transform transK => transform;

    /// <summary>Nothing to build; the text is read as it is.</summary>
    public void Commit()
    {
    }

    /// <summary>Width from the longest line, height from the line count, times scale; inline colour codes
    /// (^cRGBA, ^CRRGGBBAA) take no room.</summary>
    public Bounds GetEstimatedMeshBoundsForString(string str)
    {
        string[] lines = (str ?? string.Empty).Split('\n');
        int longest = 0;
        foreach (string line in lines)
        {
            int length = System.Text.RegularExpressions.Regex.Replace(line, @"\^c[0-9A-Fa-f]{4}|\^C[0-9A-Fa-f]{8}", "").Length;
            if (length > longest)
                longest = length;
        }
        Vector3 size = new Vector3(longest * CharWidth * scale.x, lines.Length * LineHeight * scale.y, 0f);
        return new Bounds(Vector3.zero, size);
    }
}
