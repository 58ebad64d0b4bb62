/*
 * Keeps a list of UIMessage objects per pool name and reuses an inactive one before building a new
 * one. GetMessage shows a message under the given parent and schedules its return after
 * messageSeconds. ReturnMessage deactivates it and moves it back under the pool, and being
 * inactive is what marks it free for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pools of on-screen messages, one pool per message kind ("System", "UseItem", "Health" ...).
/// </summary>
/// <remarks>
/// A message shows its text and plays its animation trigger, and goes back to its pool when the animation would end.
/// </remarks>
public class MessagePool : SingletonMonoBehaviour<MessagePool>
{
    public float messageSeconds = 3f;

    readonly Dictionary<string, List<UIMessage>> pools = new Dictionary<string, List<UIMessage>>();

    public UIMessage GetMessage(string poolName, string text, string animationTrigger, bool system, Transform parent = null)
    {
        List<UIMessage> pool;
        if (!pools.TryGetValue(poolName, out pool))
        {
            pool = new List<UIMessage>();
            pools[poolName] = pool;
        }
        // A message counts as free only while inactive; null entries are skipped, not removed.
        UIMessage message = pool.FirstOrDefault(m => m != null && !m.gameObject.activeSelf);
        if (message == null)
        {
            // A new message is built inactive and added to the list, so the activation below
            // serves new and reused messages alike.
            message = Placeholders.Blank(poolName + "Message", transform).AddComponent<UIMessage>();
            BattleMessageLayout.Build(message.gameObject, poolName);
            message.gameObject.SetActive(false);
            pool.Add(message);
        }
        // Without a parent the message stays under the pool.
        message.transform.SetParent(parent != null ? parent : transform, false);
        message.GetComponent<Text>().text = text;
        message.gameObject.SetActive(true);
        message.GetComponent<Animator>().SetTrigger(animationTrigger);
        if (system)
        {
            Debug.Log("System message: " + text);
        }
        // Each call starts its own timer; ReturnMessage may also be called sooner.
        StartCoroutine(ReturnWhenShown(message));
        return message;
    }

    IEnumerator ReturnWhenShown(UIMessage message)
    {
        yield return new WaitForSeconds(messageSeconds);
        ReturnMessage(message);
    }

    public void ReturnMessage(UIMessage message)
    {
        if (message == null)
        {
            return;
        }
        message.gameObject.SetActive(false);
        // Moving it back under the pool undoes the parent GetMessage gave it.
        message.transform.SetParent(transform, false);
    }

    public void ReturnAllObjects()
    {
        // ToList takes a snapshot of every pool's messages before returning them.
        foreach (UIMessage message in pools.Values.SelectMany(p => p).ToList())
        {
            ReturnMessage(message);
        }
    }

    public List<GameObject> GetActiveObjects(string poolName)
    {
        List<UIMessage> pool;
        if (!pools.TryGetValue(poolName, out pool))
        {
            return new List<GameObject>();
        }
        return pool.Where(m => m != null && m.gameObject.activeSelf).Select(m => m.gameObject).ToList();
    }
}
