// The local battle: a build with the server battle off is a GameManager prefab with serverBattle
// unchecked; the start gives one when its environment says SERVER_BATTLE=off.
using System;
using UnityEngine;

public static partial class Scenes
{
    static partial void WireLocalBattle()
    {
        if (Environment.GetEnvironmentVariable("SERVER_BATTLE") == "off")
            Find<SceneLoader>().gameManagerPrefab.GetComponent<GameManager>().serverBattle = false;
    }
}
