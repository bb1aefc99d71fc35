// GameManager's pricing rules, as the enhance, sell and evolve screens compute them.
using UnityEngine;
using Xunit;

public class RuleTests
{
    static GameManager Manager()
    {
        EngineHost.Reset();
        return new GameObject("GameManager").AddComponent<GameManager>();
    }

    [Fact]
    public void EnhanceCostIsChargedPerLevelBand()
    {
        GameManager gm = Manager();
        // Levels are charged by band. From 8 to 12: 8→9 and 9→10 cost 75 each, and 10→11 and 11→12
        // cost 150 each. From 1 to 70: nine levels at 75, then ten levels in each band at 150,
        // 225, 350, 700 and 1400. Equal levels cost 0.
        Assert.Equal(2 * 75 + 2 * 150, gm.ComputeEnhanceCost(8, 12));
        Assert.Equal(0, gm.ComputeEnhanceCost(12, 12));
        Assert.Equal(9 * 75 + 10 * 150 + 10 * 225 + 10 * 350 + 10 * 700 + 10 * 1400, gm.ComputeEnhanceCost(1, 70));
    }

    [Fact]
    public void SellPriceAddsRarityDeckCostAndHalfTheEnhanceSpent()
    {
        GameManager gm = Manager();
        // For rarity 3 the expected sum has 300, and deck cost 4 adds 60. Enhancing from 1 to 11
        // costs 9 * 75 + 150 = 825, and half of that is 412 with integer division, for a total of
        // 772.
        Assert.Equal(2 * 150 + 4 * 15 + (9 * 75 + 150) / 2, gm.ComputeSellPrice(new Card { rarity = 3, deckCost = 4, level = 11 }));
    }
}
