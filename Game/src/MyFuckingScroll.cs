using System;
using UnityEngine;

/// <summary>
/// A paged scroll: the horizontal feed of the main menu's pages, or a page's own vertical scroll.
/// GotoPage rolls the feed to a page over rollTime seconds and raises onRolled when it gets there;
/// Stop ends a roll where it is headed without raising it.
/// </summary>
public class MyFuckingScroll : MonoBehaviour
{
    public RectTransform feedRt;
    public Func<Camera> getCorrespondedCamera;
    public Action onRolled;

    public int currentPage;
    public float pageSize = 1080f;
    public bool horizontal = true;
    public float rollTime = 0.3f;

    float rollLeft;
    bool rolling;

    public void Stop()
    {
        if (rolling)
        {
            rolling = false;
            PlaceFeed();
        }
    }

    public void GotoPage(int page)
    {
        currentPage = page;
        rollLeft = rollTime;
        rolling = true;
    }

    void Update()
    {
        if (!rolling) return;
        rollLeft -= Time.deltaTime;
        if (rollLeft > 0f) return;
        rolling = false;
        PlaceFeed();
        if (onRolled != null) onRolled();
    }

    void PlaceFeed()
    {
        if (feedRt == null) return;
        float offset = -currentPage * pageSize;
        feedRt.localPosition = horizontal ? new Vector3(offset, 0f) : new Vector3(0f, -offset);
    }
}
