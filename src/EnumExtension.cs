using System;

/// <summary>
/// Enum helpers missing from Unity's .NET 3.5 profile.
/// </summary>
public static class EnumExtension
{
	/// <summary>
	/// Parses an exact (case-sensitive) member name; an unknown name gives false and default(T)
	/// instead of throwing.
	/// </summary>
	public static bool EnumTryParse<T>(string value, out T result) where T : struct
	{
		result = default(T);
		if (string.IsNullOrEmpty(value) || !Enum.IsDefined(typeof(T), value))
		{
			return false;
		}
		result = (T)Enum.Parse(typeof(T), value);
		return true;
	}
}
