using UnityEngine;

/// <summary>
/// A pooled on-screen message handed out by MessagePool.
/// </summary>
public class UIMessage : MonoBehaviour
{
}
