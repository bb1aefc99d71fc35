/*
 * Wraps the Everyplay recording SDK: Initialize sets device limits, and paired start/stop calls
 * record a duel or a pack opening and attach metadata when recording stops. Every recording call
 * checks IsRecordingSupported first. StartDuelRecording stores the start time that
 * StopDuelRecording uses for battle_length, so a stop must follow its start.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EveryPlayManager : SingletonPersistent<EveryPlayManager>
{
    private DateTime startBattleTime;
    private TimeSpan timeInBattle;

    // Use this for initialization
    void Start ()
    {
    }

    public void Initialize()
    {
        // Single-core devices are excluded, and devices with 512 MB or less of system memory are
        // flagged as low-memory.
        Everyplay.SetDisableSingleCoreDevices(true);
        if (SystemInfo.systemMemorySize <= 512)
        {
            Everyplay.SetLowMemoryDevice(true);
        }
    }

    public void ViewLastRecording()
    {
    }

    public void ShowShareInterface()
    {
        if (IsRecordingSupported())
        {
            Everyplay.ShowSharingModal();
        }
    }

    //This calls the Everyplay UI to bring up main options UI
    public void ShowEveryPlayInterface()
    {
        Everyplay.Show();
    }

    public void StartDuelRecording()
    {
        if (IsRecordingSupported())
        {
            Everyplay.StartRecording();
            startBattleTime = DateTime.UtcNow;
        }
    }

    public bool IsRecordingSupported()
    {
        return Everyplay.IsRecordingSupported();
    }

    /// <summary>
    /// _points picks the event label: -1 means a key duel, a positive value is written as points
    /// earned (3 gives "3 points earned"), and zero or any other negative gives a plain duel.
    /// </summary>
    public void StopDuelRecording(int _points)
    {
        if (IsRecordingSupported())
        {
            timeInBattle = (DateTime.UtcNow - startBattleTime);

            Dictionary<string, object> metaData = new Dictionary<string, object>();
            metaData.Add("battle_length", timeInBattle.TotalMilliseconds);
            metaData.Add("user_id", SingletonPersistent<GameManager>.Instance.playerStats.customerServiceID);
            metaData.Add("user_name", SingletonPersistent<GameManager>.Instance.playerStats.playerName);
            if (_points == -1)
            {
                metaData.Add("event", "Duel for Key");
            }
            else if(_points > 0)
            {
                metaData.Add("event", _points.ToString() + " points earned");
            }
            else
            {
                metaData.Add("event", "Player Duel");
            }
            

            Everyplay.StopRecording();
            Everyplay.SetMetadata(metaData);
        }
    }

    public void StartPackOpeningRecording()
    {
        if (IsRecordingSupported())
        {
            Everyplay.StartRecording();
        }
    }

    /// <summary>
    /// Only 4- and 5-star pulls add an event label; other star counts send metadata without one.
    /// battle_length is fixed at 0.
    /// </summary>
    public void StopPackOpeningRecording(int _stars)
    {
        if (IsRecordingSupported())
        {
            Dictionary<string, object> metaData = new Dictionary<string, object>();
            metaData.Add("battle_length", 0.0);
            metaData.Add("user_id", SingletonPersistent<GameManager>.Instance.playerStats.customerServiceID);
            metaData.Add("user_name", SingletonPersistent<GameManager>.Instance.playerStats.playerName);
            if (_stars == 4)
            {
                metaData.Add("event", "4-star Card!");
            }
            else if (_stars == 5)
            {
                metaData.Add("event", "5-star Card!!!");
            }

            Everyplay.StopRecording();
            Everyplay.SetMetadata(metaData);
        }
    }
}
