using System;
using System.Collections;

namespace OBTAVEL.SceneManagement
{
	/// <summary>
	/// Work a transition runs step by step before the next scene loads.
	/// </summary>
	public interface ILoadable : IDisposable
	{
		string identifier { get; }
		bool isDone { get; }
		float progress { get; }
		IEnumerator GetEnumerator();
		string GetProgressBytesString();
	}
}
