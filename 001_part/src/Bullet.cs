using System;
using UnityEngine;

/// <summary>
/// A projectile flying to its target; on arrival it calls onRichTarget with the data it was given.
/// </summary>
public class Bullet : MonoBehaviour
{
    public Action<object> onRichTarget;
}
