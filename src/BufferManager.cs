using System.Collections.Generic;

/// <summary>
/// Values kept in memory for the whole run of the application (they outlive scene loads).
/// </summary>
public static class BufferManager
{
	private static readonly Dictionary<string, object> vars = new Dictionary<string, object>();

	/// <summary>
	/// The stored value, or the type's default when nothing was stored under the key.
	/// </summary>
	public static T GetVar<T>(string key)
	{
		object value;
		return vars.TryGetValue(key, out value) ? (T)value : default(T);
	}

	public static void SetVar(string key, object value)
	{
		vars[key] = value;
	}
}
