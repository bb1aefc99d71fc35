/*
 * Shows a pooled floating label with an ability's effect as a signed percentage. Spawn takes an
 * instance from PoolBoss and calls SetPercentage, which writes the label, starts the scale and
 * move coroutines and resets the shared timer. Update then fades everything through alphaCurve and
 * despawns the instance after animateTime.
 */
using UnityEngine;

public class AbilityEffectText : MonoBehaviour
{

	public float animateTime;
	public AnimationCurve alphaCurve;
	public SpriteRenderer[] sprites;
	public TextMesh[] texts;
	public float textMoveAmount;

	private float time = 0;

	public static void Spawn(AbilityEffectText prefab, Vector3 pos, Ability ability)
	{
		Transform t = PoolBoss.Spawn(prefab.transform, pos, Quaternion.identity, PoolBoss.Instance.transform);
		AbilityEffectText aet = t.GetComponent<AbilityEffectText> ();
		aet.SetPercentage (ability.abilityEffectPercentage);
	}

	public static void Spawn(AbilityEffectText prefab, Vector3 pos, System.Collections.Generic.List<Ability> abilities)
	{
		Transform t = PoolBoss.Spawn(prefab.transform, pos, Quaternion.identity, PoolBoss.Instance.transform);
		AbilityEffectText aet = t.GetComponent<AbilityEffectText> ();
		// Each multiplier adds its offset from 1, so 1.2 and 1.15 give 1.35, which is clamped to
		// 1.3 and shown as +30%. An empty list stays at 1.
		float p = 1;
		for (int i = 0; i < abilities.Count; i++) {
			p += abilities [i].abilityEffectPercentage-1;
		}
		p = Mathf.Clamp (p, 0.7f, 1.3f);
		aet.SetPercentage (p);
	}

	private void SetPercentage(float p)
	{
		int percent;
		string pString;
		// Exactly 1 takes the else branch and shows -0%. A value of 0.85 rounds to 15 and shows
		// -15%.
		if (p > 1) {
			percent = Mathf.RoundToInt((p-1) * 100);
			pString = '+' + percent.ToString () + '%';
		} else {
			percent = Mathf.RoundToInt((1-p) * 100);
			pString = '-' + percent.ToString () + '%';
		}

		for (int i = 0; i < texts.Length; i++) {
			texts [i].text = pString;
		}
		for (int i = 0; i < sprites.Length; i++) {
			StartCoroutine(Auto.ScaleFrom (sprites [i].transform, sprites [i].transform.localScale*0.5f, animateTime));
		}
		// Only the first text moves, so at least one text is needed. It slides by textMoveAmount,
		// upward for gains and downward for losses, centred on y 0.
		Transform textTransform = texts [0].transform;
		Vector3 pos = textTransform.localPosition;
		pos.y = 0;
		Vector3 diff = new Vector3(0, p > 1 ? textMoveAmount : -textMoveAmount);
		textTransform.localPosition = pos-diff*0.5f;
		StartCoroutine(Auto.MoveTo (textTransform, pos + diff*0.5f, animateTime));

		// Alpha and timer are reset because pooled instances come back holding the values from
		// their last run.
		SetAlpha (1);
		time = 0;
	}

	void Update()
	{
		time += Time.deltaTime;
		if (time < animateTime) {
			SetAlpha(alphaCurve.Evaluate(time/animateTime));
		}
		else
		{
			PoolBoss.Despawn(transform);
		}
	}

	private void SetAlpha(float alpha)
	{
		Color c;
		for (int i = 0; i < sprites.Length; i++) {
			c = sprites [i].color;
			c.a = alpha;
			sprites [i].color = c;
		}
		for (int i = 0; i < texts.Length; i++) {
			c = texts [i].color;
			c.a = alpha;
			texts [i].color = c;
		}
	}
}
