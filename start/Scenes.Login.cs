// The first run, login and the connection's life: the scene data their code reads.
// A build whose SceneLoader has loadTutorial unchecked is what the start gives when its environment says TUTORIAL=off.
using System;

public static partial class Scenes
{
    static partial void WireLogin()
    {
        // The event results page: one reward entry in its panel, whose ticket sprites are indexed by ticket type.
        var results = Find<EventResultsScreenUIManager>();
        results.eventResultsPanel = Hidden(results, "eventResultsPanel");
        results.rewardItem = Child<EventRewardListItem>(results.eventResultsPanel.transform, "rewardItem");
        FillIndexedArrays(results.rewardItem);
        if (Environment.GetEnvironmentVariable("TUTORIAL") == "off") Find<SceneLoader>().loadTutorial = false;
    }
}
