/*
 * Card effects of the battle are played here, and each effect takes an InfluenceEpicenter whose
 * JSON describes the epicenter and the targets. Each effect spawns pooled RapidEffects on field
 * cells and applies its result by passing target JSON to HandleTarget or HandleTargets. That
 * happens either at once, when a named spec event of an effect fires, or after timed waits, so
 * that damage lines up with the animation. BlizzardBombing and CarpetBombing share
 * ShowingEffectsInScope for explosions that spread ring by ring. The later methods apply server
 * state: they consume and label a cell item, sync health, jump persons to new cells and revive
 * persons with a phoenix. The last two wait until the shared counters personsInJumpCount and
 * importantSpineAnimationsCount fall to zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using DG.Tweening;
using Newtonsoft.Json.Linq;
using EasyMobile;
using SimpleJSON;
using Audio;
using Advent;
using Dialog;
using Spine.Unity;
using Spine;
using ConnectionWindow;
using CustomInput;
using Assets.Code.Core;
public partial class Battle : SingletonMonoBehaviour<Battle>
{
    /// <summary>
    /// Plays a boot on the epicenter. When the boot's "Damage" event fires, it destroys the item on
    /// the cell named by the epicenter's "coords". No boot is spawned when those coords are the
    /// caster's own cell. Targets are handled right away, not at the boot's event, and only when
    /// jTargets is present.
    /// </summary>
    private IEnumerator Stomp(InfluenceEpicenter influenceEpicenter)
    {
        JArray epicenterCoords = (JArray)influenceEpicenter.jEpicenter["coords"];
        int targetX = epicenterCoords[0].Value<int>();
        int targetY = epicenterCoords[1].Value<int>();
        Cell cell = field.GetCell(targetX, targetY);

        if (cell != influenceEpicenter.influence.person.GetCellUnderBody())
        {
            RapidEffect boot = battleEffectPool.GetEffect("BigBoot", influenceEpicenter.cell.transform.position, field.otherObjectsTransform);
            AudioService.Instance.Play("stomp");
            // The cell is read again inside the callback, at the moment the boot lands. If the
            // cell holds no item then, the coordinates are logged as an error and nothing is
            // destroyed.
            boot.specEvents.Find(i => i.name == "Damage").onEvent = (effect, o) =>
            {
                Item bootItem = cell.AttachedItem;
                cell.AttachedItem = null;
                if (bootItem != null)
                {
                    battleEffectPool.GetEffect("UseItem", cell.transform.position, field.otherObjectsTransform);
                    Destroy(bootItem.gameObject);
                }
                else
                {
                    UnityEngine.Debug.LogError("ITEM_IS_NULL_" + targetX +" ; " + targetY);
                }
            };
        }
        if (influenceEpicenter.jTargets != null) HandleTargets(influenceEpicenter.jTargets, influenceEpicenter);
        yield return null;
    }

    /// <summary>
    /// Unlike Stomp, every target is handed to HandleTargets only when the boot's "Damage" spec
    /// event fires. This call needs jTargets to be set.
    /// </summary>
    private IEnumerator StompDamage(InfluenceEpicenter influenceEpicenter)
    {
        Cell cell = influenceEpicenter.cell;
        AudioService.Instance.Play("stomp_damage");
        RapidEffect efect = battleEffectPool.GetEffect("BigBoot_damage", influenceEpicenter.cell.transform.position, field.otherObjectsTransform);
        efect.specEvents.Find(i => i.name == "Damage").onEvent = (effect, o) =>
        {
            HandleTargets(influenceEpicenter.jTargets, influenceEpicenter);
        };
        yield return null;
    }


    /// <summary>
    /// Sends a wall of fire outward from the epicenter row, one wave per row distance. Each wave
    /// waits timeBetweenFirewallLines. Each person hit is matched to its JSON target by token, and
    /// that target is handled as the flame reaches it.
    /// </summary>
    private IEnumerator Firewall(InfluenceEpicenter influenceEpicenter)
    {
        int scope = influenceEpicenter.jEpicenter["scope"].Value<int>();
        JArray jColumns = (JArray)influenceEpicenter.jEpicenter["columns"];

        List<int> cols = jColumns.ToObject<List<int>>();
        // Pads the column list to three entries. If column 0 is present, -1 is put in front;
        // otherwise one past the largest column is appended. For example, [3,4] becomes [3,4,5]
        // and [0,1] becomes [-1,0,1].
        while (cols.Count < 3)
        {
            if (cols.Contains(0))
            {
                cols.Insert(0, -1);
            }
            else
            {
                cols.Add(cols.Max() + 1);
            }
        }

        List<List<Cell>> waveEdges = new List<List<Cell>>();

        int fieldHeight = field.Height;

        // Wave lvl takes the rows epicenter.y - lvl and epicenter.y + lvl that lie on the field.
        // At lvl 0 both are the same row, so the plus side is skipped. For example, with height 5
        // and y=1 the waves are row 1; rows 0 and 2; row 3; row 4; and an empty wave that still
        // costs one wait.
        for (int lvl = 0; lvl < fieldHeight; lvl++)
        {
            int curHeightMinus = influenceEpicenter.coords.y - lvl;
            int curHeightPlus = influenceEpicenter.coords.y + lvl;

            List<Cell> waveEdge = new List<Cell>();
            if (curHeightMinus >= 0)
            {
                foreach (var col in cols)
                {
                    waveEdge.Add(field.GetCell(col, curHeightMinus));
                }
            }


            if (lvl != 0 && curHeightPlus < fieldHeight)
            {
                foreach (var col in cols)
                {
                    waveEdge.Add(field.GetCell(col, curHeightPlus));
                }
            }

            // The caster's own cell is removed, so the caster never gets flame. Distinct drops any
            // cell that appears twice.
            waveEdge.RemoveAll(c => c == influenceEpicenter.influence.personCell);
            waveEdge = waveEdge.Distinct().ToList();

            waveEdges.Add(waveEdge);
        }

        foreach (var twoLineCells in waveEdges)
        {
            foreach (var curCell in twoLineCells)
            {
                RapidEffect firewall = battleEffectPool.GetEffect("Firewall", curCell.transform.position, field.otherObjectsTransform);
                if (curCell.GetAttachedPersonsCount() > 0)
                {
                    Person person = curCell.GetAttachedPerson(0);
                    person.PutEffectOver(firewall);

                    bool found = false;
                    // Every JSON target whose token matches the person on this cell is handled. If
                    // no target matches, only a log line is written.
                    foreach (JObject target in influenceEpicenter.jTargets)
                    {
                        string token = target["token"].Value<string>();
                        if (token == person.token)
                        {
                            HandleTarget(target, influenceEpicenter);
                            found = true;
                        }
                    }

                    if (!found) UnityEngine.Debug.Log("Bad situation in Firewall! =(");
                }
            }
            yield return new WaitForSeconds(timeBetweenFirewallLines);
        }

    }

    /// <summary>
    /// Rains arrows on the middle of the three columns. The effect is anchored at row 3, or row 4
    /// when the field is flipped. Its x scale is -1 when the caster is not the player. Damage is
    /// applied when the "DamageMoment" spec event fires.
    /// </summary>
    private void ArrowRain(InfluenceEpicenter influenceEpicenter)
    {
        JArray jColumns = (JArray)influenceEpicenter.jEpicenter["columns"];
        List<int> cols = jColumns.ToObject<List<int>>();

        Cell cell = field.GetCell(cols[1], field.IsFlipped ? 4 : 3); 

        RapidEffect rainEffect = battleEffectPool.GetEffect("Arrows 1", cell.transform.position, field.otherObjectsTransform);
        ArrowRain rain = rainEffect.GetComponent<ArrowRain>();
        Person person = influenceEpicenter.influence.person;
        PointXY pointFromWhichArrowsHaveToAppear = field.GetXY(person.GetCellUnderBody());
        rainEffect.transform.localScale = new Vector3(influenceEpicenter.influence.token != playerToken ? -1 : 1, 1, 1);
        // At first the arrows are sorted one step below the caster, so they appear to leave from
        // behind the caster's body.
        rain.SetArrowsOrder(pointFromWhichArrowsHaveToAppear.x, pointFromWhichArrowsHaveToAppear.y, person.Sorter.GetCurrentOrder() - 1, field.IsFlipped);
        rainEffect.FollowSpecEvent("DamageMoment", influenceEpicenter, (re, effectData) =>
        {
            foreach (JObject target in influenceEpicenter.jTargets)
            {
                string token = target["token"].Value<string>();
                Person opponent = persons[token];
                PointXY opponentmPoint = field.GetXY(opponent.GetCellUnderBody());
                // Before each target is handled, the arrows are re-sorted one step above that
                // target so they land in front of it. With several targets, the order ends up set
                // for the last one.
                rain.SetArrowsOrder(opponentmPoint.x, opponentmPoint.y, opponent.Sorter.GetCurrentOrder() + 1, field.IsFlipped);
                HandleTarget(target, influenceEpicenter);
            }
            
        });
        person.PutEffectUnderneath(rainEffect);
        AudioService.Instance.Play("arrow_rain");
    }

    /// <summary>
    /// Plays one Dispell effect at the caster. Targets are then grouped by their Chebyshev distance
    /// to the epicenter, which is the larger of the x and y gaps. For example, a target 2 columns
    /// and 1 row away is at distance 2.
    /// </summary>
    private IEnumerator Dispell(InfluenceEpicenter influenceEpicenter)
    {
        AudioService.Instance.Play("dispell");
        int scope = influenceEpicenter.jEpicenter["scope"].Value<int>();

        battleEffectPool.GetEffect("Dispell", influenceEpicenter.influence.person.GetCenterPosition(), field.otherObjectsTransform);

        Dictionary<int, List<JObject>> distanceTargets = new Dictionary<int, List<JObject>>();

        foreach (JObject target in influenceEpicenter.jTargets)
        {
            string token = target["token"].Value<string>();
            Person person = persons[token];
            Cell cell = person.GetCellUnderBody();
            int distance = System.Math.Max(System.Math.Abs(field.GetXY(cell).x - field.GetXY(influenceEpicenter.cell).x), System.Math.Abs(field.GetXY(cell).y - field.GetXY(influenceEpicenter.cell).y));
            if (!distanceTargets.ContainsKey(distance))
            {
                distanceTargets[distance] = new List<JObject>();
            }
            distanceTargets[distance].Add(target);
        }

        // Wave i waits timeBetweenWavesExplosions and then handles the targets at distance i. Only
        // distances 1 through scope are ever visited, and each target is reached after i waits.
        for (int i = 1; i <= scope; ++i)
        {
            yield return new WaitForSeconds(timeBetweenWavesExplosions);

            if (distanceTargets.ContainsKey(i))
            {
                foreach (JObject target in distanceTargets[i])
                {
                    HandleTarget(target, influenceEpicenter);
                }
            }
        }
    }

    /// <summary>
    /// Entry k of each list is used for the ring whose distance is scope - k. So the outermost ring
    /// gets the first entry ("BlizzardBig", "ice_spikes_2") and rings nearer the centre get the
    /// later ones.
    /// </summary>
    private IEnumerator BlizzardBombing(InfluenceEpicenter influenceEpicenter)
    {
        List<string> effectsNames = new List<string>
        {
            "BlizzardBig",
            "BlizzardSmall", 
            "BlizzardSmall"
        };

        List<string> soundNames = new List<string>
        {
            "ice_spikes_2",
            "ice_spikes",
            "ice_spikes"
        };
        yield return StartCoroutine(ShowingEffectsInScope(influenceEpicenter, effectsNames, soundNames, timeBetweenIceExplosions, timeBetweenIceWaves));
    }

    /// <summary>
    /// First collects the ring of cells at each radius from 1 to scope around the epicenter, and
    /// shuffles each ring so explosions within it come in random order. It then plays the rings
    /// from inside out. Every cell gets an effect and a timeBetweenEffects wait, and every ring
    /// ends with a timeBetweenWaves wait.
    /// </summary>
    private IEnumerator ShowingEffectsInScope(InfluenceEpicenter influenceEpicenter, List<string> effectsNames, List<string> soundNames, float timeBetweenEffects, float timeBetweenWaves)
    {
        int scope = influenceEpicenter.jEpicenter["scope"].Value<int>();

        List<List<Cell>> radiuses = new List<List<Cell>>();

        for (int i = 1; i <= scope; ++i)
        {
            PointXY epicenterPoints = field.GetXY(influenceEpicenter.cell);
            var cells = field.GetCellsAtRadius(epicenterPoints.x, epicenterPoints.y, i);
            cells.RandomListShuffle();
            radiuses.Add(cells);
        }

        for (int i = 0; i < radiuses.Count; ++i)
        {
            int curScope = i + 1;
            // The index scope - curScope requires scope to be at least 1 and no larger than the
            // list count. For example, with scope 3, ring 1 uses index 2 and ring 3 uses index 0.
            // With scope 2, ring 1 uses index 1.
            AudioService.Instance.Play(soundNames[scope - curScope]);
            foreach (var currentCell in radiuses[i])
            {
                string effectName = effectsNames[scope - curScope];
                RapidEffect explosionEffect = battleEffectPool.GetEffect(effectName, currentCell.transform.position, field.otherObjectsTransform);
                // A person on the cell gets the explosion drawn over it, and every JSON target
                // with that person's token is handled there. If none matches, only a log line is
                // written.
                if (currentCell.GetAttachedPersonsCount() > 0)
                {
                    Person person = currentCell.GetAttachedPerson(0);
                    person.PutEffectOver(explosionEffect);
                    bool found = false;
                    foreach (JObject target in influenceEpicenter.jTargets)
                    {
                        string token = target["token"].Value<string>();
                        if (token == person.token)
                        {
                            HandleTarget(target, influenceEpicenter);
                            found = true;
                        }
                    }

                    if (!found) UnityEngine.Debug.Log("Bad situation in CarpetBombing! =(");
                }
                yield return new WaitForSeconds(timeBetweenEffects);
            }
            yield return new WaitForSeconds(timeBetweenWaves);
        }
    }

    /// <summary>
    /// Uses the same ring scheme as BlizzardBombing: the outermost ring takes the first entry
    /// ("CarpetBombing_Small"), and the explosions use the plain explosion timings instead of the
    /// ice timings.
    /// </summary>
    private IEnumerator CarpetBombing(InfluenceEpicenter influenceEpicenter)
    {
        List<string> effectsNames = new List<string>
        {
            "CarpetBombing_Small",
            "CarpetBombing_Middle",
            "CarpetBombing_Middle"
        };

        List<string> soundNames = new List<string>
        {
            "explosion_2nd_radius",
            "explosion_1st_radius",
            "explosion_1st_radius"
        };
        yield return StartCoroutine(ShowingEffectsInScope(influenceEpicenter, effectsNames, soundNames, timeBetweenExplosions, timeBetweenWavesExplosions));
    }

    /// <summary>
    /// Places the cloud at x 0 on the top edge of the camera's view, since orthographicSize is half
    /// the view height. The epicenter is stored as the cloud's data so both callbacks can get it
    /// back by casting. Damage is applied only when the cloud invokes onRay.
    /// </summary>
    private void LightingAttack(InfluenceEpicenter influenceEpicenter)
    {
        float cloudY = camera.transform.position.y + camera.orthographicSize;

        RapidEffect lightningCloud = battleEffectPool.GetEffect("LightningCloud", new Vector3(0, cloudY, 0), field.otherObjectsTransform);
        LightningCloud lcloud = lightningCloud.GetComponent<LightningCloud>();
        lcloud.data = influenceEpicenter;
        // The flash stays at the cloud's height but is moved over the epicenter's column.
        lcloud.onFlashInClouds = (data, cloud) => 
        {
            var curInfluenceEpicenter = (InfluenceEpicenter)data;
            Vector3 cloudPosition = cloud.transform.position;
            cloudPosition.x = curInfluenceEpicenter.cell.transform.position.x;
            battleEffectPool.GetEffect("LightningCloudFlash", cloudPosition, field.otherObjectsTransform);
        };

        lcloud.onRay = (data) =>
        {
            var curInfluenceEpicenter = (InfluenceEpicenter)data;

            RapidEffect ray = battleEffectPool.GetEffect("LightningRay", curInfluenceEpicenter.cell.transform.position, field.otherObjectsTransform);
            // The ray is drawn over the first attached person when the cell holds anyone.
            if (curInfluenceEpicenter.cell.GetAttachedPersonsCount() > 0)
            {
                Person attachedPerson = curInfluenceEpicenter.cell.GetAttachedPerson(0);
                attachedPerson.PutEffectOver(ray);
            }

            HandleTargets(curInfluenceEpicenter.jTargets, curInfluenceEpicenter);
        };
    }

    /// <summary>
    /// Chooses the row the breath is centred on. With three rows it is the middle one. With two
    /// rows it is row 0 when the first row is 0, and otherwise the last row of the field. Other row
    /// counts leave no cell selected, so the list must hold two or three entries.
    /// </summary>
    private void DragonBreath(InfluenceEpicenter influenceEpicenter)
    {
        JArray jRows = (JArray)influenceEpicenter.jEpicenter["rows"];
        List<int> rows = jRows.ToObject<List<int>>();

        Cell cell = null;
        if (rows.Count == 3)
        {
            cell = field.GetCell(0, rows[1]);
        }
        else if (rows.Count == 2)
        {
            if (rows[0] == 0)
            {
                cell = field.GetCell(0, 0);
            }
            else
            {
                cell = field.GetCell(0, field.Height - 1);
            }
        }

        Vector3 position = cell.transform.position;
        // Setting x to 0 centres the breath horizontally on the field, keeping only the chosen
        // row's height.
        position.x = 0;

        PointXY curPoint = field.GetXY(influenceEpicenter.influence.personCell);

        RapidEffect dragonBreath = battleEffectPool.GetEffect("DragonBreath", position, field.otherObjectsTransform);

        // The breath is mirrored when the caster is not the player, so it always flows away from
        // the caster.
        if (influenceEpicenter.influence.token != playerToken)
        {
            dragonBreath.transform.localScale = new Vector3(-1, 1, 1);
        } else
        {
            dragonBreath.transform.localScale = new Vector3(1, 1, 1);
        }
        
        DragonBreath gameObjectDragonBreath = dragonBreath.GetComponent<DragonBreath>();
        // When the prefab has a personShield, the shield is moved onto the caster.
        if (gameObjectDragonBreath.personShield != null)
        {
            gameObjectDragonBreath.personShield.transform.position = influenceEpicenter.influence.person.transform.position;
        }

        dragonBreath.FollowSpecEvent("DamageMoment", influenceEpicenter, (re, effectData) =>
        {
            var curInfluenceEpicenter = (InfluenceEpicenter)effectData;
            HandleTargets(curInfluenceEpicenter.jTargets, curInfluenceEpicenter);
        });
    }

    /// <summary>
    /// Drops a meteor on the epicenter, mirrored for a non-player caster. Targets are handled when
    /// its "DamageMoment" event fires.
    /// </summary>
    private void Meteor(InfluenceEpicenter influenceEpicenter)
    {
        Vector3 position = influenceEpicenter.cell.transform.position;

        // The Meteor effects that are active are fetched before the new one is taken. At the
        // damage moment those earlier meteors are returned to the pool, clearing leftovers from
        // previous casts.
        var meteors = battleEffectPool.GetActiveObjects("Meteor");
        RapidEffect meteor = battleEffectPool.GetEffect("Meteor", position, field.otherObjectsTransform);

        if (influenceEpicenter.influence.token != playerToken)
        {
            meteor.transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            meteor.transform.localScale = new Vector3(1, 1, 1);
        }

        meteor.FollowSpecEvent("DamageMoment", influenceEpicenter, (re, effectData) =>
        {
            meteors.ForEach(i => battleEffectPool.ReturnObjectToPool(i));
            var curInfluenceEpicenter = (InfluenceEpicenter)effectData;
            HandleTargets(curInfluenceEpicenter.jTargets, curInfluenceEpicenter);
        });

        AudioService.Instance.Play("meteor");
    }
    

    /// <summary>
    /// Sends a stampede along each listed row in random order, waiting wildHerdDelay between rows.
    /// Each target in a row is handled at a delay that grows with how far along the row it stands.
    /// </summary>
    private IEnumerator WildHerd(InfluenceEpicenter influenceEpicenter)
    {
        JArray jRows = (JArray)influenceEpicenter.jEpicenter["rows"];
        List<int> rows = jRows.ToObject<List<int>>();

        // Ordering by fresh Guids shuffles the rows. The query is lazy, so the order is fixed when
        // the foreach below starts to enumerate it.
        var shuffled = rows.OrderBy(r => System.Guid.NewGuid());
        Person owner = influenceEpicenter.influence.person;
        PointXY ownerPoint = field.GetXY(owner.GetCellUnderBody());
        // The owner plays the "Herd" animation only when its own row is among those trampled.
        if (rows.Contains(ownerPoint.y))
        {
            owner.PlayAnimation("Herd", false, 2);
        }
        bool ownerPlayer = influenceEpicenter.influence.person.IsPlayer;

        AudioService.Instance.Play(ownerPlayer ? "wild_herd_left" : "wild_herd_right");
        foreach (int row in shuffled)
        {
            // Row numbers from the server are mirrored on a flipped field. For example, with
            // height 5, row 1 becomes row 3. The herd effect is anchored at column 3 of that row.
            int trueRow = field.IsFlipped ? field.Height - 1 - row : row;
            Cell cell = field.GetCell(3, trueRow);
            RapidEffect herdEffect = battleEffectPool.GetEffect("Herd", cell.transform.position, field.otherObjectsTransform);
            herdEffect.transform.localScale = new Vector3(ownerPlayer ? 1 : -1, 1, 1);
            // A herd one row in front of the owner is sorted just below the owner, and one row
            // behind is sorted just above. Which neighbour counts as which side flips with the
            // field. Targets in neighbouring rows are sorted the same way further down.
            if (trueRow - ownerPoint.y == (field.IsFlipped ? 1 : -1))
                herdEffect.Sorter.SetOrder(owner.Sorter.GetCurrentOrder() - 1);
            else if (trueRow - ownerPoint.y == (field.IsFlipped ? -1 : 1))
                herdEffect.Sorter.SetOrder(owner.Sorter.GetCurrentOrder() + 1);
            foreach (JObject jPerson in influenceEpicenter.jTargets)
            {
                string token = jPerson["token"].Value<string>();
                Person person = persons[token];
                PointXY pointXY = field.GetXY(person.GetCellUnderBody());
                if (pointXY.y == trueRow)
                {
                    RapidEffect.SpecEvent specEvent = herdEffect.specEvents.Find(i => i.name == "DamageMoment");
                    // This is true when the herd runs toward increasing x. On a non-static field
                    // that follows only from whether the owner is the player; on a static field it
                    // also depends on the flip.
                    bool ownerPlayerAndNotFlippedOrOwnerEnemyAndFlipped = !IsFieldStatic() && ownerPlayer || IsFieldStatic() && (ownerPlayer && !field.IsFlipped || !ownerPlayer && field.IsFlipped);
                    // The hit delay is 0.5 seconds plus the target's distance along the run as a
                    // fraction of the width. For example, with width 6 and x=2, the delay is
                    // 0.5+2/6≈0.83 one way and 0.5+3/6=1.0 the other way. The delay is set on the
                    // shared spec event, so for several targets in one row the last one's value is
                    // used.
                    specEvent.delay = 0.5f + (float)(ownerPlayerAndNotFlippedOrOwnerEnemyAndFlipped ? pointXY.x : field.Width - 1 - pointXY.x) / (float)field.Width;
                    herdEffect.quakeEffectOnPlay = Quake.Herd;
                    herdEffect.FollowSpecEvent("DamageMoment", influenceEpicenter, (re, effectData) =>
                    {
                        var curInfluenceEpicenter = (InfluenceEpicenter)effectData;
                        HandleTarget(jPerson, curInfluenceEpicenter);
                    });
                }
                else if (trueRow - pointXY.y == (field.IsFlipped ? 1 : -1))
                    herdEffect.Sorter.SetOrder(person.Sorter.GetCurrentOrder() - 1);
                else if (trueRow - pointXY.y == (field.IsFlipped ? -1 : 1))
                    herdEffect.Sorter.SetOrder(person.Sorter.GetCurrentOrder() + 1);
            }
            yield return new WaitForSeconds(wildHerdDelay);
        }
    }

    /// <summary>
    /// Consumes the item on the cell under the person with this token. The item is detached from
    /// the cell first, and a "UseItem" message is shown when the item has card info and is not a
    /// buff item. The message is added to messagesToHideBeforeNextRound. The "UseItem" effect plays
    /// even if there was no item.
    /// </summary>
    private void UseCellItem(string token)
    {
        Cell cell = persons[token].GetCellUnderBody();

        Item attachedItem = cell.AttachedItem;
        cell.AttachedItem = null;
        if (attachedItem != null)
        {
            bool isEnvironmentItem = environmentItems.Contains(attachedItem.Id);
            // Environment items take their card info from the environment set. Other items take it
            // from the player's or the enemy's cards, depending on whose token this is.
            BattleMenu.CardInfo useItemCardInfo = isEnvironmentItem ? menu.GetEnvironmentCardInfo(attachedItem.Id) : (token == playerToken ? menu.GetPlayerCardInfo(attachedItem.Id) : menu.GetEnemyCardInfo(attachedItem.Id));
            if (useItemCardInfo != null && !buffItems.Contains( attachedItem.Id))
            {
                string firstLine = string.Empty;
                string secondLine = string.Empty;
                SetStringsForUsedItem(token, useItemCardInfo, out firstLine, out secondLine);
                
                UIMessage message = MessagePool.Instance.GetMessage("UseItem",
                        firstLine, "Show", false, persons[token].MessagesCentered.transform);
                messagesToHideBeforeNextRound.Add(message);

                UseItemMessage uiUseItemMessage = message.GetComponent<UseItemMessage>();
                uiUseItemMessage.additionalText.text = secondLine;
                uiUseItemMessage.buffFormatter.gameObject.SetActive(false);
                uiUseItemMessage.verticalFormatter.Format();
            }
        }

        battleEffectPool.GetEffect("UseItem", cell.transform.position, field.otherObjectsTransform);
        if (attachedItem != null) Destroy(attachedItem.gameObject);
    }

    /// <summary>
    /// Builds the two text lines of the used-item message. For the rage potion the lines depend on
    /// where rage+1 falls against rageMaxValue. For example, with a maximum of 5, rage 3 shows
    /// "+1", rage 4 shows the power line with rageCoeff appended, and higher rage shows the
    /// "destroyed" line. The rage sound plays in every rage-potion case.
    /// </summary>
    private void SetStringsForUsedItem(string token, BattleMenu.CardInfo cardInfo, out string firstLine, out string secondLine)
    {
        if (cardInfo.id == BattleItem.TOTEM_RAGE_POTION)
        {
            var person = persons[token];
            if (person.rage + 1 < Balance.Instance.rageMaxValue)
            {
                firstLine = cardInfo.description;
                secondLine = "+1";
            }
            else if (person.rage + 1 == Balance.Instance.rageMaxValue)
            {
                firstLine = LocalizedStrings.Instance.GetLocalizedString("power_x2").ToUpper();
                firstLine += person.rageCoeff.ToString();
                secondLine = cardInfo.description;
            }
            else
            {
                firstLine = LocalizedStrings.Instance.GetLocalizedString("destroyed").ToUpper();
                secondLine = cardInfo.description;
            }
            AudioService.Instance.Play("rage");
        }
        else if (cardInfo.id == BattleItem.PITFALL_TRAP)
        {
            firstLine = cardInfo.description;
            secondLine = string.Empty;
        }
        else
        {
            // Any other item shows its description and then the localized level label followed by
            // the card level.
            string levelText = LocalizedStrings.Instance.GetLocalizedString("level_shortcut");
            firstLine = cardInfo.description;
            secondLine = string.Format("{0} {1}", levelText, cardInfo.level); 
        }
    }

    /// <summary>
    /// Takes the server's health and maximum health for every listed person. If a value differs
    /// from the client's, a system message is shown and logged. The server values are written in
    /// every case, so the client always ends up matching. A summary of all persons is logged, and
    /// healthHistory is cleared afterward.
    /// </summary>
    private void Sync(JArray jPersons)
    {
        StringBuilder sb = new StringBuilder();
        foreach (JObject jPerson in jPersons)
        {
            string token = jPerson["token"].Value<string>();
            int serverMaxHealth = jPerson["health_max"].Value<int>();
            int serverHealth = jPerson["health"].Value<int>();
            string who = token == PlayerToken ? "you  " : "enemy";
            sb.Append(string.Format("{0} [{1}] client health [{2}, {3}], server health [{4}, {5}]", who, token, persons[token].Health, persons[token].MaxHealth, serverHealth, serverMaxHealth));
            sb.Append("\n");
            if (persons[token].MaxHealth != serverMaxHealth || persons[token].Health != serverHealth)
            {
                string messageText = string.Format("{0} Health out of sync!!!", string.Format("{0}", who));
                MessagePool.Instance.GetMessage("System", messageText,
                        "Show", true, null);
                UnityEngine.Debug.Log(messageText);
            }
            persons[token].MaxHealth = serverMaxHealth;
            persons[token].Health = serverHealth;
            
        }
        UnityEngine.Debug.Log(sb.ToString());
        healthHistory.Clear();
    }

    /// <summary>
    /// Starts a jump only for persons not already on the cell the server gives, and counts each one
    /// in personsInJumpCount. The coroutine waits every frame until that counter drops back to
    /// zero, and only then turns every person toward its opponent.
    /// </summary>
    private IEnumerator JumpPersons(JArray jPersons)
    {
        foreach (JObject jPerson in jPersons)
        {
            string token = jPerson["token"].Value<string>();
            int x = jPerson["x"].Value<int>();
            int y = jPerson["y"].Value<int>();
            Cell toCell = field.GetCell(x, y);
            if (persons[token].GetCellUnderBody() != toCell)
            {
                persons[token].Jump(toCell);
                personsInJumpCount++;
            }
        }

        while (personsInJumpCount > 0)
        {
            yield return null;
        }

        foreach (KeyValuePair<string, Person> keyValue in persons)
        {
            keyValue.Value.OrientateToOpponent();
        }
    }

    /// <summary>
    /// Revives the listed persons one after another. For each, the "Defeated" animation plays, then
    /// the phoenix effect, the server's health and removed effects are applied, and the "Revive"
    /// animation plays. The server's move range and rage follow. A single collectRagePotionsTiming
    /// wait comes after the last person.
    /// </summary>
    private IEnumerator ActivatePheonix(JArray jPersons)
    {
        foreach (JObject jPerson in jPersons)
        {
            string token = jPerson["token"].Value<string>();
            Person person = persons[token];
            TrackEntry trackEntry = person.PlayAnimation("Defeated", false, 1);
            // Skin id 2 selects the "female_person_dead" sound, and any other skin plays
            // "person_dead".
            AudioService.Instance.Play(person.skinId == 2 ? "female_person_dead" : "person_dead");
            trackEntry.End += delegate
            {
                importantSpineAnimationsCount--;
            };
            
            // The End handler decrements the counter that is raised here. The wait below lasts
            // until every important Spine animation in progress has ended, not only this one.
            importantSpineAnimationsCount++;

            while (importantSpineAnimationsCount > 0)
            {
                yield return null;
            }
            AudioService.Instance.Play("phoenix_resurrect");

            RapidEffect phoenixEffect = battleEffectPool.GetEffect(
                                                "Phoenix",
                                                 person.GetCellUnderBody().transform.position,
                                                 field.otherObjectsTransform);
            person.PutEffectOver(phoenixEffect);
            int health = jPerson["health"].Value<int>();
            person.Health = health;
            RemoveEffects(jPerson);
            trackEntry = person.PlayAnimation("Revive", false, 1);
            trackEntry.End += delegate
            {
                importantSpineAnimationsCount--;
            };
            importantSpineAnimationsCount++;

            while (importantSpineAnimationsCount > 0)
            {
                yield return null;
            }
            person.moveRange = jPerson["move_range"].Value<int>();
            person.PlayAnimation("Idle", true, 1);
            int rageCoef = jPerson["rage_coeff"].Value<int>();
            int rageProgress = jPerson["rage_progress"].Value<int>();
            UpdateCardsInPanel(token, rageProgress, rageCoef);
            // The callback sets playerFilledRageBar only when the revived person is the player.
            person.SetRage(rageProgress, () =>
            {
                if (person.IsPlayer)
                {
                    playerFilledRageBar = true;
                }
            });

            person.SetRageCoeff(rageCoef);
        }
        yield return new WaitForSeconds(collectRagePotionsTiming);
    }
}
