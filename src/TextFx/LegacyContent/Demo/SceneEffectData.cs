using System;
using UnityEngine;

namespace TextFx.LegacyContent.Demo
{
	/// <summary>
	/// Serializable for inspector editing; holds one synchronized effect and its offset.
	/// </summary>
	[Serializable]
	public class SceneEffectData
	{
		/// <summary>
		/// The effect with all characters synchronized
		/// </summary>
		public EffectManager m_effect_sync;

		/// <summary>
		/// Effect name
		/// </summary>
		public string m_name;

		/// <summary>
		/// The position offset
		/// </summary>
		public Vector3 m_position_offset;
	}
}
