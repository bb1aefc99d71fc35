// The local battle and the battle generator, in a build whose GameManager has serverBattle off: a quest's
// battle fought by BattleManagerLocal round by round to its result, and the generator's fake PvP battle.
using System;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;
using State = BattleUIManager.BattleUIState;

public class LocalBattleTests
{
    static BattleUIManager BattleUI { get { return Play.Get<BattleUIManager>(); } }

    // Home, then the server battle off (as the prefab value of such a build), then the current quest's battle screen.
    static Play ToLocalQuest(Action data)
    {
        Play play = new Play(data).ToHome();
        Play.Game.serverBattle = false;
        play.Tap("HomeScreenUIManager.PathButtonPressed");
        play.Tap("JourneyLocatorController.OnPress");
        play.RunUntil(() => BattleUI.GetUIState() == State.ReadyToBattle && !Play.Get<Battle3DUIManager>().CardsAppearing, what: "the quest's battle screen");
        return play;
    }

    // Presses Confirm to start or go on, and again at each round's pause, until the battle ends.
    static void Fight(Play play, Func<bool> end)
    {
        do
        {
            play.Tap("BattleUIManager.ConfirmPressed");
            play.RunUntil(() => end() || BattleUI.GetUIState() == State.BattlePaused, 60, "the round's end");
        } while (!end());
    }

    [Fact]
    public void AQuestBattlePlaysLocallyRoundByRoundToItsAreaKillWin()
    {
        using (Play play = ToLocalQuest(() => Server.Tables["MetaPVE"]["1"]["cardlevel"] = 3L))
        {
            // Quest 0: card 0 (at level 3 here), card 6 and five stack cards; three kills clear its area.
            var enemies = Play.Get<BattleManager>().opponentBattleGrid.Cast<BattleFormationCardItem>().Where(c => c != null && c.myBattleState == CardBattleStateType.Alive);
            Assert.Equal(new[] { 0, 6, 0 }, enemies.Select(c => c.myCard.cardID));
            Assert.Equal(3, enemies.First().myCard.level);
            int energy = play.Account.QuestEnergy;
            // The first round ends in a pause, the cards hit showing their health; Confirm goes on to the win.
            play.Tap("BattleUIManager.ConfirmPressed");
            play.RunUntil(() => BattleUI.GetUIState() == State.BattlePaused, 60, "the first round's pause");
            Assert.InRange(Play.Game.playerStats.currentAreaCardsKilled, 1, 2);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<BattleFormationCardItem>(), c => Play.Shown(c.myCardHealthBar.gameObject));
            Fight(play, () => Play.Shown(BattleUI.battleResultQuestAreaClear));
            Assert.True(Play.Shown(BattleUI.battleResultsPanel));
            Assert.Equal(3, Play.Game.playerStats.currentAreaCardsKilled);
            // The server was asked for nothing: no energy taken, the quest not cleared there.
            Assert.Equal(energy, play.Account.QuestEnergy);
            Assert.Equal(0, play.Account.Quest);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void ALostLocalQuestBattleReturnsToTheMap()
    {
        // Card 6 of quest 0 made far stronger than the player's cards, hitting all of them.
        Action strong = () => { var card = Server.Tables["Cards"]["6"]; card["attack"] = card["defense"] = card["health"] = 9999L; card["range"] = (long)RangeType.All; };
        using (Play play = ToLocalQuest(strong))
        {
            Fight(play, () => BattleUI.GetUIState() == State.Hidden);
            Assert.True(Play.Shown(Play.Get<PVPCreatureScreenUIManager>().journeyPanel));
            Assert.True(Play.Game.playerStats.currentAreaCardsKilled < 3);
            // A loss stays on the quest lost.
            Assert.Equal(0, Play.Get<BattleManagerLocal>().myCurrentQuest.QuestID);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TheGeneratorBuildsAStatMatchedFormationWhoseFakePvpBattleRunsLocally()
    {
        using (Play play = new Play().ToHome())
        {
            GameManager game = Play.Game;
            game.serverBattle = false;
            float pvpEnergy = game.playerStats.currentPvPEnergy;
            play.Tap("HomeScreenUIManager.PathButtonPressed");
            play.Tap("QuestNodeController.LoadBattleGenerator");
            // Each slot gets a card whose attack (x1.5 for Medium range past the front row) plus defense is within
            // 200 +- 60 %, or, where no card is, the nearest one.
            Card[] deck = game.masterCharacterDeck.Where(c => c.isEnabled).ToArray();
            Func<Card, int, int> off = (c, slot) => Mathf.RoundToInt(Mathf.Abs(200 - (c.attack * (c.range == RangeType.Medium && slot >= game.formationColumns ? 1.5f : 1f) + c.defense)));
            Assert.Equal(15, game.opponentFormation.Count);
            foreach (var slot in game.opponentFormation)
            {
                int index = slot.Key.row * game.formationColumns + slot.Key.column, best = deck.Min(c => off(c, index));
                Assert.Contains(slot.Value, deck);
                if (best <= 120) Assert.InRange(off(slot.Value, index), 0, 120);
                else Assert.Equal(best, off(slot.Value, index));
            }
            play.RunUntil(() => BattleUI.GetUIState() == State.PVPBattleResult, 120, "the fake PvP battle's result");
            Assert.True(Play.Shown(BattleUI.PVPWinPanel) || Play.Shown(BattleUI.PVPLosePanel));
            Assert.Equal(pvpEnergy - game.pvpCreatureBattleEnergyCost, game.playerStats.currentPvPEnergy);
            Assert.Empty(play.Errors);
        }
    }
}
