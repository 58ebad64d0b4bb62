/*
 * Loads the shipped balance and string tables through the game's Balance, Cache, LocalizedStrings
 * and Localizator components, and checks Utils' time-span and text rules. xUnit makes a new
 * instance for each test and disposes it afterwards, so Dispose unloads the scene and the
 * GameObjects created by one test do not reach the next.
 */
using System;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The shipped balance and strings as the game reads them, and the text rules of Utils.
    /// </summary>
    public class DataTests : IDisposable
    {
        public void Dispose()
        {
            EngineLoop.UnloadScene();
        }

        [Fact]
        public void BalanceGettersReadTheirRowsAndFallBackWhereDataIsMissing()
        {
            var balance = new GameObject("Balance").AddComponent<Balance>();

            // A missing key, or a missing document, returns the given default of 5.
            Assert.Equal(0.8f, balance.GetFloat("GameSettings", "key", "replay_fake_server_latency_min", "value", 5f));
            Assert.Equal(5f, balance.GetFloat("GameSettings", "key", "no_such_key", "value", 5f));
            Assert.Equal(5f, balance.GetFloat("NoSuchDoc", "key", "emotion_lifetime", "value", 5f));
            Assert.Equal(3, balance.rageMaxValue);
            Assert.True(balance.IsTutorialActive);

            // A level without a subrow takes the nearest lower level; a card without durations gives 0.
            Assert.Equal(3, balance.GetCardDuration((int)BattleItem.SHIELD, 7));
            Assert.Equal(4, balance.GetCardExtraDuration((int)BattleItem.SHIELD, 2));
            // An unknown card id falls back to Common rarity.
            Assert.Equal(0, balance.GetCardDuration((int)BattleItem.FIREBALL, 1));
            Assert.Equal(CardRarity.Mythical, balance.GetCardRarity((int)BattleItem.ARMOR));
            Assert.Equal(CardRarity.Common, balance.GetCardRarity(999));

            var android = balance.GetShopOffers("android");
            // Both platforms list the same number of offers, and the XPath Purchaser builds for an
            // offer must find a node in ShopOffers.
            Assert.Equal(balance.GetShopOffers("ios").Count, android.Count);
            Assert.NotNull(balance.Docs["ShopOffers"].SelectSingleNode(Purchaser.GetOfferXPath(android[0])));
        }

        [Fact]
        public void EveryBattleItemIsInSomeEnvironmentPool()
        {
            var balance = new GameObject("Balance").AddComponent<Balance>();
            // Each cards_pool value is split on ';'; the part of every entry before its first ','
            // is read as an item id.
            var pooled = balance.Docs["BattleEnvironments"].SelectNodes("row").Cast<XmlNode>()
                .SelectMany(row => row.GetStr("cards_pool").Split(';', StringSplitOptions.RemoveEmptyEntries))
                .Select(entry => (BattleItem)int.Parse(entry.Split(',')[0]))
                .ToHashSet();

            // Every enum value except UNDEFINED must appear in at least one environment's pool.
            foreach (BattleItem item in Enum.GetValues<BattleItem>().Where(i => i != BattleItem.UNDEFINED))
                Assert.Contains(item, pooled);
        }

        [Fact]
        public void TheCachedLanguagePicksTheTableAndLocalizatorsKeepTheirValues()
        {
            var cache = new GameObject("Cache").AddComponent<Cache>();
            var strings = new GameObject("LocalizedStrings").AddComponent<LocalizedStrings>();
            var label = new GameObject("QuestName", typeof(Text)).AddComponent<Localizator>();

            cache.Language = SystemLanguage.German;
            label.key = "quest_description_2";
            // Localize(3) fills the quest text's parameter with 3.
            label.Localize(3);
            Assert.Equal("Gewinne 3 Kämpfe", label.GetComponent<Text>().text);

            cache.Language = SystemLanguage.Russian;
            // Localize() with no arguments keeps the earlier parameter, so the Russian text still
            // shows 3.
            label.Localize();
            Assert.Equal("Победите в 3 боях", label.GetComponent<Text>().text);

            cache.Language = (SystemLanguage)0;
            // With this language value "on" still resolves to "On", while an unknown key comes
            // back as the key itself.
            Assert.Equal("On", strings.GetLocalizedString("on"));
            Assert.Equal("no_such_key", strings.GetLocalizedString("no_such_key"));
        }

        [Fact]
        public void EveryLanguageHasEveryEnglishKey()
        {
            var cache = new GameObject("Cache").AddComponent<Cache>();
            var strings = new GameObject("LocalizedStrings").AddComponent<LocalizedStrings>();
            var english = new XmlDocument();
            english.Load(System.IO.Path.Combine(LocalizedStrings.DataFolder, "English.xml"));

            foreach (var language in new[] { SystemLanguage.Russian, SystemLanguage.German })
            {
                cache.Language = language;
                foreach (XmlNode row in english.DocumentElement.SelectNodes("row"))
                    Assert.NotEqual(row.GetStr("key"), strings.GetLocalizedString(row.GetStr("key")));
            }
        }

        [Fact]
        public void TimeSpansUseTheirTwoLargestUnits()
        {
            // For 2 days, 5 hours and 30 minutes the key is days, with parameters 2 and 5; the
            // minutes are dropped.
            Assert.Equal("time_span_days", Utils.LocalizationKeyTimeSpan(new TimeSpan(2, 5, 30, 0)));
            Assert.Equal(new object[] { 2, 5 }, Utils.LocalizationParamTimeSpan(new TimeSpan(2, 5, 30, 0)));
            Assert.Equal("time_span_hours", Utils.LocalizationKeyTimeSpan(new TimeSpan(1, 0, 0)));
            Assert.Equal("time_span_minutes", Utils.LocalizationKeyTimeSpan(new TimeSpan(0, 59, 59)));
            // A negative span falls to the seconds key with a parameter of 0.
            Assert.Equal("time_span_seconds", Utils.LocalizationKeyTimeSpan(TimeSpan.FromSeconds(-3)));
            Assert.Equal(new object[] { 0 }, Utils.LocalizationParamTimeSpan(TimeSpan.FromSeconds(-3)));
        }

        [Fact]
        public void ValidateStringDropsWhatTheFontCannotShow()
        {
            // The newline, tab and no-break space become plain spaces, the emoji and the bell
            // character are removed, and the Cyrillic letters stay.
            Assert.Equal("Nice win, bro! 100% ок", Utils.ValidateString("Nice\nwin,\tbro! \U0001F600100%\u00A0ок\u0007"));
        }
    }
}
