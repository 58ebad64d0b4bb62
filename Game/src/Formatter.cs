using UnityEngine;

/// <summary>
/// Lays out its named child objects: the active children one after another along a row (or a column), centred on the formatter.
/// </summary>
public class Formatter : MonoBehaviour
{
    public bool vertical;
    public float spacing = 40f;

    public void Format()
    {
        int count = 0;
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                count++;
            }
        }

        float offset = -spacing * (count - 1) / 2f;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            Vector3 position = child.localPosition;
            if (vertical)
            {
                child.localPosition = new Vector3(position.x, -offset, position.z);
            }
            else
            {
                child.localPosition = new Vector3(offset, position.y, position.z);
            }
            offset += spacing;
        }
    }

    /// <summary>
    /// Returns null when the layout has no object of that name.
    /// </summary>
    public GameObject GetGameObject(string name)
    {
        Transform found = Find(transform, name);
        return found != null ? found.gameObject : null;
    }

    static Transform Find(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
            {
                return child;
            }
            Transform found = Find(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
