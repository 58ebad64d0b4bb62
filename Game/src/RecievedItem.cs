/*
 * Shows one received hat item, with its icon and localized name, and blends the icon toward white
 * as the animator's Whiteness value changes. Its animation-finished event is what
 * RecievedItemsPositioning uses to start the next item.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class RecievedItem : MonoBehaviour {

    public Image                           Icon;
    public Text                            itemName;
    public Animator                        animator;
    public Material                        baseMaterial;

    public event Action                     recievedItemAnimationFinishedEvent;

    public void                            Init(int itemId) {
        SpriteCollection collection        = Loader.Instance.GetObject<SpriteCollection>("HatsIcon_SpriteCollection");
        Icon.sprite                        = collection.GetSprite("Hat_" + itemId);
        itemName.GetComponent<Localizator>().key = string.Format("Inventory_title_{0}", itemId);
        itemName.GetComponent<Localizator>().Localize();
    }

    public void                             ItemAnimationFinished() {
        if (recievedItemAnimationFinishedEvent != null)
            recievedItemAnimationFinishedEvent();
    }

    void Awake() {
        // A per-instance copy, so changing _Blending on one item leaves others that share
        // baseMaterial untouched; OnDestroy destroys the copy.
        Icon.material                    = new Material(baseMaterial);
    }

    void Update() {
        // Copies the animated Whiteness value into the shader every frame.
        float toWhite = animator.GetFloat("Whiteness");
        Icon.material.SetFloat("_Blending", toWhite);
    }

    void OnDestroy() {
        recievedItemAnimationFinishedEvent = null;
        Destroy(Icon.material);
    }
}
