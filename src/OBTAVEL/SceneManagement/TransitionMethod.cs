namespace OBTAVEL.SceneManagement
{
	/// <summary>
	/// How a scene switch covers the screen; Default takes the method from the settings.
	/// </summary>
	public enum TransitionMethod
	{
		Default,
		Immediately,
		Fade
	}
}
