/*
 * Spawns battle and reward visual effects from pooled prefabs. Projectiles and point effects fly
 * along curved paths driven by coroutines, and the curve's control point sets the arc. Each prefab
 * is chosen by card type, faction index or card id. Spawned projectiles are returned to the pool
 * when they land. Most battle effects do nothing when the BattleManager has battle animation
 * turned off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EffectManager : Singleton<EffectManager>
{
    [System.Serializable]
    public class CardSpecificPrefab
    {
        public int cardID;
        public Transform prefab;
    }

    /// <summary>
    /// The faction arrays are indexed by (int)card.faction, so their order must match the faction
    /// enum.
    /// </summary>
    public Transform[] factionProjectiles;
    public Transform[] factionExplosions;

    public Transform[] factionBuffCastEffects;
    public Transform[] factionHexCastEffects;

    public Transform[] factionBuffHitEffects;
    public Transform[] factionHexHitEffects;

    public CardSpecificPrefab[] cardSpecificCastEffects;

    public Transform stackingProjectile;
    public Transform stackingExplosion;
    public Transform creatureProjectile;
    public Transform creatureExplosion;

    public Transform battleDeathParticle;

    public Transform coinFeedbackParticle;
    public GameObject areaClearEffect;
    public GameObject regionClearEffect;

    public AbilityEffectText abilityEffectText;
    public StackingCardEffect stackingCardEffect;

    public Transform pointEffect;
    public Transform candyProjectile;

    /// <summary>
    /// Static, so every instance shares them. Together they stagger projectiles fired close
    /// together in time.
    /// </summary>
    static int projectileOffset;
    static float lastProjectileTime;

    public void FireProjectile(Vector3 origin, Vector3 destination, Card card)
    {
        if(!Singleton<BattleManager>.Instance.showBattleAnimation) return;
        StartCoroutine(ProjectileAnimation(origin, destination, card));
    }

    /// <summary>
    /// Picks the audio and the projectile and explosion prefabs by card type. It flies the
    /// projectile to the midpoint-based control point, despawns it, plays the hit sound, then
    /// spawns an explosion with a random yaw and despawns it 2 s later. Card types other than
    /// StackCard, Creature and Character stop the coroutine before anything is spawned.
    /// </summary>
    IEnumerator ProjectileAnimation(Vector3 origin, Vector3 destination, Card card)
    {
        AudioEffect hitEffect = null;
        Transform projectilePrefab = null;
        Transform explosionPrefab = null;

        if(card.cardType == CardType.StackCard)
        {
            SingletonPersistent<AudioManager>.Instance.soulCardProjectileFire.Play();
            hitEffect = SingletonPersistent<AudioManager>.Instance.soulCardProjectileHit;
            projectilePrefab = stackingProjectile;
            explosionPrefab = stackingExplosion;
        }
        else if(card.cardType == CardType.Creature)
        {
            SingletonPersistent<AudioManager>.Instance.creatureProjectileFire.Play();
            hitEffect = SingletonPersistent<AudioManager>.Instance.creatureProjectileHit;
            projectilePrefab = creatureProjectile;
            explosionPrefab = creatureExplosion;
        }
        else if(card.cardType == CardType.Character)
        {
            int factionIndex = (int)card.faction;
            // A negative faction index only logs a message; the prefabs are left unset.
            if(factionIndex >= 0)
            {
                SingletonPersistent<AudioManager>.Instance.factionProjectileFire[factionIndex].Play();
                hitEffect = SingletonPersistent<AudioManager>.Instance.factionProjectileHit[factionIndex];
                projectilePrefab = factionProjectiles[factionIndex];
                explosionPrefab = factionExplosions[factionIndex];
            }
            else
            {
                Debug.Log("invalid: " + card.cardName + " / " + card.cardType);
            }
        }
        else
        {
            yield break;
        }

        Transform projectile = PoolBoss.SpawnInPool(projectilePrefab, origin, Quaternion.identity);

        float duration = SingletonPersistent<GameManager>.Instance.projectileMoveTime;

        // The timer resets only when more than a second has passed since the last reset, not since
        // the last shot. Within one second, shots therefore keep cycling offsets.
        if(Mathf.Abs(Time.time - lastProjectileTime) > 1)
        {
            projectileOffset = 1;
            lastProjectileTime = Time.time;
        }

        Vector3 arc = Vector3.Lerp(origin, destination, 0.5f);
        // (projectileOffset % 3) - 1 cycles 0, +1, -1 after a reset to 1. Successive shots bend 0,
        // +10 and -10 units in x, then repeat.
        arc.x += ((projectileOffset % 3) - 1) * 10;
        projectileOffset += 1;


        yield return StartCoroutine(Auto.CurveTo(projectile, arc, destination, duration, Ease.Linear));
        PoolBoss.Despawn(projectile);

        if(hitEffect != null) hitEffect.Play();

        Transform explosion = PoolBoss.SpawnInPool(explosionPrefab, destination, Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0));
        yield return new WaitForSeconds(2f);
        PoolBoss.Despawn(explosion);
    }

    /// <summary>
    /// Returns the random flight time, 0.5 to 1 s, so the caller can time what follows to the
    /// landing.
    /// </summary>
    public float FireCandyProjectile(Vector3 origin)
    {
        float duration = UnityEngine.Random.Range(0.5f, 1);
        StartCoroutine(FirePointAnimation(candyProjectile, origin, new Vector3(5.2f, 54f), duration));
        return duration;
    }


    public float FirePointEffect(Vector3 origin)
    {
        float duration = UnityEngine.Random.Range(0.5f, 1);
        StartCoroutine(FirePointAnimation(pointEffect, origin, new Vector3(0f, 50f), duration));
        return duration;
    }

    IEnumerator FirePointAnimation(Transform prefab, Vector3 origin, Vector3 destination, float duration)
    {
        // Copies origin's z into destination, so the flight stays in the origin's depth plane.
        destination.z = origin.z;

        Vector3 control = (destination - origin);
        // (-y, x) is the in-plane perpendicular of the flight direction. The control point lies
        // off the midpoint by up to 50 units on either side, so each flight bows differently.
        control = new Vector3(-control.y, control.x);
        control.Normalize();
        control *= UnityEngine.Random.Range(-50f, 50f);
        control = Vector3.Lerp(origin, destination, 0.5f) + control;


        Transform projectile = PoolBoss.SpawnInPool(prefab, origin, Quaternion.identity);
        yield return StartCoroutine(Auto.CurveTo(projectile, control, destination, duration, Ease.Linear));
        PoolBoss.Despawn(projectile);
    }

    public void SpawnAreaCompleteEffect(Vector3 targetPoint){
    }

    public void SpawnRegionCompleteEffect(Vector3 targetPoint){
    }

    /// <summary>
    /// Pulls the particle 5 units toward negative z and overrides the default rotation with (-90,
    /// 0, 0).
    /// </summary>
    public void SpawnCoinFeedbackParticle(Vector3 targetPoint)
    {
        targetPoint.z -= 5;
        StartCoroutine(DelayedSpawn(coinFeedbackParticle, targetPoint, -90,0,0));
    }

    /// <summary>
    /// Calling this only builds an iterator. The caller must pass it to StartCoroutine for the wait
    /// and the firing to happen.
    /// </summary>
    public IEnumerator FireProjectileDelayed(Vector3 origin, Vector3 destination, Card card, float delay)
    {
        yield return new WaitForSeconds(delay);
        FireProjectile(origin, destination, card);
    }

    /// <summary>
    /// Waits half the projectile move time before spawning.
    /// </summary>
    IEnumerator DelayedSpawn(Transform prefab, Vector3 position, float defaultX = 0, float defaultY = 90, float defaultZ = -90)
    {
        yield return new WaitForSeconds(SingletonPersistent<GameManager>.Instance.projectileMoveTime / 2);
        PoolBoss.SpawnInPool(prefab, position, Quaternion.Euler(defaultX, defaultY, defaultZ));
    }

    

    public void FireAbility(Vector3 origin, Vector3 destination)
    {


    }

    /// <summary>
    /// A null ability makes the caster card shake instead of spawning an effect. Otherwise a
    /// per-card prefab from cardSpecificCastEffects takes precedence, using the first matching id.
    /// Without one, buff or hex abilities fall back to the caster's faction cast effect, and any
    /// other ability type spawns nothing.
    /// </summary>
    public void ShowAbilityCastEffect(BattleFormationCardItem caster, Ability ability)
    {
        if(!Singleton<BattleManager>.Instance.showBattleAnimation) return;

        if(ability == null)
        {
            caster.ShakeCard();
            return;
        }

        Transform abilityCharacter = null;

        if(cardSpecificCastEffects != null)
        {
            for(int i = 0; i < cardSpecificCastEffects.Length; i++)
            {
                if(caster.myCard.cardID == cardSpecificCastEffects[i].cardID)
                {
                    abilityCharacter = cardSpecificCastEffects[i].prefab;
                    break;
                }
            }
        }

        if(abilityCharacter == null)
        {
            switch(ability.abilityType)
            {
                case AbilityType.StartBuff:
                case AbilityType.BattleBuff:
                    abilityCharacter = factionBuffCastEffects[(int)caster.myCard.faction];
                    break;

                case AbilityType.StartHex:
                case AbilityType.BattleHex:
                    abilityCharacter = factionHexCastEffects[(int)caster.myCard.faction];
                    break;
            }
        }

        if(abilityCharacter != null)
        {
            PoolBoss.SpawnInPool(abilityCharacter, caster.transform.position, abilityCharacter.localRotation);
        }
    }

    /// <summary>
    /// Returns true only when a hit effect was spawned. That happens for buff and hex ability types
    /// with a non-null faction prefab; every other case returns false.
    /// </summary>
    public bool ShowAbilityHitEffect(BattleFormationCardItem target, Ability ability)
    {
        if(!Singleton<BattleManager>.Instance.showBattleAnimation) return false;

        Transform abilityHit = null;

        switch(ability.abilityType)
        {
            case AbilityType.StartBuff:
            case AbilityType.BattleBuff:
                abilityHit = factionBuffHitEffects[(int)target.myCard.faction];
                break;
            case AbilityType.StartHex:
            case AbilityType.BattleHex:
                abilityHit = factionHexHitEffects[(int)target.myCard.faction];
                break;
        }

        if(abilityHit != null)
        {
            PoolBoss.SpawnInPool(abilityHit, target.transform.position, Quaternion.identity);
            return true;
        }

        return false;
    }

    /// <summary>
    /// After the delay, spawns the death particle 3 units toward negative z from origin. It
    /// downsamples the card's sprite into a 48x64 texture and hands that texture to the particle
    /// system to emit.
    /// </summary>
    public IEnumerator SpawnDeathParticle(Transform origin, float delay, BattleFormationCardItem bc) 
    {
		yield return new UnityEngine.WaitForSeconds(delay);
		GameObject g = (GameObject)UnityEngine.Object.Instantiate(battleDeathParticle.gameObject, new Vector3(origin.position.x, origin.position.y, origin.position.z - 3), UnityEngine.Quaternion.Euler(0, 0, 0));
		ParticlePlayground.PlaygroundParticlesC pp =g.GetComponentInChildren<ParticlePlayground.PlaygroundParticlesC>();
		Vector3 offset = new Vector3(-24, -20, 0);
		Sprite mySprite = SingletonPersistent<GameManager>.Instance.cardSprites[bc.myCard.cardID];
		// PVP creature and event battles read cardSprites; every other battle type reads
		// collectionSprites.
		if(Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPCreatureBattle || Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle)
		{
			mySprite = SingletonPersistent<GameManager>.Instance.cardSprites[bc.myCard.cardID];	
		}
		else
		{
			mySprite = SingletonPersistent<GameManager>.Instance.collectionSprites[bc.myCard.cardID];
		}
		// Unfilled entries of newPixels keep the default all-zero Color, which is fully
		// transparent.
		Texture2D testTexture = new Texture2D(48, 64);
		Color[] pixels = mySprite.texture.GetPixels((int)mySprite.textureRect.x, (int)mySprite.textureRect.y, (int)mySprite.textureRect.width, (int)mySprite.textureRect.height);
		Color[] newPixels = new Color[48 * 64];

		for(int i = 0; i < newPixels.Length; i++)
		{
			int cellLoc = 0;		
			// Roughly scales 140 source columns to 48 (140/48 ≈ 2.9167), using the target
			// column i % 48.
			int cellCol = (int)(2.9167f * (i % 48));
			// The source row is multiplied by 140 below, so the read assumes rows of the sprite's
			// rectangle are 140 pixels wide. Example: i = 50 gives column (int)(2.9167 * 2) = 5,
			// row (int)1.9167 = 1, cellLoc 5 + 140 = 145.
			int cellRow = (int)(1.9167f * (i / 48));	
			cellLoc = cellCol + (cellRow * 140);
			// Stops as soon as an index passes the end of the source pixels; every later target
			// pixel stays transparent.
			if(cellLoc >= pixels.Length) break;
			newPixels[i] = pixels[cellLoc];
		}
		testTexture.SetPixels(newPixels);
		testTexture.Apply();
		ParticlePlayground.PlaygroundParticlesC.Add(pp, testTexture, 0.2f, offset, "BattleDeathParticle", pp.transform);
		pp.Emit(true);
	}

    public void SpawnAbilityEffectText(Vector3 pos, Ability ability)
    {
        AbilityEffectText.Spawn(abilityEffectText, pos, ability);
    }

    public void SpawnAbilityEffectText(Vector3 pos, List<Ability> abilities)
    {
        AbilityEffectText.Spawn(abilityEffectText, pos, abilities);
    }

    public void SpawnStackingCardEffect(Vector3 pos, Card card)
    {
        StackingCardEffect.Spawn(stackingCardEffect, pos, card);
    }
    public void SpawnStackingCardEffects(Vector3 pos, Card card, int count)
    {
        // At most 8 effects are spawned; a count of zero or less spawns none.
        if(count > 8) count = 8;
        for(; count > 0; count--)
        {
            SpawnStackingCardEffect(pos, card);
        }
    }
}
