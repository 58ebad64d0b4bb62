using System;
using UnityEngine;

/// <summary>
/// A paged scroll: the horizontal feed of the main menu's pages, or a page's own vertical scroll.
/// </summary>
public class MyFuckingScroll : MonoBehaviour
{
    public RectTransform feedRt;
    public Func<Camera> getCorrespondedCamera;
    public Action onRolled;

    public void Stop()
    {
        throw new NotImplementedException();
    }

    public void GotoPage(int page)
    {
        throw new NotImplementedException();
    }
}
