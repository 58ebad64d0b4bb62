using System;
using UnityEngine;

/// <summary>
/// A fighter on the field: its Spine body, health, rage, buffs and HUDs.
/// </summary>
public class Person : MonoBehaviour
{
    /// <summary>
    /// Called for a Spine event of an animation, with the data given when the animation started.
    /// </summary>
    public delegate void AnimationEventDelegate(Person person, Spine.AnimationState state, Spine.Event e, object data);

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
    public RapidEffect rageAuraPermanent;
    public Sorter Sorter;

    public string Nickname { get; set; }
    public int Level { get; set; }
    public string AvatarURL { get; set; }
    public int Health { get; set; }
    public int MaxHealth { get; set; }
    public bool Killed { get; set; }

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

    public void CreateCompactHud()
    {
        throw new NotImplementedException();
    }

    public void CreateGlobalHud()
    {
        throw new NotImplementedException();
    }

    public void CreateBaloon()
    {
        throw new NotImplementedException();
    }

    public void CreateMessages()
    {
        throw new NotImplementedException();
    }

    public void UpdateSkin()
    {
        throw new NotImplementedException();
    }

    public Vector3 GetCenterPosition()
    {
        throw new NotImplementedException();
    }

    public Cell GetCellUnderBody()
    {
        throw new NotImplementedException();
    }

    public void Jump(Cell target)
    {
        throw new NotImplementedException();
    }

    public void OrientateToLeft()
    {
        throw new NotImplementedException();
    }

    public void OrientateToRight()
    {
        throw new NotImplementedException();
    }

    public void OrientateToOpponent()
    {
        throw new NotImplementedException();
    }

    public void Show()
    {
        throw new NotImplementedException();
    }

    public void Hide()
    {
        throw new NotImplementedException();
    }

    public void ChangeHealth(int delta)
    {
        throw new NotImplementedException();
    }

    public void SetRage(int rageProgress, Action onBarFilled = null)
    {
        throw new NotImplementedException();
    }

    public void SetRageCoeff(int rageCoeff)
    {
        throw new NotImplementedException();
    }

    public void PutEffectOver(RapidEffect effect)
    {
        throw new NotImplementedException();
    }

    public void PutEffectUnderneath(RapidEffect effect)
    {
        throw new NotImplementedException();
    }

    public bool HasBuff(BattleItem id)
    {
        throw new NotImplementedException();
    }

    public void AddBuff(BattleItem id, int duration, int power, Luck luck)
    {
        throw new NotImplementedException();
    }

    public void UpdateBuff(BattleItem id, int duration, int power, Luck luck)
    {
        throw new NotImplementedException();
    }

    public void RemoveBuff(BattleItem id)
    {
        throw new NotImplementedException();
    }

    public void RemoveAllBuffs()
    {
        throw new NotImplementedException();
    }

    public void DecreaseBuffsDurations()
    {
        throw new NotImplementedException();
    }

    public void ReturnPermanentBuffEffectsToPool()
    {
        throw new NotImplementedException();
    }

    public Spine.TrackEntry GetCurrentAnimationTrackEntry()
    {
        throw new NotImplementedException();
    }

    public Spine.TrackEntry PlayAnimation(string animationName, bool loop, int trackIndex, AnimationEventDelegate onEvent = null, object data = null)
    {
        throw new NotImplementedException();
    }

    public Spine.TrackEntry AddAnimation(string animationName, bool loop, AnimationEventDelegate onEvent = null)
    {
        throw new NotImplementedException();
    }

    public void ClearAnimationTrack(int trackIndex)
    {
        throw new NotImplementedException();
    }
}
