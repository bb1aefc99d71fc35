using System;
using UnityEngine;

namespace TextFx.LegacyContent.Demo
{
	/// <summary>
	/// Serializable so demo entries can be edited and saved in the inspector.
	/// </summary>
	[Serializable]
	public class BasicEffectData
	{
		/// <summary>
		/// The effect with random characters with their order
		/// </summary>
		public EffectManager m_effect_random;

		/// <summary>
		/// The effect with all characters synchronized
		/// </summary>
		public EffectManager m_effect_sync;

		/// <summary>
		/// Effect name
		/// </summary>
		public string m_name;
	}
}
