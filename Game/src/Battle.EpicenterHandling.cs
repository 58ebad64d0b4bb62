/*
 * Plays the on-screen and audio presentation of one battle influence at its epicenter, and passes
 * the influence's JSON targets to HandleTarget or HandleTargets at the right moment.
 * OnInfluenceEpicenter first shows mirror icons when the influence's step is flagged in
 * influenceSteps, then branches on the item id and, for many items, on the battle step. Most
 * branches take a bullet or effect from a pool and defer target handling to the bullet's
 * onRichTarget handler or to a named effect event such as DamageMoment, ShotMoment or
 * BecomeHealed. Other branches handle targets at once, or hand the whole epicenter to a coroutine
 * or helper method. The epicenter object is passed as the data of bullets and effects and cast
 * back inside their callbacks. An item or step that no branch matches gets only the mirror-icon
 * step.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Audio.Module.UI;
using Audio.Services;
using Audio.Module;
using Audio;
using AnimEvents;
using Random = System.Random;
using BattleInfo = BattleServerAPI.BattleInfo;
using PvpResult = BattleServerAPI.PvpResult;
using PvpResultData = BattleServerAPI.PvpResultData;
using KnightRandomPick = BattleServerAPI.KnightRandomPick;
using Booster = BattleServerAPI.Booster;
using UserInfo = BattleServerAPI.UserInfo;
using CellObject = CellObject.CellObject;
using CellMode = CellObject.CellObject.CellMode;

public partial class Battle : SingletonMonoBehaviour<Battle>
{
	#region Events
	#region Handling

	/// <summary>
	/// Each branch ends with its own return, so at most one item's presentation runs per call. For
	/// items that branch on step, an unmatched step leaves the chain with nothing shown beyond the
	/// mirror icons.
	/// </summary>
	private void OnInfluenceEpicenter(Battle.InfluenceEpicenter influenceEpicenter)
	{
		// ContainsKey guards the indexer, which would throw KeyNotFoundException for a step
		// missing from influenceSteps. Mirror icons appear only when the step is present and
		// mapped to true, and this check runs before the item dispatch for every item.
		if (influenceSteps.ContainsKey(influenceEpicenter.influence.step) && influenceSteps[influenceEpicenter.influence.step])
		{
			SetMirrorsIcon(influenceEpicenter);
		}
		if (influenceEpicenter.influence.id == BattleItem.FIREBALL)
		{
			// orthographicSize is half the camera's view height, so multiplying it by aspect gives
			// half the view width. For example, size 5 and aspect 1.78 give x ≈ 8.9.
			float x = this.camera.orthographicSize * this.camera.aspect;
			// The fireball starts beside the camera: to the left when the player cast it, to the
			// right for the enemy. It also starts 1.2 view half-heights up, which is above the top
			// edge; with size 5 that is 6 units. Vector3 with two arguments leaves z at 0, so the
			// start keeps the camera's z.
			Vector3 from = this.camera.transform.position + new Vector3((influenceEpicenter.influence.token == this.playerToken) ? -x : x, this.camera.orthographicSize * 1.2f);
			Vector3 position = influenceEpicenter.cell.transform.position;
			// Unlike most bullets here, the fireball is parented under columnsTransform and aims
			// at the epicenter cell, not at a person.
			Bullet bullet = this.bulletPool.GetBullet("Fireball", from, position, influenceEpicenter, this.field.columnsTransform);
			this.RegisterBullet(bullet, delegate
			{
				SingletonMonoBehaviour<AudioService>.Instance.Play("fireball_hit");
			});
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.METEOR)
		{
			// The meteor presentation, including any target handling, is left entirely to Meteor.
			this.Meteor(influenceEpicenter);
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.TICKING_BOMB)
		{
			// The big explosion sits over the influence's own person, and all targets are handled
			// at once, with no bullet or effect event delaying them.
			if (influenceEpicenter.influence.step == BattleStep.APPLY_DEBUFF_EFFECTS)
			{
				RapidEffect effect = this.battleEffectPool.GetEffect("TimeBomb_Big", influenceEpicenter.influence.person.GetCenterPosition(), this.field.otherObjectsTransform);
				Debug.Log("TimeBomb_Big");
				influenceEpicenter.influence.person.PutEffectOver(effect);
				SingletonMonoBehaviour<AudioService>.Instance.Play("time_bomb_explotion");
				this.HandleTargets(influenceEpicenter.jTargets, influenceEpicenter);
				return;
			}
			else if (influenceEpicenter.influence.step == BattleStep.ACTIVATE_DEBUFF_CELL)
			{
				// Each target is handled one of two ways. A target that carries health_changes
				// explodes on the cell right away. Any other target launches a bomb bullet from
				// the influence owner's person to the cell.
				using (IEnumerator<JToken> enumerator = influenceEpicenter.jTargets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						JObject jTarget = (JObject)enumerator.Current;
						{
							// A non-null health_changes entry marks a target whose health changes
							// now. Only that single target goes to HandleTarget here.
							if (jTarget["health_changes"] != null)
							{
								Debug.Log("TimeBomb_Small");
								RapidEffect effect = this.battleEffectPool.GetEffect("TimeBomb_Small", influenceEpicenter.cell.transform.position, this.field.otherObjectsTransform);
								influenceEpicenter.influence.person.PutEffectOver(effect);
								SingletonMonoBehaviour<AudioService>.Instance.Play("time_bomb_explotion");
								this.HandleTarget(jTarget, influenceEpicenter);
							}
							else
							{
								// The start point comes from persons looked up by the influence
								// token, not from influence.person. That token must be a key in
								// persons, or the indexer throws.
								Bullet bullet = this.bulletPool.GetBullet("BombBullet", this.persons[influenceEpicenter.influence.token].GetCenterPosition(), influenceEpicenter.cell.transform.position, influenceEpicenter, null);
								SingletonMonoBehaviour<AudioService>.Instance.Play("ticking_bomb_added");
								// += adds to any handler already on the bullet instead of
								// replacing it. The cast assumes the bullet hands back the
								// epicenter given to GetBullet. Each bullet launched in this loop
								// has a handler that walks all of epicenter.jTargets, not only the
								// target that launched it.
								bullet.onRichTarget += delegate(object bulletData)
								{
									Battle.InfluenceEpicenter epicenter = (Battle.InfluenceEpicenter)bulletData;
									foreach (JObject jBombTarget in epicenter.jTargets)
									{
										this.HandleTarget(jBombTarget, epicenter);
									}
									SingletonMonoBehaviour<AudioService>.Instance.Play("ticking_bomb_land");
								};
							}
						}
					}
					return;
				}
			}
		}
		else if (influenceEpicenter.influence.id == BattleItem.VULNERABILITY)
		{
			// The curse bullet flies from the owner's person to the epicenter cell. The sound
			// callback is registered first, and the visual handler is added after it.
			Bullet bullet = this.bulletPool.GetBullet("Curse", this.persons[influenceEpicenter.influence.token].GetCenterPosition(), influenceEpicenter.cell.transform.position, influenceEpicenter, null);
			this.RegisterBullet(bullet, delegate
			{
				SingletonMonoBehaviour<AudioService>.Instance.Play("vulnerability_targeted");
			});
			// Each target gets its own UseVulnerability overlay, but no HandleTarget call happens
			// in this branch.
			bullet.onRichTarget += delegate(object bulletData)
			{
				Battle.InfluenceEpicenter epicenter = (Battle.InfluenceEpicenter)bulletData;
				foreach (JObject jTarget in epicenter.jTargets)
				{
					string token = jTarget["token"].Value<string>();
					RapidEffect effect = this.battleEffectPool.GetEffect("UseVulnerability", this.persons[token].GetCenterPosition(), this.field.otherObjectsTransform);
					this.persons[token].PutEffectOver(effect);
				}
			};
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.EVIL_EYE)
		{
			if (influenceEpicenter.influence.step == BattleStep.ACTIVATE_EVIL_EYE_CELL)
			{
				// Only the activation step launches the flying eye. The later APPLY_EVIL_EYE_CELL
				// step resolves the hit.
				Bullet bullet = this.bulletPool.GetBullet("EvilEyeBullet", this.persons[influenceEpicenter.influence.token].GetCenterPosition(), influenceEpicenter.cell.transform.position, influenceEpicenter, null);
				this.RegisterBullet(bullet, delegate
				{
					SingletonMonoBehaviour<AudioService>.Instance.Stop("evil_eye_flying");
					SingletonMonoBehaviour<AudioService>.Instance.Play("evil_eye");
				});
				bullet.onRichTarget += delegate(object bulletData)
				{
					Battle.InfluenceEpicenter epicenter = (Battle.InfluenceEpicenter)bulletData;
					foreach (JObject jTarget in epicenter.jTargets)
					{
						string token = jTarget["token"].Value<string>();
						RapidEffect effect = this.battleEffectPool.GetEffect("ApplyEvilEye", this.persons[token].GetCenterPosition(), this.field.otherObjectsTransform);
						this.persons[token].PutEffectOver(effect);
					}
				};
				// The flying loop starts after registration. The registered callback stops
				// evil_eye_flying and plays evil_eye, so the two sounds do not overlap.
				SingletonMonoBehaviour<AudioService>.Instance.Play("evil_eye_flying");
				return;
			}
			else if (influenceEpicenter.influence.step == BattleStep.APPLY_EVIL_EYE_CELL)
			{
				// For each target, a reaction effect spawns at the person's center and the target
				// is handled. The item on the epicenter cell is then removed. The reaction effect
				// is not attached with PutEffectOver, so it stays where it spawned.
				using (IEnumerator<JToken> enumerator = influenceEpicenter.jTargets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						JObject jTarget = (JObject)enumerator.Current;
						{
							string token = jTarget["token"].Value<string>();
							this.battleEffectPool.GetEffect("CurseReactionOnHit", this.persons[token].GetCenterPosition(), this.field.otherObjectsTransform);
							this.HandleTarget(jTarget, influenceEpicenter);
							// A missing attached item is logged as an error, while the target has
							// already been handled above.
							if (influenceEpicenter.cell.AttachedItem != null)
							{
								this.battleEffectPool.GetEffect("UseItem", influenceEpicenter.cell.transform.position, this.field.otherObjectsTransform);
								UnityEngine.Object.Destroy(influenceEpicenter.cell.AttachedItem.gameObject);
							}
							else
							{
								Debug.LogError("APPLY_EVIL_EYE_CELL on no cell");
							}
						}
					}
				}
				return;
			}
		}
		else if (influenceEpicenter.influence.id == BattleItem.CURSE_OF_THORNS)
		{
			if (influenceEpicenter.influence.step == BattleStep.ACTIVATE_CURSE_CELL)
			{
				// The skull flies from the caster to the first person attached to the epicenter
				// cell. GetAttachedPerson(0) needs at least one attached person.
				Vector3 from = this.persons[influenceEpicenter.influence.token].GetCenterPosition();
				Vector3 to = influenceEpicenter.cell.GetAttachedPerson(0).GetCenterPosition();
				Bullet bullet = this.bulletPool.GetBullet("CurseSkull", from, to, influenceEpicenter, null);
				Vector3 lookAt = to;
				lookAt.z = bullet.transform.position.z;
				// Setting the look-at point's z to the bullet's own z keeps the target in the
				// bullet's plane. LookAt then turns only within the 2D field instead of tilting
				// toward or away from the camera. The same step appears for every oriented bullet
				// and effect below.
				bullet.transform.LookAt(lookAt, Vector3.up);
				this.RegisterBullet(bullet, delegate
				{
					SingletonMonoBehaviour<AudioService>.Instance.Play("curse_of_thorns_targeted");
				});
				bullet.onRichTarget += delegate(object bulletData)
				{
					Battle.InfluenceEpicenter epicenter = (Battle.InfluenceEpicenter)bulletData;
					foreach (JObject jTarget in epicenter.jTargets)
					{
						string token = jTarget["token"].Value<string>();
						RapidEffect effect = this.battleEffectPool.GetEffect("SpikeCurse", this.persons[token].GetCenterPosition(), this.field.otherObjectsTransform);
						this.persons[token].PutEffectOver(effect);
					}
				};
				// The cast sound plays once at activation. The targeted sound comes from the
				// callback registered above.
				SingletonMonoBehaviour<AudioService>.Instance.Play("curse_of_thorns");
				return;
			}
			else if (influenceEpicenter.influence.step == BattleStep.APPLY_CURSE_CELL)
			{
				// jTarget stays a JToken here, since it is only indexed for its token and passed
				// as effect data. The FollowSpecEvent callbacks cast it back to JObject.
				using (IEnumerator<JToken> enumerator = influenceEpicenter.jTargets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						JToken jTarget = enumerator.Current;
						{
							string targetToken = jTarget["token"].Value<string>();
							// There are three cases. An empty cell takes the curse reaction
							// directly. A cell holding an item that is not the target's own card
							// also takes it: the target is the player and the item is not a player
							// card, or the target is the enemy and the item is not an enemy card.
							// Every other combination only logs an error and handles nothing.
							if (influenceEpicenter.cell.AttachedItem == null)
							{
								RapidEffect effect = this.battleEffectPool.GetEffect("SpikeCurseReaction", influenceEpicenter.cell.transform.position, this.field.otherObjectsTransform);
								// Damage is deferred to the effect's DamageMoment event. The
								// jTarget passed in comes back as data, while the epicenter is
								// taken from the enclosing method.
								effect.FollowSpecEvent("DamageMoment", jTarget, delegate(RapidEffect re, object data)
								{
									this.HandleTarget((JObject)data, influenceEpicenter);
								});
								SingletonMonoBehaviour<AudioService>.Instance.Play("curse_of_thorns_hit");
							}
							else if (((this.GetPlayer().token == targetToken) && !this.menu.IsPlayerCard(influenceEpicenter.cell.AttachedItem.Id)) || ((this.GetEnemy().token == targetToken) && !this.menu.IsEnemyCard(influenceEpicenter.cell.AttachedItem.Id)))
							{
								// Items listed in mythicItems stay on the cell, but the curse
								// reaction and its damage still play.
								if (!this.mythicItems.Contains(influenceEpicenter.cell.AttachedItem.Id))
								{
									this.battleEffectPool.GetEffect("UseItem", influenceEpicenter.cell.transform.position, this.field.otherObjectsTransform);
									UnityEngine.Object.Destroy(influenceEpicenter.cell.AttachedItem.gameObject);
								}
								RapidEffect effect = this.battleEffectPool.GetEffect("SpikeCurseReaction", influenceEpicenter.cell.transform.position, this.field.otherObjectsTransform);
								effect.FollowSpecEvent("DamageMoment", jTarget, delegate(RapidEffect re, object data)
								{
									this.HandleTarget((JObject)data, influenceEpicenter);
								});
								SingletonMonoBehaviour<AudioService>.Instance.Play("curse_of_thorns_hit");
							}
							else
							{
								Debug.LogError("APPLY_CURSE_CELL wrong use");
							}
						}
					}
				}
				return;
			}
		}
		else if (influenceEpicenter.influence.id == BattleItem.BAT)
		{
			if (influenceEpicenter.influence.step == BattleStep.ACTIVATE_AND_APPLY_WEAPON_CELL)
			{
				// The bat flies from the influence owner to the first person attached to the
				// epicenter cell. The registered callback plays the bite sound.
				Vector3 from = this.persons[influenceEpicenter.influence.token].GetCenterPosition();
				Vector3 to = influenceEpicenter.cell.GetAttachedPerson(0).GetCenterPosition();
				Bullet bullet = this.bulletPool.GetBullet("BatFlying", from, to, influenceEpicenter, null);
				Vector3 lookAt = to;
				lookAt.z = bullet.transform.position.z;
				bullet.transform.LookAt(lookAt, Vector3.up);
				this.RegisterBullet(bullet, delegate
				{
					SingletonMonoBehaviour<AudioService>.Instance.Play("bat_bite");
				});
				SingletonMonoBehaviour<AudioService>.Instance.Play("bat_flying");
				return;
			}
			else if (influenceEpicenter.influence.step == BattleStep.WEAPON_HEAL)
			{
				// For the heal step, the bat starts at the other side's person and flies back to
				// the influence token's person. If the influence token is the player's, the flight
				// starts at the enemy.
				Vector3 from = Vector3.zero;
				if (influenceEpicenter.influence.token == this.PlayerToken)
				{
					from = this.persons[this.EnemyToken].GetCenterPosition();
				}
				else
				{
					from = this.persons[this.PlayerToken].GetCenterPosition();
				}
				Vector3 to = this.persons[influenceEpicenter.influence.token].GetCenterPosition();
				Bullet bullet = this.bulletPool.GetBullet("BatFlying", from, to, influenceEpicenter, null);
				Vector3 lookAt = to;
				lookAt.z = bullet.transform.position.z;
				bullet.transform.LookAt(lookAt, Vector3.up);
				this.RegisterBullet(bullet, delegate
				{
					SingletonMonoBehaviour<AudioService>.Instance.Play("bat_heal");
				});
				SingletonMonoBehaviour<AudioService>.Instance.Play("bat_flying");
				return;
			}
		}
		else if (influenceEpicenter.influence.id == BattleItem.EXPLOSION)
		{
			// The method returns as soon as the coroutine starts, and the carpet bombing runs over
			// later frames. DISPELL, BLIZZARD, WILD_HERD, FIREWALL and the STOMP branches work the
			// same way.
			base.StartCoroutine(this.CarpetBombing(influenceEpicenter));
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.DISPELL)
		{
			base.StartCoroutine(this.Dispell(influenceEpicenter));
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.BLIZZARD)
		{
			base.StartCoroutine(this.BlizzardBombing(influenceEpicenter));
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.REFLECTION)
		{
			// Overlays are placed on every target first, and then all targets are handled together
			// with no delay. SHIELD, PHEONIX, MIGHT, HORSESHOE_LUCK, ARMOR and HASTE follow the
			// same pattern with their own effect names.
			foreach (JObject jTarget in influenceEpicenter.jTargets)
			{
				string token = jTarget["token"].Value<string>();
				RapidEffect effect = this.battleEffectPool.GetEffect("UseReflection", this.persons[token].GetCenterPosition(), this.field.otherObjectsTransform);
				this.persons[token].PutEffectOver(effect);
			}
			this.HandleTargets(influenceEpicenter.jTargets, influenceEpicenter);
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.STORM)
		{
			this.LightingAttack(influenceEpicenter);
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.DRAGON_BREATH)
		{
			this.DragonBreath(influenceEpicenter);
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.WILD_HERD)
		{
			base.StartCoroutine(this.WildHerd(influenceEpicenter));
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.SHIELD)
		{
			foreach (JObject jTarget in influenceEpicenter.jTargets)
			{
				string token = jTarget["token"].Value<string>();
				RapidEffect effect = this.battleEffectPool.GetEffect("UseShieldWithRunes", this.persons[token].GetCenterPosition(), this.field.otherObjectsTransform);
				this.persons[token].PutEffectOver(effect);
			}
			this.HandleTargets(influenceEpicenter.jTargets, influenceEpicenter);
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.PHEONIX)
		{
			SingletonMonoBehaviour<AudioService>.Instance.Play("phoenix");
			foreach (JObject jTarget in influenceEpicenter.jTargets)
			{
				string token = jTarget["token"].Value<string>();
				RapidEffect effect = this.battleEffectPool.GetEffect("Phoenix_ontake", this.persons[token].GetCenterPosition(), this.field.otherObjectsTransform);
				this.persons[token].PutEffectOver(effect);
			}
			this.HandleTargets(influenceEpicenter.jTargets, influenceEpicenter);
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.STOMP)
		{
			// Reference equality with the influence's own personCell picks the damage coroutine.
			// Any other epicenter cell runs the plain Stomp coroutine.
			if (influenceEpicenter.cell == influenceEpicenter.influence.personCell)
			{
				base.StartCoroutine(this.StompDamage(influenceEpicenter));
				return;
			}
			base.StartCoroutine(this.Stomp(influenceEpicenter));
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.HEAL)
		{
			// Healing is not applied straight away. Each target's HandleTarget waits for its own
			// effect's BecomeHealed event, with the JObject target passed back as data.
			foreach (JObject jTarget in influenceEpicenter.jTargets)
			{
				string token = jTarget["token"].Value<string>();
				RapidEffect effect = this.battleEffectPool.GetEffect("Healing", this.persons[token].GetCenterPosition(), this.field.otherObjectsTransform);
				this.persons[token].PutEffectOver(effect);
				effect.FollowSpecEvent("BecomeHealed", jTarget, delegate(RapidEffect re, object data)
				{
					this.HandleTarget((JObject)data, influenceEpicenter);
				});
			}
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.PANACEA)
		{
			foreach (JObject jTarget in influenceEpicenter.jTargets)
			{
				string token = jTarget["token"].Value<string>();
				RapidEffect effect = this.battleEffectPool.GetEffect("PanaceaHeal", this.persons[token].GetCenterPosition(), this.field.otherObjectsTransform);
				this.persons[token].PutEffectOver(effect);
				effect.FollowSpecEvent("BecomeHealed", jTarget, delegate(RapidEffect re, object data)
				{
					this.HandleTarget((JObject)data, influenceEpicenter);
				});
			}
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.POISONOUS_CLOUD)
		{
			// The initial step plays the poison cloud over the caster and handles targets
			// immediately. The APPLY_PRE_WDOTS step handles targets with no visual at all.
			if (influenceEpicenter.influence.step == BattleStep.ACTIVATE_AND_INITIALLY_APPLY_WDOTS)
			{
				SingletonMonoBehaviour<AudioService>.Instance.Play("posion");
				RapidEffect effect = this.battleEffectPool.GetEffect("Poison", influenceEpicenter.influence.person.GetCenterPosition(), this.field.otherObjectsTransform);
				influenceEpicenter.influence.person.PutEffectOver(effect);
				this.HandleTargets(influenceEpicenter.jTargets, influenceEpicenter);
				return;
			}
			else if (influenceEpicenter.influence.step == BattleStep.APPLY_PRE_WDOTS)
			{
				this.HandleTargets(influenceEpicenter.jTargets, influenceEpicenter);
				return;
			}
		}
		else if (influenceEpicenter.influence.id == BattleItem.SLINGSHOT)
		{
			// The slingshot effect sits over the shooter and is turned toward the epicenter cell.
			// The projectile comes later, at the effect's ShotMoment.
			RapidEffect effect = this.battleEffectPool.GetEffect("Slingshot", influenceEpicenter.influence.person.GetCenterPosition(), this.field.otherObjectsTransform);
			influenceEpicenter.influence.person.PutEffectOver(effect);
			// from and to are captured when the effect is set up. The bullet created at ShotMoment
			// therefore starts at the effect's position at this point, even if the effect moves
			// afterwards.
			Vector3 from = effect.transform.position;
			Vector3 to = influenceEpicenter.cell.transform.position;
			Vector3 lookAt = to;
			lookAt.z = effect.transform.position.z;
			effect.transform.LookAt(lookAt, Vector3.up);
			// The registered bullet has a null callback. Any target handling for the slingshot is
			// left to code outside this method.
			effect.FollowSpecEvent("ShotMoment", influenceEpicenter, delegate(RapidEffect re, object data)
			{
				Battle.InfluenceEpicenter epicenter = (Battle.InfluenceEpicenter)data;
				Bullet bullet = this.bulletPool.GetBullet("Slingshot", from, to, epicenter, this.field.columnsTransform);
				this.RegisterBullet(bullet, null);
			});
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.SHURIKEN)
		{
			Battle.InfluenceEpicenter shurikenEpicenter = influenceEpicenter;
			using (IEnumerator<JToken> enumerator = shurikenEpicenter.jTargets.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					JObject jTarget = (JObject)enumerator.Current;
					{
						string targetToken = jTarget["token"].Value<string>();
						// One shuriken is launched per target, from the thrower's center to that
						// target's person. Every bullet carries the same epicenter object as its
						// data.
						Bullet bullet = this.bulletPool.GetBullet("Shuriken", influenceEpicenter.influence.person.GetCenterPosition(), this.persons[targetToken].GetCenterPosition(), shurikenEpicenter, this.field.columnsTransform);
						this.RegisterBullet(bullet, null);
					}
				}
				return;
			}
		}
		else if (influenceEpicenter.influence.id == BattleItem.ARROW_BLEED)
		{
			if (influenceEpicenter.influence.step == BattleStep.ACTIVATE_AND_INITIALLY_APPLY_WDOTS)
			{
				RapidEffect effect = this.battleEffectPool.GetEffect("Bow", influenceEpicenter.influence.person.GetCenterPosition(), this.field.otherObjectsTransform);
				influenceEpicenter.influence.person.PutEffectOver(effect);
				Vector3 from = effect.transform.position;
				Vector3 to = influenceEpicenter.cell.transform.position;
				Vector3 lookAt = to;
				lookAt.z = effect.transform.position.z;
				effect.transform.LookAt(lookAt, Vector3.up);
				effect.FollowSpecEvent("ShotMoment", influenceEpicenter, delegate(RapidEffect re, object data)
				{
					Battle.InfluenceEpicenter epicenter = (Battle.InfluenceEpicenter)data;
					Bullet bullet = this.bulletPool.GetBullet("Arrow", from, to, epicenter, this.field.columnsTransform);
					// lookAt is captured by the closure, so this assignment changes the same
					// variable set above, now matched to the bullet's z. The arrow then faces the
					// cell.
					lookAt.z = bullet.transform.position.z;
					bullet.transform.LookAt(lookAt, Vector3.up);
					this.RegisterBullet(bullet, null);
				});
				SingletonMonoBehaviour<AudioService>.Instance.Play("jagged_arrow");
				return;
			}
			else if (influenceEpicenter.influence.step == BattleStep.APPLY_PRE_WDOTS)
			{
				this.HandleTargets(influenceEpicenter.jTargets, influenceEpicenter);
				return;
			}
		}
		else if (influenceEpicenter.influence.id == BattleItem.CROSSBOW)
		{
			// This step has no return and continues to the next check. Because the step cannot
			// match both values, the method then ends.
			if (influenceEpicenter.influence.step == BattleStep.ACTIVATE_BUFF_CELL)
			{
				SingletonMonoBehaviour<AudioService>.Instance.Play("mace_take");
				this.HandleTargets(influenceEpicenter.jTargets, influenceEpicenter);
			}
			if (influenceEpicenter.influence.step == BattleStep.APPLY_BUFF_EFFECTS_AGAINST_ENEMIES)
			{
				// Each target gets its own Crossbow effect over the shooter and its own bolt.
				// from, to and lookAt are declared inside the loop body, so each ShotMoment
				// closure keeps its own values.
				foreach (JObject jTarget in influenceEpicenter.jTargets)
				{
					string token = jTarget["token"].Value<string>();
					RapidEffect effect = this.battleEffectPool.GetEffect("Crossbow", influenceEpicenter.influence.person.GetCenterPosition(), this.field.otherObjectsTransform);
					influenceEpicenter.influence.person.PutEffectOver(effect);
					Vector3 from = effect.transform.position;
					// Rebuilding the vectors from x and y alone sets z to 0 on both ends of the
					// bolt's path.
					from = new Vector3(from.x, from.y);
					Vector3 to = this.persons[token].GetCenterPosition();
					to = new Vector3(to.x, to.y);
					Vector3 lookAt = to;
					lookAt.z = effect.transform.position.z;
					effect.transform.LookAt(lookAt, Vector3.up);
					effect.FollowSpecEvent("ShotMoment", influenceEpicenter, delegate(RapidEffect re, object data)
					{
						Battle.InfluenceEpicenter epicenter = (Battle.InfluenceEpicenter)data;
						Bullet bullet = this.bulletPool.GetBullet("Bolt", from, to, epicenter, this.field.columnsTransform);
						lookAt.z = bullet.transform.position.z;
						bullet.transform.LookAt(lookAt, Vector3.up);
						this.RegisterBullet(bullet, null);
					});
					SingletonMonoBehaviour<AudioService>.Instance.Play("jagged_arrow");
				}
				return;
			}
		}
		else if (influenceEpicenter.influence.id == BattleItem.THROWING_KNIVES)
		{
			if (influenceEpicenter.influence.step == BattleStep.ACTIVATE_AND_APPLY_WEAPON_CELL)
			{
				Battle.InfluenceEpicenter throwingKnivesEpicenter = influenceEpicenter;
				Vector3 from = influenceEpicenter.influence.person.GetCenterPosition();
				Vector3 to;
				// With at least one target, the knife flies to the first person attached to the
				// epicenter cell. With none, it flies toward the opposing side's person and stops
				// short of it.
				if (influenceEpicenter.jTargets.Count > 0)
				{
					to = influenceEpicenter.cell.GetAttachedPerson(0).GetCenterPosition();
				}
				else
				{
					if (influenceEpicenter.influence.person.IsPlayer)
					{
						to = this.GetEnemy().GetCenterPosition();
					}
					else
					{
						to = this.GetPlayer().GetCenterPosition();
					}
					Vector3 dir = to - from;
					// Dividing by the larger of |x| and |y| scales the direction so its dominant
					// axis has length 1. For example, (6, 2) becomes (1, 0.33).
					dir /= Mathf.Abs(Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y)));
					// Scaling by 3 gives a fixed-length miss. From the example, to = from + (3,
					// 1).
					to = from + dir * 3f;
				}
				Bullet bullet = this.bulletPool.GetBullet("Knife", from, to, throwingKnivesEpicenter, this.field.otherObjectsTransform);
				Vector3 lookAt = to;
				lookAt.z = bullet.transform.position.z;
				bullet.transform.LookAt(lookAt, Vector3.up);
				// Plain assignment replaces any handler already on onRichTarget. All targets,
				// possibly none, are handled when the knife's handler runs.
				bullet.onRichTarget = delegate(object bulletData)
				{
					Battle.InfluenceEpicenter epicenter = (Battle.InfluenceEpicenter)bulletData;
					this.HandleTargets(epicenter.jTargets, epicenter);
				};
				return;
			}
		}
		else if (influenceEpicenter.influence.id == BattleItem.TRAP_MAGNET)
		{
			if (influenceEpicenter.influence.step == BattleStep.ACTIVATE_AND_INITIALLY_APPLY_WDOTS)
			{
				Battle.InfluenceEpicenter trapMagnetEpicenter = influenceEpicenter;
				Vector3 to;
				// The magnet aims at the first attached person when the cell has one, and
				// otherwise at the cell's own position.
				if (influenceEpicenter.cell.GetAttachedPersonsCount() > 0)
				{
					to = influenceEpicenter.cell.GetAttachedPerson(0).GetCenterPosition();
				}
				else
				{
					to = influenceEpicenter.cell.transform.position;
				}
				Bullet bullet = this.bulletPool.GetBullet("Magnet", influenceEpicenter.influence.person.GetCenterPosition(), to, trapMagnetEpicenter, this.field.otherObjectsTransform);
				bullet.onRichTarget = delegate(object bulletData)
				{
					Battle.InfluenceEpicenter epicenter = (Battle.InfluenceEpicenter)bulletData;
					this.HandleTargets(epicenter.jTargets, epicenter);
				};
				return;
			}
			else if (influenceEpicenter.influence.step == BattleStep.APPLY_POST_WDOTS)
			{
				// The blow effect is fired and left unattached at the person's center.
				this.battleEffectPool.GetEffect("MagnetBlow", influenceEpicenter.influence.person.GetCenterPosition(), this.field.otherObjectsTransform);
				// The cell comes from the epicenter's coords, not from influenceEpicenter.cell.
				// Its attached item is destroyed before the trap bullet leaves, so
				// cell.AttachedItem must be non-null here.
				Cell cell = this.field.GetCell(influenceEpicenter.coords.x, influenceEpicenter.coords.y);
				UnityEngine.Object.Destroy(cell.AttachedItem.gameObject);
				// The trap bullet travels the opposite way from most bullets: from the cell to the
				// influence's person.
				Bullet bullet = this.bulletPool.GetBullet("TrapBullet", cell.transform.position, influenceEpicenter.influence.person.GetCenterPosition(), influenceEpicenter, this.field.otherObjectsTransform);
				bullet.onRichTarget = delegate(object bulletData)
				{
					// When the bullet's handler runs, a Trap effect appears at the person and
					// sound plays. Target handling waits for that effect's DamageMoment event.
					RapidEffect effect = this.battleEffectPool.GetEffect("Trap", influenceEpicenter.influence.person.GetCenterPosition(), this.field.otherObjectsTransform);
					SingletonMonoBehaviour<AudioService>.Instance.Play("trap");
					effect.FollowSpecEvent("DamageMoment", influenceEpicenter, delegate(RapidEffect re, object effectData)
					{
						Battle.InfluenceEpicenter epicenter = (Battle.InfluenceEpicenter)effectData;
						foreach (JObject jTarget in epicenter.jTargets)
						{
							string token = jTarget["token"].Value<string>();
							// The trap effect is placed under each target person before that
							// target is handled.
							this.persons[token].PutEffectUnderneath(re);
							this.HandleTarget(jTarget, epicenter);
						}
					});
				};
				return;
			}
		}
		else if (influenceEpicenter.influence.id == BattleItem.BOOMERANG)
		{
			// With two or more targets, the boomerang makes a round trip and hits one target on
			// each leg. Only jTargets[0] and jTargets[1] are used.
			if (influenceEpicenter.jTargets.Count > 1)
			{
				Vector3 opponentPosition;
				if (influenceEpicenter.influence.person.token == this.playerToken)
				{
					opponentPosition = this.persons[this.enemyToken].GetCenterPosition();
				}
				else
				{
					opponentPosition = this.persons[this.playerToken].GetCenterPosition();
				}
				// The outbound leg always aims at the opposing side's person, whatever cell the
				// epicenter names. opponentPosition is captured once and reused as the start of
				// the return leg.
				Bullet bullet = this.bulletPool.GetBullet("Bumerang", influenceEpicenter.influence.person.GetCenterPosition(), opponentPosition, influenceEpicenter, this.field.otherObjectsTransform);
				bullet.onRichTarget = delegate(object bulletData)
				{
					// The return bullet is created inside the outbound handler, so it starts only
					// after the outbound leg's handler runs. It flies back to the thrower's
					// position as it is at that point.
					Bullet bulletBack = this.bulletPool.GetBullet("Bumerang", opponentPosition, influenceEpicenter.influence.person.GetCenterPosition(), influenceEpicenter, this.field.otherObjectsTransform);
					bulletBack.onRichTarget = delegate(object bulletBackData)
					{
						// The return leg handles the entry the outbound leg skipped. When the
						// first entry's token is the thrower, the return hits jTargets[0];
						// otherwise it hits jTargets[1].
						if (influenceEpicenter.influence.person.token == influenceEpicenter.jTargets[0].Value<string>("token"))
						{
							this.HandleTarget((JObject)influenceEpicenter.jTargets[0], influenceEpicenter);
						}
						else
						{
							this.HandleTarget((JObject)influenceEpicenter.jTargets[1], influenceEpicenter);
						}
						SingletonMonoBehaviour<AudioService>.Instance.Stop("boomerang");
					};
					// The sound is stopped and then restarted below, so each leg has its own
					// boomerang loop.
					SingletonMonoBehaviour<AudioService>.Instance.Stop("boomerang");
					// The outbound leg handles the entry whose token is not the thrower's. For
					// example, with targets [enemy, player] thrown by the player, the outbound
					// hits the enemy and the return hits the player, so each entry is handled
					// once.
					if (influenceEpicenter.influence.person.token == influenceEpicenter.jTargets[0].Value<string>("token"))
					{
						this.HandleTarget((JObject)influenceEpicenter.jTargets[1], influenceEpicenter);
					}
					else
					{
						this.HandleTarget((JObject)influenceEpicenter.jTargets[0], influenceEpicenter);
					}
					SingletonMonoBehaviour<AudioService>.Instance.Play("boomerang");
				};
				SingletonMonoBehaviour<AudioService>.Instance.Play("boomerang");
				return;
			}
			// With fewer than two targets, there is a one-way flight to the cell's first attached
			// person, or to the cell itself when none is attached.
			Vector3 to;
			if (influenceEpicenter.cell.GetAttachedPersonsCount() > 0)
			{
				to = influenceEpicenter.cell.GetAttachedPerson(0).GetCenterPosition();
			}
			else
			{
				to = influenceEpicenter.cell.transform.position;
			}
			Bullet singleTripBullet = this.bulletPool.GetBullet("Bumerang", influenceEpicenter.influence.person.GetCenterPosition(), to, influenceEpicenter, this.field.otherObjectsTransform);
			// All targets, zero or one here, are handled on arrival, and the boomerang loop stops.
			singleTripBullet.onRichTarget = delegate(object bulletData)
			{
				Battle.InfluenceEpicenter epicenter = (Battle.InfluenceEpicenter)bulletData;
				this.HandleTargets(epicenter.jTargets, epicenter);
				SingletonMonoBehaviour<AudioService>.Instance.Stop("boomerang");
			};
			SingletonMonoBehaviour<AudioService>.Instance.Play("boomerang");
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.FIREWALL)
		{
			base.StartCoroutine(this.Firewall(influenceEpicenter));
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.ARROW_RAIN)
		{
			this.ArrowRain(influenceEpicenter);
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.PRIZM)
		{
			// The prism effect plays over the caster. Cell destruction and target handling both
			// wait for its DamageMoment event.
			RapidEffect effect = this.battleEffectPool.GetEffect("Prizma", influenceEpicenter.influence.person.GetCenterPosition(), this.field.otherObjectsTransform);
			influenceEpicenter.influence.person.PutEffectOver(effect);
			effect.FollowSpecEvent("DamageMoment", influenceEpicenter, delegate(RapidEffect re, object data)
			{
				// destroyed_cells is read as an array of [x, y] pairs. For example, [[2,3],[4,1]]
				// clears the items on cells (2,3) and (4,1).
				JArray destroyedCells = (JArray)influenceEpicenter.jEpicenter["destroyed_cells"];
				for (int k = 0; k < destroyedCells.Count; k++)
				{
					JArray destroyedCell = (JArray)destroyedCells[k];
					int destroyedX = destroyedCell[0].Value<int>();
					int destroyedY = destroyedCell[1].Value<int>();
					Cell cell = this.field.GetCell(destroyedCell[0].Value<int>(), destroyedCell[1].Value<int>());
					if (cell.AttachedItem != null)
					{
						this.battleEffectPool.GetEffect("UseItem", cell.transform.position, this.field.otherObjectsTransform);
						UnityEngine.Object.Destroy(cell.AttachedItem.gameObject);
					}
					else
					{
						// A listed cell with no item is logged with its coordinates, and the loop
						// carries on with the remaining cells.
						Debug.LogError(string.Format("Destroyed empty cell = {0}, {1}", destroyedX, destroyedY));
					}
				}
				Battle.InfluenceEpicenter epicenter = (Battle.InfluenceEpicenter)data;
				this.HandleTargets(epicenter.jTargets, epicenter);
			});
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.MIGHT)
		{
			foreach (JObject jTarget in influenceEpicenter.jTargets)
			{
				string token = jTarget["token"].Value<string>();
				RapidEffect effect = this.battleEffectPool.GetEffect("Blessing", this.persons[token].GetCenterPosition(), this.field.otherObjectsTransform);
				this.persons[token].PutEffectOver(effect);
			}
			this.HandleTargets(influenceEpicenter.jTargets, influenceEpicenter);
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.HORSESHOE_LUCK)
		{
			SingletonMonoBehaviour<AudioService>.Instance.Play("horseshoe_luck");
			foreach (JObject jTarget in influenceEpicenter.jTargets)
			{
				string token = jTarget["token"].Value<string>();
				RapidEffect effect = this.battleEffectPool.GetEffect("LuckCard", this.persons[token].GetCenterPosition(), this.field.otherObjectsTransform);
				this.persons[token].PutEffectOver(effect);
			}
			this.HandleTargets(influenceEpicenter.jTargets, influenceEpicenter);
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.ARMOR)
		{
			SingletonMonoBehaviour<AudioService>.Instance.Play("armor");
			foreach (JObject jTarget in influenceEpicenter.jTargets)
			{
				string token = jTarget["token"].Value<string>();
				RapidEffect effect = this.battleEffectPool.GetEffect("Armor", this.persons[token].GetCenterPosition(), this.field.otherObjectsTransform);
				this.persons[token].PutEffectOver(effect);
			}
			this.HandleTargets(influenceEpicenter.jTargets, influenceEpicenter);
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.FETTERS)
		{
			// The flying sound starts once for the whole volley. Each fetters bullet then plays
			// its own landing sound.
			SingletonMonoBehaviour<AudioService>.Instance.Play("fetters_flying");
			using (IEnumerator<JToken> enumerator = influenceEpicenter.jTargets.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					JObject jTarget = (JObject)enumerator.Current;
					{
						// targetToken and jTarget are declared inside the loop body. Each bullet's
						// closure therefore keeps its own target, and the right person gets the
						// Fetters overlay and HandleTarget call.
						string targetToken = jTarget["token"].Value<string>();
						Bullet bullet = this.bulletPool.GetBullet("Curse", this.persons[influenceEpicenter.influence.token].GetCenterPosition(), this.persons[targetToken].GetCenterPosition(), influenceEpicenter, null);
						bullet.onRichTarget += delegate(object bulletData)
						{
							SingletonMonoBehaviour<AudioService>.Instance.Play("fetters");
							RapidEffect effect = this.battleEffectPool.GetEffect("Fetters", this.persons[targetToken].GetCenterPosition(), this.field.otherObjectsTransform);
							this.persons[targetToken].PutEffectOver(effect);
							this.HandleTarget(jTarget, influenceEpicenter);
						};
					}
				}
				return;
			}
		}
		else if (influenceEpicenter.influence.id == BattleItem.HASTE)
		{
			SingletonMonoBehaviour<AudioService>.Instance.Play("haste");
			foreach (JObject jTarget in influenceEpicenter.jTargets)
			{
				string token = jTarget["token"].Value<string>();
				RapidEffect effect = this.battleEffectPool.GetEffect("Haste", this.persons[token].GetCenterPosition(), this.field.otherObjectsTransform);
				this.persons[token].PutEffectOver(effect);
			}
			this.HandleTargets(influenceEpicenter.jTargets, influenceEpicenter);
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.PITFALL_TRAP)
		{
			// The trap effect spawns at the epicenter cell, not at a person. At DamageMoment each
			// target is handled after the effect is placed under that person.
			RapidEffect effect = this.battleEffectPool.GetEffect("Trap", influenceEpicenter.cell.transform.position, this.field.otherObjectsTransform);
			effect.FollowSpecEvent("DamageMoment", influenceEpicenter, delegate(RapidEffect re, object data)
			{
				Battle.InfluenceEpicenter epicenter = (Battle.InfluenceEpicenter)data;
				foreach (JObject jTarget in epicenter.jTargets)
				{
					string token = jTarget["token"].Value<string>();
					this.persons[token].PutEffectUnderneath(re);
					this.HandleTarget(jTarget, epicenter);
				}
			});
			return;
		}
		else if (influenceEpicenter.influence.id == BattleItem.MACE)
		{
			if (influenceEpicenter.influence.step == BattleStep.ACTIVATE_BUFF_CELL)
			{
				// Only in tutorial battles does a mace activation set a flag for the side that
				// used it, judged by whether the person's token is the player's.
				if (this.battleType == BattleType.Tutorial)
				{
					if (influenceEpicenter.influence.person.token == this.playerToken)
					{
						this.playerUsedMace = true;
					}
					else
					{
						this.enemyUsedMace = true;
					}
				}
				SingletonMonoBehaviour<AudioService>.Instance.Play("mace_take");
				this.HandleTargets(influenceEpicenter.jTargets, influenceEpicenter);
				return;
			}
			else if (influenceEpicenter.influence.step == BattleStep.APPLY_BUFF_EFFECTS_AGAINST_ENEMIES)
			{
				// The club swing plays over the attacker, and its targets are handled at the
				// effect's DamageMoment.
				RapidEffect effect = this.battleEffectPool.GetEffect("Club", influenceEpicenter.influence.person.GetCenterPosition(), this.field.otherObjectsTransform);
				influenceEpicenter.influence.person.PutEffectOver(effect);
				SingletonMonoBehaviour<AudioService>.Instance.Play("mace");
				effect.FollowSpecEvent("DamageMoment", influenceEpicenter, delegate(RapidEffect re, object data)
				{
					Battle.InfluenceEpicenter epicenter = (Battle.InfluenceEpicenter)data;
					foreach (JObject jTarget in epicenter.jTargets)
					{
						string token = jTarget["token"].Value<string>();
						// The outer epicenter is passed along with each target taken from the
						// event data.
						this.HandleTarget(jTarget, influenceEpicenter);
					}
				});
				return;
			}
		}
		else if (influenceEpicenter.influence.id == BattleItem.HAMMER)
		{
			// HAMMER has no step check, so this presentation runs for every step it arrives with.
			// As with the mace, targets are handled at DamageMoment.
			RapidEffect effect = this.battleEffectPool.GetEffect("Hammer", influenceEpicenter.influence.person.GetCenterPosition(), this.field.otherObjectsTransform);
			influenceEpicenter.influence.person.PutEffectOver(effect);
			SingletonMonoBehaviour<AudioService>.Instance.Play("hammer");
			effect.FollowSpecEvent("DamageMoment", influenceEpicenter, delegate(RapidEffect re, object data)
			{
				Battle.InfluenceEpicenter epicenter = (Battle.InfluenceEpicenter)data;
				foreach (JObject jTarget in epicenter.jTargets)
				{
					string token = jTarget["token"].Value<string>();
					this.HandleTarget(jTarget, influenceEpicenter);
				}
			});
		}
	}
	#endregion
	#endregion
}
