using UnityEngine;

/// <summary>
/// Pooled stack card that flies off a hit stack: it leaves at a random upward angle, spins, falls
/// and fades, then returns itself to the pool after animateTime.
/// </summary>
public class StackingCardEffect : MonoBehaviour
{

	public float animateTime = 0.6f;
	public SpriteRenderer cardSprite;
	public float flySpeed = 2f;
	public float gravity = 6f;
	/// <summary>
	/// Most degrees per second either way.
	/// </summary>
	public float spinSpeed = 360f;

	private float time = 0;
	private Vector3 velocity;
	private float spin;

	/// <summary>
	/// The card's stack card sprite is shown; each spawn gets its own angle, so the up to eight
	/// cards of one hit fan out.
	/// </summary>
	public static void Spawn(StackingCardEffect prefab, Vector3 pos, Card card)
	{
		Transform t = PoolBoss.Spawn(prefab.transform, pos, Quaternion.identity, PoolBoss.Instance.transform);
		StackingCardEffect sce = t.GetComponent<StackingCardEffect> ();
		sce.SetCard (card);
	}

	private void SetCard(Card card)
	{
		Sprite sprite;
		if (SingletonPersistent<GameManager>.Instance.stackCardSprites.TryGetValue (card.cardID, out sprite)) {
			cardSprite.sprite = sprite;
		}
		velocity = Quaternion.Euler (0, 0, Random.Range (-45f, 45f)) * Vector3.up * flySpeed;
		spin = Random.Range (-spinSpeed, spinSpeed);
		// A pooled instance comes back with the pose and fade of its last use.
		transform.localRotation = Quaternion.identity;
		SetAlpha (1);
		time = 0;
	}

	void Update()
	{
		time += Time.deltaTime;
		if (time < animateTime) {
			velocity += Vector3.down * gravity * Time.deltaTime;
			transform.position += velocity * Time.deltaTime;
			transform.Rotate (0, 0, spin * Time.deltaTime);
			SetAlpha (1 - time / animateTime);
		}
		else
		{
			PoolBoss.Despawn(transform);
		}
	}

	private void SetAlpha(float alpha)
	{
		Color c = cardSprite.color;
		c.a = alpha;
		cardSprite.color = c;
	}
}
