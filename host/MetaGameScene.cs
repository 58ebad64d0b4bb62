// The start: the set-up of the MetaGame scene, building what the scene would hold: the pages under the
// horizontal scroll, the menu and the windows that the meta game opens.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static class MetaGameScene
    {
        public static void Setup()
        {
            var canvas = new GameObject("Canvas", typeof(Canvas));
            Placeholders.Create<MetaGameUI>("MetaGameUI", canvas.transform).gameObject.SetActive(true);
            foreach (var window in new[] { typeof(SettingsWindow), typeof(SendReportWindow), typeof(RateGameWindow), typeof(SyncSocialWindow), typeof(SpecialOfferWindow), typeof(ShareReplayWindow) })
                Placeholders.Create(window, window.Name, canvas.transform);
            canvas.GetComponentsInChildren<SpecialOfferWindow>(true)[0].salesDuration.key = "sale_time_left";

            var pages = Placeholders.Create<Pages>("Pages", canvas.transform);
            // The clan page is page 3, where a friendly battle request rolls the feed.
            pages.pageConfigs = new List<Pages.PageConfig> { Page<ShopPage>(), Page<CardsPage>(), Page<MapPage>(), Page<ClanPage>() };
            pages.gameObject.SetActive(true);
            pages.CreatePages();
            MetaScreens.Setup(canvas.transform);
        }

        static Pages.PageConfig Page<T>() where T : Component
        {
            var prefab = Placeholders.Prefab<T>(typeof(T).Name);
            prefab.gameObject.AddComponent<RectTransform>();
            return new Pages.PageConfig { name = typeof(T).Name, prefab = prefab.gameObject };
        }
    }
}
