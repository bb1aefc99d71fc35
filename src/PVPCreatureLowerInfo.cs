/*
 * Stores the creature index it is given; the lower background image is not changed here.
 */
using UnityEngine;

using UnityEngine.UI;

public class PVPCreatureLowerInfo : MonoBehaviour {

    public Image lowerBackground;

    private int myCreatureID = -1;

    public void AssignCreatureInfo(int creatureIndex)
    {
        myCreatureID = creatureIndex;
    }


}
