/*
 * Plays out an influence's epicenters one after another as a coroutine, and prepares a person's
 * state before that playback. For each epicenter in the influence JSON it builds an
 * InfluenceEpicenter, plays a sound chosen by item id, and hands the epicenter to a caller's
 * callback. A fixed pause separates consecutive epicenters. Helper methods list the opening
 * animations for an influence and apply a rage upgrade before the epicenters start.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class Battle : SingletonMonoBehaviour<Battle>
{
    private IEnumerator ForeachEpicenter(Influence influence, Action<InfluenceEpicenter> onInfluenceEpicenter)
    {
        // The influence must carry a non-empty "epicenters" array, because LINQ Last() throws on
        // an empty sequence.
        JArray jEpicenters = (JArray)influence.jInfluence["epicenters"]; // Array.
        JObject lastEpicenter = (JObject)jEpicenters.Last();
        
        // Epicenters are processed in array order, each in a later frame than the one before it
        // because of the wait below.
        foreach (JObject jEpicenter in jEpicenters)
        {
            // "coords" is read as [x, y], so element 0 is the column and element 1 the row passed
            // to field.GetCell.
            JArray epicenterCoords = (JArray)jEpicenter["coords"];
            int x = epicenterCoords[0].Value<int>();
            int y = epicenterCoords[1].Value<int>();
            Cell cell = field.GetCell(x, y);

            InfluenceEpicenter influenceEpicenter = new InfluenceEpicenter();
            
            influenceEpicenter.influence = influence;
            influenceEpicenter.coords = new PointXY(x, y);
            influenceEpicenter.cell = cell;
            
            influenceEpicenter.jEpicenter = jEpicenter;
            influenceEpicenter.jTargets = (JArray)jEpicenter["targets"];
            
            // Items not listed here play no sound, but their epicenters still reach the callback.
            switch (influence.id)
            {
                case BattleItem.PITFALL_TRAP:
                    SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("trap");
                    break;
                
                case BattleItem.SLINGSHOT:
                    SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("slingshot");
                    break;
                
                case BattleItem.FIREBALL:
                    SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("fireball_flying");
                    break;
                
                case BattleItem.FIREWALL:
                    SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("firewall");
                    break;
                
                case BattleItem.SHURIKEN:
                    SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("shuriken");
                    break;
                
                case BattleItem.VULNERABILITY:
                    SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("vulnerability");
                    break;
                
                case BattleItem.STORM:
                    SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("storm");
                    break;
                
                case BattleItem.PRIZM:
                    SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("prism");
                    break;
                
                case BattleItem.SHIELD:
                    SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("shield");
                    break;
                
                case BattleItem.REFLECTION:
                    SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("reflection_activated");
                    break;
                
                case BattleItem.HEAL:
                    SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("heal");
                    break;
                
                case BattleItem.PANACEA:
                    SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("panacea");
                    break;
                    
                case BattleItem.MIGHT:
                    SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("might");
                    break;
                        
                case BattleItem.DRAGON_BREATH:
                    // The sound variant follows the acting side: left for the player and right for
                    // the opponent.
                    SingletonMonoBehaviour<Audio.AudioService>.Instance.Play(influence.person.IsPlayer ? "dragon_breath_left" : "dragon_breath_right");
                    break;
                    
                case BattleItem.TRAP_MAGNET:
                    // A trap magnet is only heard during its activation step, so later steps of
                    // the same influence stay silent.
                    if (influence.step == BattleStep.ACTIVATE_AND_INITIALLY_APPLY_WDOTS)
                    {
                        SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("shuriken");
                    }
                    break;

                case BattleItem.THROWING_KNIVES:
                    SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("shuriken");
                    
                    break;
            }
            
            // The callback runs after the sound starts, in the same frame, so visuals set up by
            // the caller line up with the audio.
            onInfluenceEpicenter?.Invoke(influenceEpicenter);
            
            // This compares object identity, so the pause is skipped only after the final
            // epicenter; three epicenters give two waits of switchEpicenterTimeInterval.
            if (jEpicenter != lastEpicenter)
            {
                yield return new WaitForSeconds(switchEpicenterTimeInterval);
            }
        }
    }
    
    private IList<string> OnInfluenceStartsWithAnimation(Influence influence)
    {
        IList<string> animationNames = new List<string>();
            
        // The test uses the enum name, so any step named ACTIVATE_... qualifies; the pitfall trap
        // is left out.
        if (influence.step.ToString().StartsWith("ACTIVATE_") && influence.id != BattleItem.PITFALL_TRAP)
        {
            animationNames.Add("CheckUse");
        }

        if (influence.id == BattleItem.DRAGON_BREATH)
        {
            // A dragon breath in an ACTIVATE_ step yields ["CheckUse", "Protect"] in that order;
            // with neither condition met the list is empty.
            animationNames.Add("Protect");
        }

        return animationNames;
    }
    
    private void OnBeforeInfluenceEpicentersStarts(Influence influence)
    {
        // This branch covers only the player's own cards, not environment items.
        if (influence.person.IsPlayer && !environmentItems.Contains(influence.id))
        {
            if (personDeck[playerToken].ContainsKey(influence.id))
            {
                int n = personDeck[playerToken][influence.id];
        
                // The recursive JSONPath finds "lucky" properties at any depth of the influence,
                // and FindAll keeps only those set to true.
                List<JToken> jLuckies = new List<JToken>(influence.jInfluence.SelectTokens("$..lucky")).FindAll(jt => jt.Value<bool>());
                bool withLucky = jLuckies.Count > 0;
            }
        }
        
        // Rage coeff.
        if (influence.rageAppliedAndUpgraded)
        {
            // When rageAppliedAndUpgraded is set, "rage_upgrade" must hold integer "rage_coeff"
            // and "rage_progress" entries.
            int rageCoeff = influence.jInfluence["rage_upgrade"]["rage_coeff"].Value<int>();
            int rageProgress = influence.jInfluence["rage_upgrade"]["rage_progress"].Value<int>();
        
            UpdateCardsInPanel(influence.person.token, 0, rageCoeff);
            // Accumulated rage goes back to 0 before the new coefficient is stored on the person.
            influence.person.SetRage(0, null);
            influence.person.SetRageCoeff(rageCoeff);
        }
    }
}
