/*
 * Drives the booted meta game through its windows and pages, then checks both the client state and
 * the records that GameServer and SettingsService hold. Each test starts with
 * GameRun.StartToMetaGame, which by default gives it a new data folder, and ends with GameRun.End,
 * so the next test finds no objects left. Restarting with keepData: true reloads the same saved
 * account, which is how tests check what was persisted. Results that arrive over frames are
 * awaited with EngineLoop.RunUntil, and its result is asserted true, so a condition that never
 * holds within the given seconds fails the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Audio;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The meta game's own screens: settings, quest slots, received items and the share replay window.</summary>
    public class MetaTests
    {
        /// <summary>
        /// Returns the opened window typed as T, so the test can reach its fields and handlers
        /// directly.
        /// </summary>
        static T Open<T>() where T : Window { return WindowManager.Instance.Open<T>(); }

        /// <summary>
        /// The text the player sees, read from the Text component on the same object.
        /// </summary>
        static string Shown(Component c) { return c.GetComponent<Text>().text; }

        /// <summary>
        /// The server's JSON record of the signed-in player, found by the id the client cached;
        /// tests read and edit it directly.
        /// </summary>
        static JsonObject ServerPlayer() { return GameServer.Players[Cache.Instance.State.playerId]; }

        /// <summary>
        /// Single throws unless the state holds exactly one money entry with currency_id 1.
        /// </summary>
        static int Gold() { return Player.Instance.state.moneys.Single(m => m.currency_id == 1).value; }

        static List<QuestElement> QuestSlots()
        {
            var map = Pages.Instance.GetPage<MapPage>();
            // The map page fills its quest elements after loading, so this waits for all three
            // slots; every test here indexes slots 0 to 2.
            Assert.True(EngineLoop.RunUntil(() => map.questElements.Count == 3, 5f));
            return map.questElements;
        }

        [Fact]
        public void TheLanguageSwitchReLocalizesAHiddenWindow()
        {
            GameRun.StartToMetaGame();
            var settings = Open<SettingsWindow>();
            // The sync window is only fetched, not opened, so it stays inactive; this shows that a
            // language change also reaches windows that are not showing.
            var hidden = WindowManager.Instance.GetWindow<SyncSocialWindow>();

            settings.SetGermanLocalization();

            Assert.False(hidden.gameObject.activeSelf);
            Assert.StartsWith("Dieses Konto", Shown(hidden.accountText));
            Assert.Equal("Nicht verbunden", Shown(settings.facebookConnectedText));
            Assert.False(settings.GermanLanguage.Interactable);
            settings.SetEnglishLocalization();
            Assert.StartsWith("This account", Shown(hidden.accountText));
            // Switching back re-localizes the hidden window again, and the Cache records English
            // as the language.
            Assert.Equal(SystemLanguage.English, Cache.Instance.Language);
            GameRun.End();
        }

        [Fact]
        public void AMusicToggleIsSavedAndApplied()
        {
            GameRun.StartToMetaGame();
            // Music must already be playing, so that the toggle has something to stop.
            AudioService.Instance.Play("music_background_menu");
            var settings = Open<SettingsWindow>();

            settings.OnSwitchMusic();

            Assert.False(AudioService.Instance.IsPlaying("music_background_menu"));
            Assert.Equal("Off", Shown(settings.isMusicOnText));
            // Restarting on the same data folder reloads the saved cache: music stays off, while
            // sound, which was not touched, stays on.
            GameRun.StartToMetaGame(keepData: true);
            Assert.False(Player.Instance.cache.isMusicOn);
            Assert.True(Player.Instance.cache.isSoundOn);
            GameRun.End();
        }

        [Fact]
        public void ACompleteQuestIsClaimedThroughTheGameServer()
        {
            GameRun.StartToMetaGame();
            // The first slot's quest asks for 3 finished battles; won or lost, each counts.
            for (var i = 0; i < 3; i++) QuestsService.CountBattle(Cache.Instance.State.playerId, false);
            // The restart makes the client load the quest progress that the counted battles
            // recorded.
            GameRun.StartToMetaGame(keepData: true);
            var slot = QuestSlots()[0];
            // Only the first slot's quest took the battles; the second slot's progress stays at 0.
            Assert.Equal(0, QuestSlots()[1].quest.currentValue);
            Assert.True(EngineLoop.RunUntil(() => slot.GetRewardText.activeSelf, 5f));

            slot.OnClick();

            Assert.True(EngineLoop.RunUntil(() => slot.state == QuestSlotState.Empty, 5f));
            // Gold goes from the starting 100 to 150, so claiming this quest paid 50 gold.
            Assert.Equal(150, Gold());
            // The claim also empties the slot on the server, where its quest id becomes null.
            Assert.Null(ServerPlayer()["player_quests"][0]["id"]);
            Assert.True(slot.emptySlot.activeSelf);
            GameRun.End();
        }

        [Fact]
        public void AnIncompleteQuestShowsItsMessage()
        {
            GameRun.StartToMetaGame();

            QuestSlots()[0].OnClick();

            // The message is looked for in the screen text that Host.Commands.Screen returns.
            Assert.Contains("Complete the quest first to get the reward.", Host.Commands.Screen());
            EngineLoop.RunFor(0.3f);
            // After a short wait the server still holds the starting 100 gold, so clicking an
            // incomplete quest claimed nothing.
            Assert.Equal(100, (int)ServerPlayer()["player_money"][0]["value"]);
            GameRun.End();
        }

        [Fact]
        public void ChangingAQuestUsesTheFreeDailyChangeThenGems()
        {
            GameRun.StartToMetaGame();
            var slot = QuestSlots()[0];
            var id = slot.quest.id;

            // The first change is free: the free daily counter drops to 0 and the new quest shows
            // a reward with gems.
            slot.OnChangeQuest();
            Assert.True(EngineLoop.RunUntil(() => slot.quest.id != id, 5f));
            Assert.Equal(0, Player.Instance.timersInfo.freeDailyChangeQuests);
            Assert.True(slot.rewardWithGems.activeSelf);
            // The second change is paid, so gems fall from the starting 10 by ChangePriceGems.
            slot.OnChangeQuest();
            Assert.True(EngineLoop.RunUntil(() => Player.Instance.state.moneys.Single(m => m.currency_id == ShopService.GemsCurrency).value == 10 - QuestsService.ChangePriceGems, 5f));
            // The slot is back at its gold-only quest: the gems of the quest before it are not shown.
            Assert.True(EngineLoop.RunUntil(() => slot.quest.id == id, 5f));
            Assert.True(slot.reward.gameObject.activeSelf);
            Assert.False(slot.rewardWithGems.activeSelf);
            GameRun.End();
        }

        [Fact]
        public void ACheatCompletesAQuestAndADueEmptySlotFetchesItsQuest()
        {
            GameRun.StartToMetaGame();
            var slots = QuestSlots();
            // Setting the third slot's appearance time to now, on both the server and the client,
            // makes that empty slot due, so the client fetches its quest.
            ServerPlayer()["player_quests"][2]["newQuestAppearance"] = DateTime.UtcNow.ToString("o");
            slots[2].quest.newQuestAppearance = ServerTimer.Instance.CurrentTime;

            // The cheat completes the first slot's quest without any battles, so its reward prompt
            // appears.
            slots[0].OnCheatGetReward();

            Assert.True(EngineLoop.RunUntil(() => slots[0].GetRewardText.activeSelf && slots[2].state == QuestSlotState.Quest, 5f));
            // The server now holds a quest id for the third slot.
            Assert.NotNull(ServerPlayer()["player_quests"][2]["id"]);
            GameRun.End();
        }

        [Fact]
        public void AClaimedQuestsSlotShowsItsNextQuestAtItsOwnProgress()
        {
            GameRun.StartToMetaGame();
            var slot = QuestSlots()[1];
            slot.OnCheatGetReward();
            Assert.True(EngineLoop.RunUntil(() => slot.GetRewardText.activeSelf, 5f));

            // The cheat-completed quest is claimed, which empties the slot; the slot is then made
            // due at once, as in the test above.
            slot.OnClick();
            Assert.True(EngineLoop.RunUntil(() => slot.state == QuestSlotState.Empty, 5f));
            ServerPlayer()["player_quests"][1]["newQuestAppearance"] = DateTime.UtcNow.ToString("o");
            slot.quest.newQuestAppearance = ServerTimer.Instance.CurrentTime;

            Assert.True(EngineLoop.RunUntil(() => slot.state == QuestSlotState.Quest, 5f));
            var screen = Host.Commands.Screen();
            // The next quest starts at 0 of its own needed value, not at the progress of the quest
            // claimed before it.
            Assert.Contains("questProgress: 0/" + slot.quest.neededValue, screen);
            // The money line and the gems text both show 12: the starting 10 gems plus the claimed
            // reward.
            Assert.Contains("currency 2 = 12", screen);
            Assert.Contains("Gems: 12", screen);
            GameRun.End();
        }

        [Fact]
        public void ReceivedItemsRevealInOrderWithTheEventFiredAfterTheRightItem()
        {
            GameRun.StartToMetaGame();
            var reveal = UnityEngine.Object.FindObjectOfType<RecievedItemsPositioning>();
            var finished = new List<int>();
            List<RecievedItem> items = null;
            // Stays -1 until the all-played event fires; the handler then stores how many item
            // animators are enabled at that moment.
            var startedAtEvent = -1;
            // items is assigned only after Init, so this handler relies on the event firing later,
            // in the frames run below.
            reveal.allItemsAnimationPlayedEvent += () => startedAtEvent = items.Count(i => i.animator.enabled);

            reveal.Init(new List<int> { 3, 5, 7 });

            // Each base transform holds one RecievedItem among its children, in reveal order.
            items = reveal.BaseTransforms.Select(t => t.GetComponentInChildren<RecievedItem>()).ToList();
            for (var i = 0; i < items.Count; i++)
            {
                var index = i;
                items[i].recievedItemAnimationFinishedEvent += () => finished.Add(index);
            }
            // Ids 3, 5 and 7 show these names, in the order they were given.
            Assert.Equal(new[] { "Crown", "Jester cap", "Samurai helmet" }, items.Select(i => i.itemName.text));
            // Only the first item animates at the start; the others wait their turn.
            Assert.Equal(new[] { true, false, false }, items.Select(i => i.animator.enabled));
            Assert.True(EngineLoop.RunUntil(() => finished.Count == 3, 5f));
            Assert.Equal(new[] { 0, 1, 2 }, finished);
            // With three items the event comes once the first has finished, before the second starts.
            Assert.Equal(1, startedAtEvent);
            GameRun.End();
        }

        [Fact]
        public void OnSendPassesTheCleanedText()
        {
            GameRun.StartToMetaGame();
            var share = Open<ShareReplayWindow>();
            string sent = null;
            share.onSend = text => sent = text;

            // Types into whichever input field is selected, so opening the window must leave its
            // field selected.
            InputField.selected.Type("Nice win ☺!");
            share.OnSend();

            // The symbol is removed, but the space before it stays.
            Assert.Equal("Nice win !", sent);
            Assert.False(share.gameObject.activeSelf);
            // The callback is cleared after one send, and the window closes.
            Assert.Null(share.onSend);
            GameRun.End();
        }

        [Fact]
        public void RefusedSignInsLeaveTheButtonsRedAndUnlocked()
        {
            GameRun.StartToMetaGame();
            var settings = Open<SettingsWindow>();

            // Both sign-ins are tried and refused, so each button must stay usable and keep the
            // red sprite.
            settings.PlayerClickFacebookButton();
            settings.OnSocialAuth();

            Assert.True(settings.facebookButton.Interactable);
            Assert.Same(settings.redButtonSprite, settings.facebookButton.GetComponent<Image>().sprite);
            Assert.False(Cache.Instance.State.facebookLogged);
            Assert.True(settings.gameServiceButton.Interactable);
            Assert.Same(settings.redButtonSprite, settings.gameServiceButton.GetComponent<Image>().sprite);
            // The waiting haze text is hidden again, so a refused sign-in leaves nothing on screen
            // in the player's way.
            Assert.False(WaitingHaze.Instance.hazeText.gameObject.activeSelf);
            GameRun.End();
        }

        [Fact]
        public void BindingCredentialsReportsTheirOwnerOrBindsThem()
        {
            GameRun.StartToMetaGame();
            var answers = new List<Newtonsoft.Json.Linq.JObject>();
            // Registering a player with these credentials first gives them an owner, so the first
            // bind below meets that owner.
            LoginService.Instance.RegisterPlayer("android", "taken-" + Cache.Instance.State.playerId, (r, j) => answers.Add(j));
            Assert.True(EngineLoop.RunUntil(() => answers.Count == 1, 5f));

            GameService.Instance.Player_BindCredentials("android", "taken-" + Cache.Instance.State.playerId, (r, j) => answers.Add(j));
            // An unused access id, which binds to the signed-in player.
            GameService.Instance.Player_BindCredentials("android", "g-1", (r, j) => answers.Add(j));

            Assert.True(EngineLoop.RunUntil(() => answers.Count == 3, 5f));
            Assert.Equal(3, answers.Count);
            // The two bind answers may come in either order, so Single picks the one failure; its
            // nickname must match the one the registration returned.
            Assert.Equal((string)answers[0]["result"]["nickname"], (string)answers.Single(a => a["success"] != null && !(bool)a["success"])["player_info"]["nickname"]);
            Assert.Equal("g-1", (string)ServerPlayer()["access_id"]);
            GameRun.End();
        }

        [Fact]
        public void AReportGoesToTheServerAndSupportRepliesShowOnTheBadges()
        {
            GameRun.StartToMetaGame();
            var id = Cache.Instance.State.playerId;
            var map = Pages.Instance.GetPage<MapPage>();
            // The badge starts with 0 replies.
            Assert.True(EngineLoop.RunUntil(() => map.supportReplySignText.text == "0", 5f));
            // Two replies wait for this player, and a marked log line lets the report's logs be
            // traced back to this test.
            SettingsService.Replies[id] = new List<string> { "Hello", "Fixed" };
            Debug.Log("report marker " + id);
            var settings = Open<SettingsWindow>();

            settings.SendReport();
            // The report window's send posts the report to SettingsService.
            WindowManager.Instance.GetWindow<SendReportWindow>().OnSend();

            Assert.True(EngineLoop.RunUntil(() => SettingsService.Reports.Any(r => (string)r["player_id"] == id), 5f));
            // The report carries the recent log, including the marker line.
            Assert.Contains("report marker " + id, (string)SettingsService.Reports.Last(r => (string)r["player_id"] == id)["logs"]);
            Assert.True(EngineLoop.RunUntil(() => settings.supportReplySignText.text == "2", 5f));
            Assert.True(settings.supportReplySing.activeSelf);
            // The badges in settings and on the map both show the 2 replies.
            Assert.Equal("2", map.supportReplySignText.text);
            GameRun.End();
        }

        [Fact]
        public void AFriendlyBattleRequestRollsToTheClanPageThenLocksTheFeedUntilItEnds()
        {
            var pages = GameRun.StartToMetaGame();
            var tab = pages.GetPage<ClanPage>().GetTab<ChatTab>();
            // The chat raises its events when a request starts and ends; the code that raises them is the clan page's.
            Func<string, Action> raised = name => (Action)typeof(ChatTab).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(tab);

            // Invokes the start event's delegates directly, as the chat does when a request
            // starts.
            raised("OnFriendlyBattleRequestStarted")();

            // Right after the event the scroll is still on; it rolls to page 3 and then turns off.
            Assert.True(pages.mfScroll.enabled);
            Assert.True(EngineLoop.RunUntil(() => !pages.mfScroll.enabled, 2f));
            Assert.Equal(3, pages.mfScroll.currentPage);
            raised("OnFriendlyBattleRequestEnded")();
            // Ending the request turns scrolling back on.
            Assert.True(pages.mfScroll.enabled);
            GameRun.End();
        }
    }
}
