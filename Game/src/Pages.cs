/*
 * Spawns the configured page prefabs into the horizontal scroll's feed, registers their scrolls
 * and IPage components, and switches those scrolls on and off as a group. CreatePages must run
 * before GetPage finds anything, because allPages is filled only there. It also hooks the clan
 * chat tab's friendly battle events: a request start calls GotoPage(3) on the horizontal scroll
 * and disables it when that roll ends, and a request end re-enables it. The horizontal scroll and
 * every page scroll with the component get their camera from one callback that returns ownCamera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Pages : SingletonMonoBehaviour<Pages> {
    [Serializable]
    public class PageConfig {
        public string           name;
        public GameObject       prefab;
    }

    //  Members

    public List<PageConfig>         pageConfigs;
    /// <summary>
    /// Scrolls found on spawned pages; Enable/DisableScroll loop over this list, and OnDestroy
    /// destroys each entry's GameObject.
    /// </summary>
    public List<MyFuckingScroll>    allPagesScrolls;
    /// <summary>
    /// Same page scrolls plus mfScroll, which CreatePages appends last.
    /// </summary>
    public List<MyFuckingScroll>    allScrolls;

    public Canvas                   canvas;
    public Camera                   ownCamera;
    public List<IPage>              AllPages            { get { return allPages; } }
    public MyFuckingScroll          mfScroll;
    public CanvasScaler             canvasScaler;

    public RectTransform            center;

    List<IPage>                     allPages            = new List<IPage>();

    /// <summary>
    /// Returns the first registered page of type T, or null when none matches or CreatePages has
    /// not run yet.
    /// </summary>
    public T                        GetPage<T>() where T : MonoBehaviour, IPage {
        return allPages.Find(i => i is T) as T;
    }

    /// <summary>
    /// Each scroll is stopped before it is re-enabled, so no motion left from before carries over;
    /// null entries are skipped. mfScroll is not in allPagesScrolls, so it changes only when
    /// includingHorizontal is true.
    /// </summary>
    public void EnableScroll(bool includingHorizontal) {
        for (int i = 0; i < allPagesScrolls.Count; ++i) {
            if (allPagesScrolls[i] != null) {
                allPagesScrolls[i].Stop();
                allPagesScrolls[i].enabled = true;
            }
        }
        if (includingHorizontal) {
            mfScroll.Stop();
            mfScroll.enabled = true;
        }
    }

    public void DisableScroll(bool includingHorizontal = false) {
        for (int i = 0; i < allPagesScrolls.Count; ++i) {
            if (allPagesScrolls[i] != null) {
                allPagesScrolls[i].Stop();
                allPagesScrolls[i].enabled = false;
            }
        }
        if (includingHorizontal) {
            mfScroll.Stop();
            mfScroll.enabled = false;
        }
    }

    public void CreatePages() {
        foreach (PageConfig pc in pageConfigs) {
            GameObject spawned = Instantiate(pc.prefab);
            // worldPositionStays is false, so the prefab keeps its own local layout inside the
            // feed.
            spawned.transform.SetParent(mfScroll.feedRt, false);
            spawned.name = pc.prefab.name;

            var scroll = spawned.GetComponent<MyFuckingScroll>();
            // The camera is handed over as a callback rather than set directly.
            if (scroll != null) {       // for not use Type in CreatePages() we use func
                allPagesScrolls.Add(scroll);
                allScrolls.Add(scroll);
                scroll.getCorrespondedCamera += GetCorrespondedCamera;
            }

            var page = spawned.GetComponent<IPage>();
            if (page != null) {
                allPages.Add(page);
            }

            // The cast assumes every page prefab root is a RectTransform; the anchors pin each
            // page to the feed's top-left corner.
            RectTransform sprt = spawned.transform as RectTransform;
            sprt.anchorMin = new Vector2(0, 1);
            sprt.anchorMax = new Vector2(0, 1);
        }

		// Needs a ClanPage among the prefabs and a ChatTab on it, since GetPage returns null
		// otherwise.
		GetPage<ClanPage>().GetTab<ChatTab>().OnFriendlyBattleRequestStarted += DisableHorizontalScroll;
		GetPage<ClanPage>().GetTab<ChatTab>().OnFriendlyBattleRequestEnded += EnableHorizontalScroll;

        // Pages are initialised in a second pass, after every prefab has been spawned and
        // registered.
        foreach (IPage page in allPages) {
            page.Init();
            Transform scalltr = page.GetScalableBack();
            Utils.ScaleForActualAspectRatio(canvasScaler, ownCamera, scalltr);
        }

        allScrolls.Add(mfScroll);
    }

    void DisableHorizontalScroll() {
        Instance.mfScroll.GotoPage(3);
        // Disabling waits for onRolled so the roll to page 3 can finish first; DisableHorScroll
        // then unsubscribes itself, so it runs once per request.
        mfScroll.onRolled += DisableHorScroll;
    }
    void DisableHorScroll() {
        mfScroll.Stop();
        mfScroll.enabled = false;
        mfScroll.onRolled -= DisableHorScroll;
    }

	/// <summary>
	/// Re-enabling needs no wait for a roll; a disable still waiting for its roll is dropped.
	/// </summary>
	void EnableHorizontalScroll() {
		mfScroll.onRolled -= DisableHorScroll;
		Instance.mfScroll.enabled = true;
	}

    Camera GetCorrespondedCamera() {
        return ownCamera;
    }

	protected override void Awake() {
        base.Awake();
        WindowManager.Instance.onWindowOpened += OnWindowOpened;
        WindowManager.Instance.onWindowClosed += OnWindowClosed;
        // mfScroll is not created by CreatePages, so it gets its camera callback here.
        mfScroll.getCorrespondedCamera += GetCorrespondedCamera;
	}

	protected override void OnDestroy() {
        // WindowManager may already be gone during teardown, so unsubscribing is skipped then.
        if (WindowManager.DoesInstanceExist()) {
            WindowManager.Instance.onWindowOpened -= OnWindowOpened;
            WindowManager.Instance.onWindowClosed -= OnWindowClosed;
        }
		// Guards against a missing ClanPage or ChatTab, such as when CreatePages never ran.
		if (GetPage<ClanPage>() != null && GetPage<ClanPage>().GetTab<ChatTab>() != null) {
			GetPage<ClanPage>().GetTab<ChatTab>().OnFriendlyBattleRequestStarted -= DisableHorizontalScroll;
			GetPage<ClanPage>().GetTab<ChatTab>().OnFriendlyBattleRequestEnded -= EnableHorizontalScroll;
		}

        foreach (var scroll in allPagesScrolls) {
            Destroy(scroll.gameObject);
        }

        mfScroll        = null;
        pageConfigs     = null;
        allPagesScrolls = null;
        allScrolls      = null;
        allPages        = null;

        base.OnDestroy();
	}
    
    void OnWindowOpened(Window window) {

    }

    void OnWindowClosed(Window window) {

        List<Window> allWins = WindowManager.Instance.GetOpenedWindows();

        Window touchLog = allWins.Find(w => w.windowName == "TouchLog");
        if (touchLog != null) {
            allWins.Remove(touchLog);
        }

    }
}
