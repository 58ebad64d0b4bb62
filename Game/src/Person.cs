using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fighter on the field: its Spine body, health, rage, buffs and HUDs.
/// Health stays between 0 and MaxHealth. A buff's remaining steps count down at the end of each step and stop at
/// 0; only the server's deactivation (RemoveBuff) takes a buff off. A jump lands after jumpTime and then calls onDidJump.
/// </summary>
public class Person : MonoBehaviour
{
    /// <summary>
    /// Called for a Spine event of an animation, with the data given when the animation started.
    /// </summary>
    public delegate void AnimationEventDelegate(Person person, Spine.AnimationState state, Spine.Event e, object data);

    /// <summary>
    /// One buff on the person.
    /// </summary>
    class Buff
    {
        public int duration;
        public int power;
        public Luck luck;
    }

    public string token;
    public int? last_used_card_id;
    public int? skinId;
    public int faceId;
    public int hatId;
    public int moveRange;
    public int rage;
    public int rageCoeff;
    public bool landing;
    public Action<Person> onDidJump;
    [NonSerialized]
    public RapidEffect rageAuraPermanent;
    public Sorter Sorter;
    public GameObject body;
    public float jumpTime = 0.4f;
    public Vector3 centerOffset = new Vector3(0, 0.8f, 0);

    internal Cell attachedCell;

    readonly Dictionary<BattleItem, Buff> buffs = new Dictionary<BattleItem, Buff>();
    readonly List<KeyValuePair<RapidEffect, int>> effectsOver = new List<KeyValuePair<RapidEffect, int>>();
    Spine.AnimationState animationState;
    int lastTrackIndex = 1;
    string nickname;
    int health;
    int maxHealth;

    public string Nickname
    {
        get { return nickname; }
        set { nickname = value; RefreshHuds(); }
    }

    public int Level { get; set; }
    public string AvatarURL { get; set; }

    public int Health
    {
        get { return health; }
        set { health = value; RefreshHuds(); }
    }

    public int MaxHealth
    {
        get { return maxHealth; }
        set { maxHealth = value; RefreshHuds(); }
    }

    public bool Killed { get; set; }

    /// <summary>
    /// The Spine skin the body wears, from skin, face and hat.
    /// </summary>
    public string SkinName { get; private set; }

    public bool FacesLeft { get; private set; }

    public bool IsPlayer
    {
        get { return token == SingletonMonoBehaviour<Battle>.Instance.PlayerToken; }
    }

    public bool IsEnemy
    {
        get { return token == SingletonMonoBehaviour<Battle>.Instance.EnemyToken; }
    }

    public CompactHUD CompactHUD { get; private set; }
    public GlobalHUD GlobalHUD { get; private set; }
    public Baloon Baloon { get; private set; }
    public GameObject MessagesCentered { get; private set; }
    public GameObject MessagesOffsetted { get; private set; }

    void Awake()
    {
        if (Sorter == null)
        {
            Sorter = gameObject.AddComponent<Sorter>();
        }
        ChildParts.Ensure(this, ref body, "Body");
        AnimationState.SetAnimation(0, "Idle", true);
        AnimationState.SetAnimation(1, "Idle", true);
    }

    Spine.AnimationState AnimationState
    {
        get
        {
            if (animationState == null) animationState = new Spine.AnimationState();
            return animationState;
        }
    }

    /// <summary>
    /// The small HUD over the person on the field, under Battle's compactHUDS.
    /// </summary>
    public void CreateCompactHud()
    {
        // A person made from an inactive prefab object wakes when it joins the battle.
        if (!gameObject.activeSelf) gameObject.SetActive(true);
        name = IsPlayer ? "Person_Player" : "Person_Enemy";
        var battle = SingletonMonoBehaviour<Battle>.Instance;
        var go = new GameObject("CompactHUD_" + (IsPlayer ? "Player" : "Enemy"));
        go.transform.SetParent(battle != null && battle.compactHUDS != null ? battle.compactHUDS : transform, false);
        CompactHUD = go.AddComponent<CompactHUD>();
        RefreshHuds();
    }

    /// <summary>
    /// The screen HUD of the person, under the battle UI.
    /// </summary>
    public void CreateGlobalHud()
    {
        var ui = SingletonMonoBehaviour<BattleUI>.Instance;
        var go = new GameObject(IsPlayer ? "PlayerHUD" : "EnemyHUD");
        go.transform.SetParent(ui != null ? ui.transform : transform, false);
        GlobalHUD = go.AddComponent<GlobalHUD>();
        RefreshHuds();
    }

