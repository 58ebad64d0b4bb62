/*
 * Lays out received items on fixed base transforms and plays their animations one after another.
 * Init starts the first animator, and each item's finished event moves on to the next.
 * allItemsAnimationPlayedEvent fires part way through the sequence, not after the last item.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Audio;

public class RecievedItemsPositioning : MonoBehaviour {
    public float                            animationSpeed;
    private int                             currentAnimatedItem;
    public GameObject                       unlockedItemPrefab;
    public Transform[]                      BaseTransforms;
    private List<RecievedItem>              recievedItems = new List<RecievedItem>();

    public event Action                     allItemsAnimationPlayedEvent;

    /// <summary>
    /// Changes the animator now playing, and the stored value is applied to each item started
    /// later.
    /// </summary>
    public void                             SetAnimationSpeed(float speed) {
        animationSpeed = speed;
        if (currentAnimatedItem < recievedItems.Count) {
            recievedItems[currentAnimatedItem].GetComponent<Animator>().speed = speed;
        }
    }

    public void 							Init(List<int> itemIds) {
        animationSpeed = 1f;
        // Ids beyond the number of base transforms are dropped; at least one item is needed,
        // because the first is started right away.
        for (int i = 0; i < itemIds.Count && i < BaseTransforms.Length; ++i) {
            GameObject item = Instantiate(unlockedItemPrefab);
            item.transform.SetParent(BaseTransforms[i], false);
            RecievedItem itemIcon = item.GetComponent<RecievedItem>();
            itemIcon.Init(itemIds[i]);
            itemIcon.recievedItemAnimationFinishedEvent += ItemUpdateAnimFinished;
            recievedItems.Add(itemIcon);
        }
        AudioService.Instance.Play ("new_cards_showing");
        recievedItems[0].GetComponent<Animator>().enabled = true;
        recievedItems[0].GetComponent<Animator>().speed = animationSpeed;
    }

    public void                             ItemUpdateAnimFinished() {
        currentAnimatedItem++;
        // The event fires when the count of finished items reaches max(count - 2, 1): with 5 items
        // after the third, with 3 items after the first, and with 1 or 2 items after the first.
        int allowedBehindedIndex = Mathf.RoundToInt(Mathf.Clamp(recievedItems.Count - 2, 1, Mathf.Infinity));
        if (currentAnimatedItem == allowedBehindedIndex && allItemsAnimationPlayedEvent != null)
                allItemsAnimationPlayedEvent();
            
        if (currentAnimatedItem < recievedItems.Count) {
            AudioService.Instance.Play ("new_cards_showing");
            recievedItems[currentAnimatedItem].GetComponent<Animator>().enabled = true;
            recievedItems[currentAnimatedItem].GetComponent<Animator>().speed = animationSpeed;
        } 
    }

    void                                    OnDestroy() {
        for (int i = 0; i < recievedItems.Count; ++i) {
            // Unsubscribes from items that may outlive this component.
            recievedItems[i].recievedItemAnimationFinishedEvent -= ItemUpdateAnimFinished;
        }
        allItemsAnimationPlayedEvent = null;
    }
}
