/*
 * Checks two game rules. DeepCopy_NotFull gives an InfluenceEpicenter's copy its own Influence but
 * shares the targets array. A SingletonMonoBehaviour registers its instance when it is added and
 * clears it once its object is destroyed and a frame has run.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GameRulesTests
    {
        [Fact]
        public void AReplicatedEpicenterChangesItsOwnInfluenceOnly()
        {
            var original = new Battle.InfluenceEpicenter
            {
                influence = new Battle.Influence { id = BattleItem.SHIELD, rageAppliedAndUpgraded = true, token = "t1" },
                jTargets = new JArray()
            };

            var copy = original.DeepCopy_NotFull();
            copy.influence.id = BattleItem.REFLECTION;
            copy.influence.rageAppliedAndUpgraded = false;

            Assert.Equal(BattleItem.SHIELD, original.influence.id);
            Assert.True(original.influence.rageAppliedAndUpgraded);
            Assert.Equal("t1", copy.influence.token);
            // Assert.Same shows the copy is shallow for jTargets: both epicenters hold one JArray.
            Assert.Same(original.jTargets, copy.jTargets);
        }

        [Fact]
        public void ASingletonIsRegisteredOnAwakeAndClearedOnDestroy()
        {
            var go = new GameObject("Analytics");
            var analytics = go.AddComponent<Analytics>();
            Assert.True(Analytics.DoesInstanceExist());
            Assert.Same(analytics, SingletonMonoBehaviour<Analytics>.Instance);

            Object.Destroy(go);
            // Object.Destroy takes effect only at the end of a frame, so one frame is stepped
            // before the instance is checked again.
            EngineLoop.Step();
            Assert.False(Analytics.DoesInstanceExist());
            Assert.Null(Analytics.Instance);
        }
    }
}
