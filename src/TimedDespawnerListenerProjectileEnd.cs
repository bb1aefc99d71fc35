/*
 * Overrides Despawning with an empty body, so despawn notifications reaching this listener do
 * nothing.
 */
using UnityEngine;

public class TimedDespawnerListenerProjectileEnd : TriggeredDespawnerListener
{
    public override void Despawning(TriggeredSpawner.EventType eType, Transform transDespawning)
    {
    }

}
