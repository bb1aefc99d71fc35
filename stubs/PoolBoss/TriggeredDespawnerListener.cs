// Stand-in for Core GameKit's TriggeredDespawnerListener: the base of components told when their object is despawned by a despawner.
using UnityEngine;

public class TriggeredDespawnerListener : MonoBehaviour
{
    public virtual void Despawning(TriggeredSpawner.EventType eType, Transform transDespawning)
    {
    }
}