    public void CreateBaloon()
    {
        var go = new GameObject("Baloon_" + (IsPlayer ? "Player" : "Enemy"));
        go.transform.SetParent(transform, false);
        Baloon = go.AddComponent<Baloon>();
        Baloon.Hide();
    }

    public void CreateMessages()
    {
        MessagesCentered = new GameObject("MessagesCentered");
        MessagesCentered.transform.SetParent(transform, false);
        MessagesOffsetted = new GameObject("MessagesOffsetted");
        MessagesOffsetted.transform.SetParent(transform, false);
        MessagesOffsetted.transform.localPosition = new Vector3(0, 1.5f, 0);
    }

    public void UpdateSkin()
    {
        SkinName = string.Format("skin_{0}_face_{1}_hat_{2}", skinId ?? 1, faceId, hatId);
    }

    public Vector3 GetCenterPosition()
    {
        return transform.position + centerOffset;
    }

    /// <summary>
    /// The cell the person is attached to, else the cell whose place the body stands on; null in mid-jump or off the field.
    /// </summary>
    public Cell GetCellUnderBody()
    {
        if (attachedCell != null) return attachedCell;
        var battle = SingletonMonoBehaviour<Battle>.Instance;
        var field = battle != null && battle.field != null ? battle.field : FindObjectOfType<Field>();
        return field != null ? field.GetCellAt(transform.position) : null;
    }

    internal void DetachFromCell()
    {
        if (attachedCell != null) attachedCell.DetachPerson(this);
        attachedCell = null;
    }

    /// <summary>
    /// Leaves the current cell, flies to target for jumpTime, lands on it and then calls onDidJump.
    /// </summary>
    public void Jump(Cell target)
    {
        DetachFromCell();
        landing = true;
        StartCoroutine(Jumping(target));
    }

    IEnumerator Jumping(Cell target)
    {
        var from = transform.position;
        var to = target.transform.position;
        for (float t = 0; t < jumpTime; t += Time.deltaTime)
        {
            transform.position = Vector3.Lerp(from, to, t / jumpTime);
            yield return null;
        }
        target.AttachPerson(this);
        Sorter.SetOrder(100 - target.y * 10);
        landing = false;
        if (onDidJump != null) onDidJump(this);
    }

    public void OrientateToLeft()
    {
        Orientate(true);
    }

    public void OrientateToRight()
    {
        Orientate(false);
    }

    public void OrientateToOpponent()
    {
        var battle = SingletonMonoBehaviour<Battle>.Instance;
        var opponent = IsPlayer ? battle.GetEnemy() : battle.GetPlayer();
        if (opponent != null && opponent.transform.position.x != transform.position.x)
        {
            Orientate(opponent.transform.position.x < transform.position.x);
        }
    }

    void Orientate(bool left)
    {
        FacesLeft = left;
        body.transform.localScale = new Vector3(left ? -1 : 1, 1, 1);
    }

    public void Show()
    {
        body.SetActive(true);
        if (CompactHUD != null) CompactHUD.gameObject.SetActive(!Killed);
    }

    public void Hide()
    {
        body.SetActive(false);
        if (CompactHUD != null) CompactHUD.gameObject.SetActive(false);
    }

    public void ChangeHealth(int delta)
    {
        Health = Math.Max(0, Math.Min(health + delta, maxHealth));
    }

    /// <summary>
    /// Sets the rage bar; onBarFilled is called when this fills the bar (reaches Balance.rageMaxValue from below).
    /// </summary>
    public void SetRage(int rageProgress, Action onBarFilled = null)
    {
        int max = SingletonMonoBehaviour<Balance>.Instance.rageMaxValue;
        bool filled = rage < max && rageProgress >= max;
        rage = rageProgress;
        if (GlobalHUD != null) GlobalHUD.rageProgress.SetProgress(rage, max);
        if (filled && onBarFilled != null) onBarFilled();
    }

    public void SetRageCoeff(int rageCoeff)
    {
        this.rageCoeff = rageCoeff;
        if (GlobalHUD != null) GlobalHUD.rageProgress.SetRageMultiplierText(rageCoeff);
    }

    public void PutEffectOver(RapidEffect effect)
    {
        effect.Sorter.SetOrder(Sorter.GetCurrentOrder() + 1);
        effectsOver.RemoveAll(pair => !pair.Key.IsPlaying(pair.Value));
        effectsOver.Add(new KeyValuePair<RapidEffect, int>(effect, effect.PlayCount));
    }

