// Stand-in for 2D Toolkit's sprites and sprite collections: data only (sprite id, colour, scale,
// dimensions), no mesh and no art. Every sprite name gets an id; all sprites are blank.
using System.Collections.Generic;
using UnityEngine;

/// <summary>One sprite of a collection: a name and the size of its (blank) art.</summary>
public class tk2dSpriteDefinition
{
    public string name = string.Empty;
    public Vector3 boundsSize = new Vector3(1f, 1f, 0f);

    public Bounds GetBounds()
    {
        return new Bounds(Vector3.zero, boundsSize);
    }
}

/// <summary>A sprite collection: ids are indexes into spriteDefinitions. Unknown names are added.</summary>
public class tk2dSpriteCollectionData : MonoBehaviour
{
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

    public int GetSpriteIdByName(string name)
    {
        if (spriteDefinitions == null)
            spriteDefinitions = new tk2dSpriteDefinition[0];
        for (int i = 0; i < spriteDefinitions.Length; i++)
        {
            if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name)
                return i;
        }
        var list = new List<tk2dSpriteDefinition>(spriteDefinitions);
        list.Add(new tk2dSpriteDefinition { name = name ?? string.Empty });
        spriteDefinitions = list.ToArray();
        return spriteDefinitions.Length - 1;
    }
}

public class tk2dBaseSprite : MonoBehaviour
{
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;
    public tk2dSpriteCollectionData Collection;
    public int spriteId;

    /// <summary>Project addition: the cached Transform of this sprite.</summary>
    public Transform transK => transform;

    /// <summary>The definition of the current sprite; a blank one when there is none.</summary>
    public tk2dSpriteDefinition CurrentSprite
    {
        get
        {
            if (Collection != null && Collection.spriteDefinitions != null &&
                spriteId >= 0 && spriteId < Collection.spriteDefinitions.Length &&
                Collection.spriteDefinitions[spriteId] != null)
                return Collection.spriteDefinitions[spriteId];
            return new tk2dSpriteDefinition();
        }
    }

    public void SetSprite(int newSpriteId)
    {
        spriteId = newSpriteId;
    }

    public bool SetSprite(string spriteName)
    {
        if (Collection == null)
        {
            Debug.LogError("SetSprite - no sprite collection on " + name);
            return false;
        }
        SetSprite(Collection.GetSpriteIdByName(spriteName));
        return true;
    }

    public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
    {
        Collection = newCollection;
        return SetSprite(spriteName);
    }
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
    public Vector2 dimensions = new Vector2(50f, 50f);
}

public class tk2dTiledSprite : tk2dBaseSprite
{
    public Vector2 dimensions = new Vector2(50f, 50f);
}
