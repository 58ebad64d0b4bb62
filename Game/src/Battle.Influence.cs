using System;
using Newtonsoft.Json.Linq;

public partial class Battle : SingletonMonoBehaviour<Battle>
{
    /// <summary>
    /// One card's influence as the server sends it in an influence step, with its caster.
    /// </summary>
    public class Influence
    {
        public BattleItem id;
        public BattleStep step;
        public Person person;
        public string token;
        public Cell personCell;
        public JObject jInfluence;
        public bool rageAppliedAndUpgraded;
        public bool underMirror;
    }

    /// <summary>
    /// One epicenter of an influence: its cell and the targets it hits.
    /// </summary>
    public class InfluenceEpicenter
    {
        public Influence influence;
        public PointXY coords;
        public Cell cell;
        public JObject jEpicenter;
        public JArray jTargets;

        /// <summary>
        /// Copies the epicenter with its own copy of the influence; the JSON, cell and coordinates stay shared.
        /// </summary>
        public InfluenceEpicenter DeepCopy_NotFull()
        {
            InfluenceEpicenter copy = (InfluenceEpicenter)MemberwiseClone();
            if (influence != null)
            {
                copy.influence = new Influence
                {
                    id = influence.id,
                    step = influence.step,
                    person = influence.person,
                    token = influence.token,
                    personCell = influence.personCell,
                    jInfluence = influence.jInfluence,
                    rageAppliedAndUpgraded = influence.rageAppliedAndUpgraded,
                    underMirror = influence.underMirror
                };
            }
            return copy;
        }
    }

    private static string lastLocalizedPlayerNickname = null;
}