    public void PutEffectUnderneath(RapidEffect effect)
    {
        effect.Sorter.SetOrder(Sorter.GetCurrentOrder() - 1);
    }

    public bool HasBuff(BattleItem id)
    {
        return buffs.ContainsKey(id);
    }

    public void AddBuff(BattleItem id, int duration, int power, Luck luck)
    {
        buffs[id] = new Buff { duration = duration, power = power, luck = luck };
        if (CompactHUD != null) CompactHUD.AddBuffIcon(id, duration, power, luck);
        if (GlobalHUD != null) GlobalHUD.AddBuffIcon(id, duration, power, luck);
    }

    public void UpdateBuff(BattleItem id, int duration, int power, Luck luck)
    {
        if (!buffs.ContainsKey(id))
        {
            AddBuff(id, duration, power, luck);
            return;
        }
        var buff = buffs[id];
        buff.duration = duration;
        buff.power = power;
        buff.luck = luck;
        RefreshBuffIcon(id, buff);
    }

    public void RemoveBuff(BattleItem id)
    {
        buffs.Remove(id);
        if (CompactHUD != null) CompactHUD.RemoveBuffIcon(id);
        if (GlobalHUD != null) GlobalHUD.RemoveBuffIcon(id);
    }

    public void RemoveAllBuffs()
    {
        foreach (var id in new List<BattleItem>(buffs.Keys)) RemoveBuff(id);
    }

    /// <summary>
    /// The remaining steps of every buff go down by one, to 0 at least.
    /// </summary>
    public void DecreaseBuffsDurations()
    {
        foreach (var pair in buffs)
        {
            if (pair.Value.duration > 0) pair.Value.duration--;
            RefreshBuffIcon(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// The remaining steps of a buff, or -1 when the person has none.
    /// </summary>
    public int GetBuffDuration(BattleItem id)
    {
        return buffs.ContainsKey(id) ? buffs[id].duration : -1;
    }

    /// <summary>
    /// Gives back the effects put over the person that are still playing for it.
    /// </summary>
    public void ReturnPermanentBuffEffectsToPool()
    {
        foreach (var pair in effectsOver)
        {
            if (pair.Key.IsPlaying(pair.Value)) pair.Key.ReturnToPool();
        }
        effectsOver.Clear();
    }

    /// <summary>
    /// What track 1 (the actions' track) plays, or the base track's idle when track 1 is empty.
    /// </summary>
    public Spine.TrackEntry GetCurrentAnimationTrackEntry()
    {
        return AnimationState.GetCurrent(1) ?? AnimationState.GetCurrent(0);
    }

    public Spine.TrackEntry PlayAnimation(string animationName, bool loop, int trackIndex, AnimationEventDelegate onEvent = null, object data = null)
    {
        lastTrackIndex = trackIndex;
        return Follow(AnimationState.SetAnimation(trackIndex, animationName, loop), onEvent, data);
    }

    /// <summary>
    /// Queues the animation after the last one played (on the track PlayAnimation last used).
    /// </summary>
    public Spine.TrackEntry AddAnimation(string animationName, bool loop, AnimationEventDelegate onEvent = null)
    {
        return Follow(AnimationState.AddAnimation(lastTrackIndex, animationName, loop, 0f), onEvent, null);
    }

    public void ClearAnimationTrack(int trackIndex)
    {
        AnimationState.ClearTrack(trackIndex);
    }

    Spine.TrackEntry Follow(Spine.TrackEntry entry, AnimationEventDelegate onEvent, object data)
    {
        if (onEvent != null)
        {
            entry.Event += (state, trackIndex, e) => onEvent(this, state, e, data);
        }
        return entry;
    }

    void RefreshBuffIcon(BattleItem id, Buff buff)
    {
        foreach (var icon in new[] { CompactHUD != null ? CompactHUD.GetBuffIcon(id) : null, GlobalHUD != null ? GlobalHUD.GetBuffIcon(id) : null })
        {
            if (icon != null) icon.SetParameters(buff.duration, buff.power, id, buff.luck);
        }
    }

    void RefreshHuds()
    {
        if (CompactHUD != null) CompactHUD.SetHealth(health, maxHealth);
        if (GlobalHUD != null) GlobalHUD.SetPerson(nickname, health, maxHealth);
    }
}
