// The start: the set-up of the Battle scene, building what the scene would hold: the battle UI with its menu,
// turn timeout, waiting indicator and the windows that Battle opens, and the Battle object with its field,
// cameras, HUD parents, prefabs, materials, animators and the values the scene sets (timings, an empty
// tutorial cell). The battle starts when the Loader reports the scene loaded.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public static class BattleScene
    {
        /// <summary>The person prefab, an asset kept across scenes as prefabs are.</summary>
        static Person personPrefab;

        public static void Setup()
        {
            var canvas = new GameObject("BattleCanvas", typeof(Canvas));

            var ui = Placeholders.Create<BattleUI>("BattleUI", canvas.transform);
            // The replay's buttons stand in their group, which only a replay shows.
            foreach (var button in new[] { ui.menu.replayStopButton, ui.menu.replayPlayButton, ui.menu.replayRewindPressedButton, ui.menu.replayRewindUnpressedButton, ui.menu.replayExitButton })
                button.transform.SetParent(ui.menu.replayButtons.transform, false);
            ui.gameObject.SetActive(true);
            ui.waitingForPlayers.SetActive(false);
            ui.botBehaviourRoot.SetActive(false);

            foreach (var window in new[] { typeof(StartBattleWindow), typeof(WaitingForPlayersWindow), typeof(EndBattleWindow), typeof(QuestionWindow),
                typeof(NoInternetConnectionWindow), typeof(BattleSelfDestroyedWindow), typeof(BattleAdminDestroyedWindow), typeof(NoBattleMasterWindow) })
                Placeholders.Create(window, window.Name, canvas.transform);

            // Singletons that the battle reaches through Instance register in Awake, then wait hidden.
            Hidden<ConnectionProblemIndicator>(canvas.transform);
            Hidden<HandClicking>(canvas.transform);

            var battle = Placeholders.Create<Battle>("Battle");
            Object.DestroyImmediate(battle.personSpinedPrefab);
            if (personPrefab == null) personPrefab = Placeholders.Prefab<Person>("PersonSpined");
            battle.personSpinedPrefab = personPrefab.gameObject;
            battle.handleTargetTimings = Timings(0.3f);
            battle.missedInfluenceTimings = Timings(0.5f);
            Object.DestroyImmediate(battle.tutorialCell.gameObject);
            battle.tutorialCell = null;
            battle.timeBetweenFirewallLines = 0.1f;
            battle.rageTutorialCloud.SetActive(false);
            battle.gameObject.SetActive(true);
        }

        static void Hidden<T>(Transform parent) where T : Component
        {
            var component = Placeholders.Create<T>(typeof(T).Name, parent);
            component.gameObject.SetActive(true);
            component.gameObject.SetActive(false);
        }

        /// <summary>The timing list with its UNDEFINED entry, the one that any card without its own entry uses.</summary>
        static List<InfluenceTiming> Timings(float seconds)
        {
            return new List<InfluenceTiming> { new InfluenceTiming { influence = BattleItem.UNDEFINED, timing = seconds } };
        }
    }
}
