using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Battle scene root: the opening of each tutorial mission, once the persons and cards are on the field.
/// </summary>
public partial class Battle : SingletonMonoBehaviour<Battle>
{
    /// <summary>
    /// The trainer's opening lines of the mission (finishedTutorMissions counts the missions before it). The first
    /// mission welcomes the player, then points the hand at the nearest dynamite: until its move is taken only that
    /// cell can be chosen. The second introduces the decks and points at a shuriken, the third at a rage potion, the
    /// fourth says that rage will help and the fifth that a win opens the arena. The first round's input comes with
    /// the line that asks for a move.
    /// </summary>
    private void Tutorial_AfterPersonsAndCardsSetOnField()
    {
        int mission = SingletonMonoBehaviour<Player>.Instance.state.selfInfo.finishedTutorMissions.Count;
        switch (mission)
        {
            case 0:
                ShowEnemyTutorialReplica(TutorialEnemyReplica.Welcome, true, r =>
                    Tutorial_PointAtCell(TutorialEnemyReplica.TakeExplosion, new List<BattleItem> { BattleItem.EXPLOSION, BattleItem.SHURIKEN }, true));
                break;
            case 1:
                ShowEnemyTutorialReplica(TutorialEnemyReplica.CardsOnField, true, cardsOnFieldReplica =>
                {
                    HandClicking.Instance.Show(menu.playerCardsRoot.position);
                    ShowEnemyTutorialReplica(TutorialEnemyReplica.PlayerDeck, true, playerDeckReplica =>
                    {
                        HandClicking.Instance.Show(menu.enemyCardsRoot.position);
                        ShowEnemyTutorialReplica(TutorialEnemyReplica.EnemyDeck, true, enemyDeckReplica =>
                        {
                            HandClicking.Instance.Hide();
                            Tutorial_PointAtCell(TutorialEnemyReplica.TakeSureken, new List<BattleItem> { BattleItem.SHURIKEN }, false);
                        });
                    });
                });
                break;
            case 2:
                Tutorial_PointAtCell(TutorialEnemyReplica.Rage, new List<BattleItem> { BattleItem.TOTEM_RAGE_POTION }, false);
                break;
            case 3:
                GiveInputAndRound(false);
                ShowEnemyTutorialReplica(TutorialEnemyReplica.RageWillHelp);
                break;
            default:
                ShowEnemyTutorialReplica(TutorialEnemyReplica.WinToUnlockArena, true, r => GiveInputAndRound(false));
                break;
        }
    }

    /// <summary>
    /// Gives the round's input and shows the line while the hand points at the nearest cell with the first of the items
    /// that the field holds; with onlyThatCell no other cell can be chosen until the line ends (the move is taken).
    /// </summary>
    private void Tutorial_PointAtCell(TutorialEnemyReplica replica, List<BattleItem> items, bool onlyThatCell)
    {
        Cell cell = null;
        for (int i = 0; i < items.Count && cell == null; ++i)
        {
            cell = field.GetNearestCellWithItemType(GetPlayer().GetCellUnderBody(), new List<BattleItem> { items[i] });
        }
        if (cell != null)
        {
            if (onlyThatCell)
            {
                tutorialCell = cell;
            }
            HandClicking.Instance.Show(cell.transform.position.GetPointOnCanvas(camera, App.Instance.mainCamera, App.Instance.canvas), false);
        }
        GiveInputAndRound(false);
        ShowEnemyTutorialReplica(replica, true, r =>
        {
            tutorialCell = null;
            HandClicking.Instance.Hide();
        });
    }
}
