using System.Collections.Generic;

/// <summary>
/// A list to draw random items from.
/// </summary>
public class RandomList<T>
{
	private readonly List<T> items;

	public RandomList(List<T> items)
	{
		this.items = items;
	}

	public T Get()
	{
		return items[UnityEngine.Random.Range(0, items.Count)];
	}
}
