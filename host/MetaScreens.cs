// The start: what the MetaGame scene and its prefabs hold for the meta game's own screens: the map
// page's quest slot prefab (its animator's Hide clip raises ElementHidden), the received items'
// reveal with its hat prefab (each hat's clip, played when its animator is enabled, raises
// ItemAnimationFinished), and the share replay window's field wired to its text and OnSymbolAdded.
using UnityEngine;

namespace Host
{
    public static class MetaScreens
    {
        public const float HideClipSeconds = 0.5f;
        public const float RevealClipSeconds = 1f;
        public const int RevealPlaces = 3;

        public static void Setup(Transform canvas)
        {
            var map = SingletonMonoBehaviour<Pages>.Instance.GetPage<MapPage>();
            map.questElementPrefab = QuestSlotPrefab().gameObject;

            var reveal = Placeholders.Create<RecievedItemsPositioning>("RecievedItems", canvas);
            reveal.unlockedItemPrefab = HatPrefab().gameObject;
            reveal.BaseTransforms = new Transform[RevealPlaces];
            for (var i = 0; i < RevealPlaces; i++) reveal.BaseTransforms[i] = Placeholders.Blank("Place" + (i + 1), reveal.transform).transform;
            reveal.gameObject.SetActive(true);

            // Each badge's count is drawn on the badge.
            map.supportReplySignText.transform.SetParent(map.supportReplySign.transform, false);
            var settings = canvas.GetComponentsInChildren<SettingsWindow>(true)[0];
            settings.supportReplySignText.transform.SetParent(settings.supportReplySing.transform, false);
            canvas.GetComponentsInChildren<SyncSocialWindow>(true)[0].accountText.key = "sync_social_account";

            var share = canvas.GetComponentsInChildren<ShareReplayWindow>(true)[0];
            share.replayDescriptionField.textComponent = share.replayDescription;
            share.replayDescriptionField.onValueChanged.AddListener(text => share.OnSymbolAdded());
        }

        static QuestElement QuestSlotPrefab()
        {
            var slot = Placeholders.Prefab<QuestElement>("QuestSlot");
            slot.questPrefab = Placeholders.Prefab<QuestIcon>("QuestIcon").gameObject;
            slot.slotAnimator = slot.gameObject.AddComponent<Animator>();
            slot.slotAnimator.AddEvent("Hide", HideClipSeconds, "ElementHidden");
            // Each panel holds its texts, so hiding the panel hides them.
            Under(slot.reward.gameObject, slot.currencyIcon, slot.rewardMoney, slot.rewardExp);
            Under(slot.rewardWithChest, slot.chestReward, slot.rewardExpChest, slot.rewardFormatter);
            Under(slot.rewardWithGems, slot.gemsRewardGems, slot.gemsRewardGold, slot.gemsRewardExp, slot.expFormatter, slot.goldFormatter, slot.gemsFormatter);
            Under(slot.emptySlot, slot.EmptySlotTimer);
            // The parts that a rebuilt slot hides before it shows its own.
            slot.allComponents.AddRange(new[] { slot.progress.gameObject, slot.emptySlot, slot.isNewQuest, slot.rewardWithChest, slot.reward.gameObject,
                slot.rewardWithGems, slot.buttonImage.gameObject, slot.GetRewardText, slot.CompleteToGetRewardText, slot.requestInProgressIndicator.gameObject });
            return slot;
        }

        static void Under(GameObject panel, params Component[] parts)
        {
            foreach (var part in parts) part.transform.SetParent(panel.transform, false);
        }

        static RecievedItem HatPrefab()
        {
            var hat = Placeholders.Prefab<RecievedItem>("Hat");
            hat.animator = hat.gameObject.AddComponent<Animator>();
            hat.animator.enabled = false;
            hat.animator.AddEvent("", RevealClipSeconds, "ItemAnimationFinished");
            return hat;
        }
    }
}
