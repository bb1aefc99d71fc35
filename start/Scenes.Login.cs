// The first run, login and the connection's life (jobs J1-J3, J10, J31): the scene data their code reads.
public static partial class Scenes
{
    static partial void WireLogin()
    {
        // The event results page: one reward entry, whose ticket sprites are indexed by ticket type.
        var results = Find<EventResultsScreenUIManager>();
        results.rewardItem = Child<EventRewardListItem>(results, "rewardItem");
        FillIndexedArrays(results.rewardItem);
    }
}
