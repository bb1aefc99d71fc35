// Stand-in for Core GameKit's TriggeredSpawner: only its EventType enum is named by the game (no value is used).
using UnityEngine;

public class TriggeredSpawner : MonoBehaviour
{
    public enum EventType { }
}
