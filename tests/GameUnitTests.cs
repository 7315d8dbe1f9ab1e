using System.Reflection;
using OBTAVEL;
using OBTAVEL.Localization;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class GameUnitTests
{
	public GameUnitTests() { Host.Reset(); }

	[Fact]
	public void Probe()
	{
		if (LocalizationManager.storage == null)
			typeof(LocalizationManager).GetProperty("storage").SetValue(null, new LocalizationStorage());
		Host.RegisterResource("x1", AudioClip.Create("x1", 44100, 1, 44100, false));
		float len = AudioController.PlaySound("x1", StreamGroup.VOICE, 1, false);
		Assert.Equal(1f, len, 3);
		Assert.True(AudioController.IsSoundPlaying("x1"));
		Host.Run(1.2f);
		Assert.False(AudioController.IsSoundPlaying("x1"));
	}
	[Fact]
	public void Probe2() { Probe(); }
}
