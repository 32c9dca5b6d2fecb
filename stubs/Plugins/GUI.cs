// Stand-in for the GUI plug-in: texts, buttons and scroll lists, only the members the scripts call.
// Nothing is drawn; the start's `look` prints what is in view.
using System.Collections.Generic;
using UnityEngine;

public class SpriteText : MonoBehaviour
{
    [SerializeField] string text = string.Empty;
    public string Text { get { return text; } set { text = value ?? string.Empty; } }
}

/// <summary>A tap calls methodToInvoke on scriptWithMethodToInvoke, unless the button is disabled or inactive.</summary>
public class UIButton : MonoBehaviour
{
    public bool controlIsEnabled = true;
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = string.Empty;

    public bool Tap()
    {
        if (!controlIsEnabled || !gameObject.active || !scriptWithMethodToInvoke) return false;
        Host.Call(scriptWithMethodToInvoke, methodToInvoke);
        return true;
    }
}

public interface IUIListObject
{
    GameObject gameObject { get; }
}

/// <summary>Lays its items out in a row (or column) from its own position, shifted by ScrollPosition (0..1).</summary>
public class UIScrollList : MonoBehaviour
{
    class Item : IUIListObject
    {
        public GameObject gameObject { get; set; }
    }

    public bool horizontal;
    public float itemSpacing = 5;
    public float viewLength = 30;
    readonly List<GameObject> items = new List<GameObject>();
    float scroll;

    public int Count { get { return items.Count; } }

    public float ScrollPosition
    {
        get { return scroll; }
        set { scroll = Mathf.Clamp01(value); PositionItems(); }
    }

    public IUIListObject CreateItem(GameObject prefab)
    {
        GameObject go = (GameObject)Instantiate(prefab);
        AddItem(go);
        return new Item { gameObject = go };
    }

    public void AddItem(GameObject go)
    {
        go.transform.parent = transform;
        items.Add(go);
        PositionItems();
    }

    public void ClearList(bool destroy)
    {
        foreach (GameObject go in items)
        {
            if (destroy) Destroy(go);
            else go.transform.parent = null;
        }
        items.Clear();
        scroll = 0;
    }

    public void ScrollListTo(float position) { ScrollPosition = position; }

    public void PositionItems()
    {
        float offset = scroll * Mathf.Clamp((items.Count - 1) * itemSpacing - viewLength, 0, float.MaxValue);
        Vector3 origin = transform != null ? transform.position : Vector3.zero;
        for (int i = 0; i < items.Count; i++)
        {
            float along = i * itemSpacing - offset;
            items[i].transform.position = origin + (horizontal ? new Vector3(along, 0, -0.1f) : new Vector3(0, -along, -0.1f));
        }
    }

    /// <summary>Whether a point lies outside the part of the list in view.</summary>
    public bool Clips(Vector3 point)
    {
        float along = horizontal ? point.x - transform.position.x : transform.position.y - point.y;
        return along < -itemSpacing / 2 || along > viewLength + itemSpacing / 2;
    }
}
