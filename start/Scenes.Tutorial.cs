// The tutorial scene's data (scene 2): TutorialManager's starting stats, decks, formation, scripted battles,
// fake PvP opponent and shop packs, and CutsceneManager's cutscenes, in the plainest form the steps read.
using System;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void WireTutorial()
    {
        var tutorial = Find<TutorialManager>();
        if (tutorial == null) return;
        tutorial.startingPlayerStats = new Player { currentLevel = 1, currentCoins = 5000 };
        // Deck slots 0 and 1 from the IDs; setup puts card 29 in slot 2 and the leader in 3; slots 4-6 take the second faction's cards.
        // Slot 0 is the enhance lesson's card, which it takes to level 30: a rarity 2 card, whose max level that is.
        tutorial.playerCharacterDeckIDs = new[] { 7, 5 };
        // The formation starts with card 29 (deck slot 2) in the front row's middle.
        tutorial.playerFormationCards = Enumerable.Range(0, 15).Select(i => new PlayerFormationCard
            { cardType = i == 2 ? CardType.Character : CardType.None, cardIndex = i == 2 ? 2 : 0, cardQuantity = 1 }).ToArray();
        // The quest battles 0-4 against the quests' formations, fought by card 29 from the front row's column 2: rounds of
        // attacks, kills and moves, each paused for the next tap; the last kill leaves the area to the tutorial's fake
        // "area complete", but quest 4 stops at two kills for the keymaker. Battle 5 is the fake PvP battle, won to its end.
        tutorial.tutorialBattles = new[]
        {
            Quest(Round(Hit(0, 2, 1, true), Hit(1, 3, 2), Move(1, 2)), Round(Hit(0, 2, 3, true), Hit(0, 2, 2, true))),
            Quest(Round(Hit(0, 2, 0, true), Hit(0, 2, 2, true), Hit(0, 2, 4, true))),
            Quest(Round(Hit(0, 2, 1, true), Hit(0, 2, 2, true), Hit(0, 2, 3, true), Move(1, 2)), Round(Hit(0, 2, 2, true))),
            Quest(Round(Hit(0, 2, 1, true), Hit(0, 2, 3, true)), Round(Hit(0, 2, 2, true))),
            Quest(Round(Hit(0, 2, 1, true), Hit(0, 2, 3, true))),
            new TutorialManager.TutorialBattle { battleType = BattleType.PVPEventBattle,
                battleSteps = Round(Hit(0, 2, 1, true), Hit(0, 2, 3, true)).Concat(new[] { Step(BattleAction.EndBattle) }).ToArray() },
        };
        tutorial.tutorialPVPOpponent = new PVPOpponent { formation = Enumerable.Range(0, 15).Select(i => i == 1 ? CardOf(3) : i == 3 ? CardOf(4) : new Card()).ToArray() };
        // The gold pack the tutorial wants bought (300 fishheads) and a candy pack it refuses.
        tutorial.tutorialCardPacks = new[]
        {
            new CardPack { id = 100, name = "Gold Pack", cost = 300, currency = InGameCurrency.Hard, isEnabled = true, isTutorialPack = true, ticket = TicketType.None, quantity = 1 },
            new CardPack { id = 101, name = "Candy Pack", cost = 300, currency = InGameCurrency.Soft, isEnabled = true, isTutorialPack = true, ticket = TicketType.None, priority = 1, quantity = 3 },
        };
        // The HUD's currency texts, which the tutorial reads and writes.
        var hud = Find<HUDUIManager>();
        tutorial.softCurrencyText = hud.coinsText = hud.coinsText ?? Child<Text>(hud, "coinsText");
        tutorial.hardCurrencyText = hud.gemText = hud.gemText ?? Child<Text>(hud, "gemText");
        // The fake deck builder's range hints, one per formation slot, and the deck cards it enables one by one.
        tutorial.deckBuilderRangeSlots = Enumerable.Range(0, 15).Select(i => Child<TutorialRangeSlot>(tutorial, "RangeSlot" + i)).ToList();
        GameObject deckCard = Find<DeckBuilderUIManager>().deckCardItemPrefab;
        if (deckCard.GetComponent<Button>() == null) deckCard.AddComponent<Button>();
        // The cutscenes: the intro's dialogues each play one of its animations; the others have one line.
        var cutscenes = Find<CutsceneManager>();
        GameObject line = Prefab("DialogueText", typeof(TextFx.LegacyContent.EffectManager));
        // The tutorial's pointers: a hand sliding towards what to tap, a glowing arrow, and a title in the player's language.
        Child<TutorialGuideHand>(tutorial, "GuideHand").moveTime = 1f;
        var arrow = Child<TutorialArrowFader>(tutorial, "Arrow", typeof(Image));
        arrow.myImage = arrow.GetComponent<Image>();
        Child<TextFxLocalizer>(cutscenes, "Title").textFxEnglish = line;
        cutscenes.cutscenes = Enum.GetValues(typeof(Cutscene)).Cast<Cutscene>().Where(c => c != Cutscene.None).Select(c => new CutsceneData
        {
            cutsceneName = c.ToString(), cutsceneId = c,
            dialogues = (c == Cutscene.FTUE_Introduction ? Enumerable.Range(0, (int)CutsceneAnimation.Introduction_ShowLeaderCard + 1).Cast<CutsceneAnimation>() : new[] { CutsceneAnimation.None })
                .Select(anim => new DialogueData { textDialogue = line, anim = anim }).ToArray(),
        }).ToArray();
    }

    // A quest battle's rounds: a pause between them, and the end of the round at the end.
    static TutorialManager.TutorialBattle Quest(params BattleStepDetails[][] rounds)
    {
        var steps = rounds.SelectMany((round, i) => round.Concat(new[] { Step(i < rounds.Length - 1 ? BattleAction.Pause : BattleAction.EndRound) }));
        return new TutorialManager.TutorialBattle { battleType = BattleType.QuestBattle, battleSteps = steps.ToArray() };
    }

    static BattleStepDetails Step(BattleAction action) { return new BattleStepDetails(0, 0, 0, action, 0, 0, 0, 0); }

    // A round: the attacks (and kills), then the moves.
    static BattleStepDetails[] Round(params BattleStepDetails[][] actions)
    {
        var steps = actions.SelectMany(a => a).ToList();
        return steps.Where(s => s.action != BattleAction.Move).Concat(new[] { Step(BattleAction.EndOfAttacks) })
            .Concat(steps.Where(s => s.action == BattleAction.Move)).Concat(new[] { Step(BattleAction.EndOfMoves) }).ToArray();
    }

    // An attack from one front-row card on another, and the kill when it kills.
    static BattleStepDetails[] Hit(int player, int column, int targetColumn, bool kill = false)
    {
        var attack = new BattleStepDetails(player, 0, column, BattleAction.Attack, -100, 0, targetColumn, 0);
        if (!kill) return new[] { attack };
        return new[] { attack, new BattleStepDetails(player, 0, column, BattleAction.Kill, 0, 0, targetColumn, 0) };
    }

    // A card moving up from the second row into the empty front-row slot ahead.
    static BattleStepDetails[] Move(int player, int column)
    {
        return new[] { new BattleStepDetails(player, 1, column, BattleAction.Move, 0, 0, column, 0) };
    }

    // A character card of the server's data, as the scene stores it.
    static Card CardOf(int id)
    {
        JsonElement c = Data("Cards").First(row => Int(row, "id") == id);
        return new Card { cardType = CardType.Character, cardID = id, cardName = c.GetProperty("cardname").GetString(), fileName = File(c), level = 1,
            rarity = Int(c, "rarity"), attack = Int(c, "attack"), defense = Int(c, "defense"), health = Int(c, "health"), range = (RangeType)Int(c, "range") };
    }
}
