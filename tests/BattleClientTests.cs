/*
 * Checks the battle client's building blocks on their own, with no server involved. Each test adds
 * components to new GameObjects, feeds them JSON or direct calls, and asserts on their state and
 * callbacks. Where a result needs animation or timer frames, the test drives the engine with
 * EngineLoop.RunUntil under a limit, or with RunFor. Each test unloads the scene in its finally
 * block, so the objects it made do not reach the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The client rules that Battle rests on: the field's cells, its shift, a person's health and buffs, the turn timer, the pools' callbacks.</summary>
    public class BattleClientTests
    {
        /// <summary>
        /// Builds a width-by-height field from JSON cells listed column by column. A fireball sits
        /// only at (width - 1, 0) and every other cell has item_id 0, so a 4-by-2 field has its
        /// fireball at (3, 0). The tap callback does nothing.
        /// </summary>
        static Field NewField(int width, int height)
        {
            var cells = new JArray();
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    cells.Add(new JObject { ["x"] = x, ["y"] = y, ["item_id"] = x == width - 1 && y == 0 ? (int)BattleItem.FIREBALL : 0 });
            var field = new GameObject("Field").AddComponent<Field>();
            field.CreateField(cells, c => { }, 0, 0);
            field.CreateItems(cells);
            return field;
        }

        [Fact]
        public void OnlyCellsInTheShownMoveRangeCanBeTapped_RadiusQueriesAreSquareRings_FaceDownItemsTurnUp()
        {
            try
            {
                var chosen = new List<string>();
                var cells = new JArray();
                // These cells carry no item_id at all.
                for (int x = 0; x < 7; x++) for (int y = 0; y < 5; y++) cells.Add(new JObject { ["x"] = x, ["y"] = y });
                var field = new GameObject("Field").AddComponent<Field>();
                // The callback records each chosen cell's name, which the field gives as Cell_x_y.
                field.CreateField(cells, c => chosen.Add(c.name), 0, 0);

                Assert.Equal(7, field.Width);
                Assert.Equal(5, field.Height);
                // x runs from 0 to 6, so x = 7 lies past the edge and is expected to give null.
                Assert.Null(field.GetCell(7, 0));
                // A radius query gives only the square ring at that distance. Around (3, 2) with
                // radius 1 that is the 3-by-3 block minus its centre: 8 cells.
                Assert.Equal(8, field.GetCellsAtRadius(3, 2, 1).Count);
                // Around the corner (0, 0), the radius-2 ring is clipped to the grid and leaves
                // (2, 0), (2, 1), (2, 2), (1, 2) and (0, 2): 5 cells.
                Assert.Equal(5, field.GetCellsAtRadius(0, 0, 2).Count);

                // Only one name may reach the callback. Neither (4, 2), tapped with no range
                // shown, nor the centre (3, 2), nor (5, 2) outside radius 1 may choose, and of the
                // three taps on (4, 3) exactly one may.
                field.GetCell(4, 2).Tap();
                field.ShowMoveRange(3, 2, 1, false);
                field.GetCell(3, 2).Tap();
                field.GetCell(5, 2).Tap();
                field.GetCell(4, 3).Tap();
                field.HideMoveRange();
                field.GetCell(4, 3).Tap();
                field.ShowMoveRange(3, 2, 1, true);
                field.GetCell(4, 3).Tap();
                Assert.Equal(new[] { "Cell_4_3" }, chosen);
                // GetXY maps a cell back to its grid position.
                Assert.Equal(4, field.GetXY(field.GetCell(4, 3)).x);

                var added = new List<string>();
                // The callback joins stage, item id, hidden flag and data, so data that is null
                // shows as nothing after the last space.
                field.onItemAddedOnField = (item, stage, data) => added.Add(stage + " " + item.Id + " " + item.Hidden + " " + data);
                // Generating puts a face-down HEAL with token "t" at (1, 1). Showing the same
                // coordinates turns it face up, and each stage calls back once.
                field.GenerateHiddenItems(new JArray(new JObject { ["x"] = 1, ["y"] = 1, ["item_id"] = (int)BattleItem.HEAL, ["token"] = "t" }));
                field.ShowHiddenItems(new JArray(new JObject { ["x"] = 1, ["y"] = 1, ["item_id"] = (int)BattleItem.HEAL }));
                Assert.Equal(new[] { "OnAddHidden HEAL True t", "OnShowHidden HEAL False " }, added);
                // HEAL sits only at (1, 1), so that must be the nearest HEAL cell to (3, 3).
                Assert.Equal(field.GetCell(1, 1), field.GetNearestCellWithItemType(field.GetCell(3, 3), new List<BattleItem> { BattleItem.HEAL }));
            }
            finally
            {
                EngineLoop.UnloadScene();
            }
        }

        [Fact]
        public void ShiftDropsTheFirstColumn_CarriesAttachedPersons_LeavesDetachedOnesStanding_AndCallsBack()
        {
            try
            {
                // The 4-by-2 field has its fireball at (3, 0).
                var field = NewField(4, 2);
                var carried = new GameObject("Carried").AddComponent<Person>();
                var standing = new GameObject("Standing").AddComponent<Person>();
                // One person stands on column 2 and one on column 0, the column about to be
                // dropped. Cell (0, 0) also gets an item.
                field.GetCell(2, 1).AttachPerson(carried);
                field.GetCell(0, 1).AttachPerson(standing);
                field.GetCell(0, 0).AttachedItem = new GameObject("Old").AddComponent<Item>();

                // The first column is emptied of items and persons before the shift. This detaches
                // the standing person, which the shift then does not move.
                field.RemoveItemsFromFirstColumn();
                foreach (var cell in field.GetFirstColumnCells()) cell.DetachAllPersons();
                bool shifted = false;
                // The list gives the new last column's items by row: SHIELD at y = 0 and nothing
                // at y = 1. The callback flags the end, and the loop waits up to 5 for it.
                field.Shift(new List<int> { (int)BattleItem.SHIELD, 0 }, () => shifted = true);
                Assert.True(EngineLoop.RunUntil(() => shifted, 5f));

                // The width stays 4 and columns are expected one place to the left: the carried
                // person goes from x = 2 to 1, and the fireball from (3, 0) to (2, 0). The new
                // column at x = 3 is named after its new place, and the detached person is
                // expected at x = 0.
                Assert.Equal(4, field.Width);
                Assert.Equal(1, field.GetXY(carried.GetCellUnderBody()).x);
                Assert.Equal(0, field.GetXY(standing.GetCellUnderBody()).x);
                Assert.Equal(BattleItem.FIREBALL, field.GetCell(2, 0).AttachedItem.Id);
                Assert.Equal(BattleItem.SHIELD, field.GetCell(3, 0).AttachedItem.Id);
                Assert.Null(field.GetCell(3, 1).AttachedItem);
                Assert.Equal("Cell_3_0", field.GetCell(3, 0).name);
                // Exactly one fireball cell may remain, so the shift must not duplicate items.
                Assert.Single(field.GetCellOfType(BattleItem.FIREBALL));
            }
            finally
            {
                EngineLoop.UnloadScene();
            }
        }

        [Fact]
        public void HealthStaysWithinItsBounds_AndBuffStepsCountDownToZeroUntilRemoved()
        {
            try
            {
                var person = new GameObject("Person").AddComponent<Person>();
                // Health is clamped. 30 - 45 gives 0, not -15, and 0 + 150 gives 100, the maximum.
                person.MaxHealth = 100;
                person.Health = 30;
                person.ChangeHealth(-45);
                Assert.Equal(0, person.Health);
                person.ChangeHealth(150);
                Assert.Equal(100, person.Health);

                person.AddBuff(BattleItem.SHIELD, 2, 5, Luck.NONE);
                // Three countdowns from 2 would reach -1. Instead the duration is expected to stop
                // at 0 with the buff still present, so only RemoveBuff takes it away.
                person.DecreaseBuffsDurations();
                person.DecreaseBuffsDurations();
                person.DecreaseBuffsDurations();
                Assert.True(person.HasBuff(BattleItem.SHIELD));
                Assert.Equal(0, person.GetBuffDuration(BattleItem.SHIELD));
                // UpdateBuff on an existing buff resets its duration to 3.
                person.UpdateBuff(BattleItem.SHIELD, 3, 5, Luck.NONE);
                Assert.Equal(3, person.GetBuffDuration(BattleItem.SHIELD));
                person.RemoveBuff(BattleItem.SHIELD);
                Assert.False(person.HasBuff(BattleItem.SHIELD));
            }
            finally
            {
                EngineLoop.UnloadScene();
            }
        }

        [Fact]
        public void TurnTimeoutReportsTheWastedTurnOnce_AndTimesNoTurnWithoutAPeriod()
        {
            try
            {
                var timeout = new GameObject("TurnTimeout").AddComponent<TurnTimeout>();
                int wasted = 0;
                timeout.TimeWastedEvent = () => wasted++;
                // A period of 0 leaves the timer uninitialised, so no turn is timed.
                timeout.Init(DateTime.UtcNow, 0);
                Assert.False(timeout.IsInitialized);
                // Started 29 seconds ago with a 30-second period, about 1 second is left, less the
                // time Init itself takes. Hence the range 0.1 to 1.0.
                timeout.Init(DateTime.UtcNow.AddSeconds(-29), 30);
                Assert.InRange(timeout.GetRemainingTime().TotalSeconds, 0.1, 1.0);
                // The event fires once the time runs out. Running 0.2 longer shows that it fires
                // only once, and the remaining time stays at zero rather than going negative.
                Assert.True(EngineLoop.RunUntil(() => wasted > 0, 5f));
                EngineLoop.RunFor(0.2f);
                Assert.Equal(1, wasted);
                Assert.Equal(TimeSpan.Zero, timeout.GetRemainingTime());
            }
            finally
            {
                EngineLoop.UnloadScene();
            }
        }

        [Fact]
        public void EffectsAndBulletsCallTheirFollowersWithTheirData_ThenGoBackToTheirPools()
        {
            try
            {
                var pools = new GameObject("Pools");
                // Both pools hang on one GameObject.
                var effects = pools.AddComponent<BattleEffectPool>();
                var bullets = pools.AddComponent<BulletPool>();
                var data = new object();
                var called = new List<string>();

                // BigBoot's Damage event is hooked through its specEvents list. Its Landing event
                // is hooked through FollowSpecEvent, which also hands the data back.
                var boot = effects.GetEffect("BigBoot", Vector3.zero, null);
                boot.specEvents.Find(e => e.name == "Damage").onEvent = (fx, o) => called.Add("Damage");
                boot.FollowSpecEvent("Landing", data, (fx, o) => called.Add(o == data ? "Landing" : "wrong data"));
                var cloud = effects.GetEffect("LightningCloud", Vector3.zero, null).GetComponent<LightningCloud>();
                cloud.data = data;
                cloud.onFlashInClouds = (o, c) => called.Add("Flash");
                cloud.onRay = o => called.Add(o == data ? "Ray" : "wrong data");
                // The bullet flies from the origin to (3, 0, 0) and calls onRichTarget with the
                // data when it arrives.
                var bullet = bullets.GetBullet("Fireball", Vector3.zero, new Vector3(3, 0, 0), data);
                bullet.onRichTarget = o => called.Add(o == data ? "Arrived" : "wrong data");

                // The wait holds until all five callbacks have run and BigBoot has gone inactive,
                // which is how its pool takes it back.
                Assert.True(EngineLoop.RunUntil(() => called.Count == 5 && !boot.gameObject.activeSelf, 5f));
                // The callbacks come from separate effects with no fixed order, so the two lists
                // are compared sorted.
                Assert.Equal(new[] { "Arrived", "Damage", "Flash", "Landing", "Ray" }, called.ToArray().OrderBy(s => s));
                Assert.Equal(3f, bullet.transform.position.x);
                // Once BigBoot is returned, none is active, and asking again hands out the very
                // same object.
                Assert.Empty(effects.GetActiveObjects("BigBoot"));
                Assert.Same(boot, effects.GetEffect("BigBoot", Vector3.zero, null));
            }
            finally
            {
                EngineLoop.UnloadScene();
            }
        }
    }
}
