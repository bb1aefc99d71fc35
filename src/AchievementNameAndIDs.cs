/*
 * Serializable record pairing a privately serialized name with Game Center and Google Play IDs.
 */
using UnityEngine;

[System.Serializable]
public class AchievementNameAndIDs
{
    [SerializeField]
    private string nameFromEnum;
    
    public string GameCenterID;
    public string GooglePlayServicesID;
}
