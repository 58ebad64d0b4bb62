using UnityEngine;

/// <summary>
/// A page of the main menu's horizontal feed.
/// </summary>
public interface IPage
{
    void Init();

    Transform GetScalableBack();
}
