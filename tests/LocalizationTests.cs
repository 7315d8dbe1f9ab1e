/*
 * Exercises the localization layer. The constructor starts the framework before every test, and
 * most tests restart it over a folder of sound bundle files written by Bundles. They then advance
 * simulated time with Host.Run or Host.Frame and check the active language, whether the language
 * bundle is ready, and which clip LocalizationManager.GetSound returns. A clip's length tells
 * which bundle answered. The later tests drive the CSV reader and the language UI components
 * through Languages.SetLanguage and simulated clicks.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using OBTAVEL;
using OBTAVEL.AssetBundles;
using OBTAVEL.Localization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Languages;

/// <summary>
/// Tests in one xUnit collection never run in parallel with each other, and the state used here,
/// such as LocalizationManager and Languages, is reached through static members.
/// </summary>
[Collection("engine")]
public class LocalizationTests
{
	const string Hash = "0123456789abcdef0123456789abcdef";

	/// <summary>
	/// xUnit builds a new instance for each test, so this start runs before every test, including
	/// those that call no start of their own.
	/// </summary>
	public LocalizationTests() { Framework.Start(); }

	// A folder of sound bundles: (file name, its lines after the header).
	static string Bundles(params (string file, string lines)[] bundles)
	{
		string dir = Path.Combine(Application.persistentDataPath, "bundles");
		Directory.CreateDirectory(dir);
		foreach (var b in bundles)
			File.WriteAllText(Path.Combine(dir, b.file), "bundle " + b.file + "\n" + b.lines + "\n");
		return dir;
	}

	static string StandardBundles()
	{
		// Two language bundles give "hello" different lengths, 1 for English and 2 for Russian,
		// plus an English nonlanguage bundle with a 0.2 "click" clip.
		return Bundles(("English.locale", "clip hello 1"), ("Russian.locale", "clip hello 2"), ("Englishnonlanguage.locale", "clip click 0.2"));
	}

	static Sprite Flag(string name) { return new Sprite { name = name }; }

	[Fact]
	public void BundlesLoadTheDeviceLanguageOrElseEnglish()
	{
		var loaded = new List<Language>();
		// OnLanguageLoaded is reached through the type, so it is static, and the handler is
		// removed in finally so the list stops receiving events after this test.
		LocalizationManager.OnLanguageLoaded += loaded.Add;
		try
		{
			// Only English bundles exist and the setup callback reports a German device, so the
			// assertions expect the fallback to English.
			Framework.Start(Bundles(("English.locale", "clip hello 1"), ("Englishnonlanguage.locale", "clip click 0.2")),
				s => Host.SystemLanguage = SystemLanguage.German);
			Host.Run(0.5f);
			Assert.Equal(Language.English, Languages.GetLanguage());
			Assert.True(LocalizationManager.storage.IsLanguageReady());
			Assert.Equal(1f, LocalizationManager.GetSound("hello").length, 3);
			Assert.NotNull(LocalizationManager.GetSound("click"));
			Assert.Contains(Language.English, loaded);
		}
		finally
		{
			LocalizationManager.OnLanguageLoaded -= loaded.Add;
		}
	}

	[Fact]
	public void AChosenLanguageIsRememberedAndItsBundleReplacesTheSounds()
	{
		Framework.Start(StandardBundles());
		Host.Run(0.5f);
		Assert.Equal(1f, LocalizationManager.GetSound("hello").length, 3);
		Languages.SetLanguage(Language.Russian);
		// The switch is not instant: readiness drops at once and returns only after further
		// frames, when "hello" has the Russian length 2.
		Assert.False(LocalizationManager.storage.IsLanguageReady());
		Host.Run(0.5f);
		Assert.True(LocalizationManager.storage.IsLanguageReady());
		Assert.Equal(2f, LocalizationManager.GetSound("hello").length, 3);
		// The choice is kept as an override: asked about the English default, Languages answers
		// Russian.
		Assert.Equal(Language.Russian, Languages.GetOverrideLanguage(Language.English));

		// A choice the example quits on before the next frame is saved by the quit.
		Languages.SetLanguage(Language.English);
		// The example program reads commands from the reader. The preferences file is then
		// expected to hold a tab-separated line with the key OBTAVEL_Language, an "s" field and
		// English.
		Example.Program.Commands(new StringReader("quit"));
		Assert.Contains("OBTAVEL_Language\ts\tEnglish", File.ReadAllLines(Path.Combine(Application.persistentDataPath, "playerprefs.txt")));
	}

	[Fact]
	public void ALanguageTheManifestLacksGivesEnglishOrKeepsTheLoadedOne()
	{
		string dir = StandardBundles();
		// The manifest file named "Android" lists only english.locale and turkish.locale, each
		// followed by Hash; Russian.locale is still on disk but absent from it.
		File.WriteAllText(Path.Combine(dir, "Android"), "bundle Android\nbundle english.locale " + Hash + "\nbundle turkish.locale " + Hash + "\n");
		Framework.Start(dir, s =>
		{
			// With manifest_state set to CheckLanguages and the device reporting Russian, the
			// assertions expect English at start, and expect a later switch to Russian to leave
			// English and its "hello" of length 1 in place.
			BundlesManager.settings.manifest_state = ManifestLogic.CheckLanguages;
			Host.SystemLanguage = SystemLanguage.Russian;
		});
		Host.Run(0.5f);
		Assert.Equal(Language.English, Languages.GetLanguage());
		Languages.SetLanguage(Language.Russian);
		Host.Run(0.5f);
		Assert.Equal(Language.English, Languages.GetLanguage());
		Assert.Equal(1f, LocalizationManager.GetSound("hello").length, 3);
	}

	[Fact]
	public void OnlyTheLanguageBundleMakesItReady_AFailedSwitchKeepsTheLoadedOne_AFreedOneLoadsAgain()
	{
		Framework.Start(Bundles(("Englishnonlanguage.locale", "clip click 0.2")));
		Host.Run(0.5f);
		Assert.NotNull(LocalizationManager.GetSound("click"));
		// The nonlanguage bundle's "click" loads, yet the storage is not ready: readiness follows
		// the language bundle alone.
		Assert.False(LocalizationManager.storage.IsLanguageReady());

		Framework.Start(Bundles(("English.locale", "clip hello 1"), ("Englishnonlanguage.locale", "clip click 0.2")));
		Host.Run(0.5f);
		var storage = (LocalizationBundles)LocalizationManager.storage;
		// After the restart with English.locale added, a switch to Russian is expected to fail and
		// leave English active and ready.
		Languages.SetLanguage(Language.Russian);
		Host.Run(0.5f);
		Assert.Equal(Language.English, Languages.GetLanguage());
		Assert.True(storage.IsLanguageReady());

		// After the language bundle is freed, setting the already active English again loads it
		// once more, which brings back readiness and "hello".
		storage.LanguageBundleFreeMemory();
		Languages.SetLanguage(Language.English);
		Host.Run(0.5f);
		Assert.True(storage.IsLanguageReady());
		Assert.Equal(1f, LocalizationManager.GetSound("hello").length, 3);
	}

	[Fact]
	public void SoundsComeFromTheLanguageThenCommonSoundsThenResources()
	{
		LocalizationStorage storage = LocalizationManager.storage;
		AudioClip own = Framework.Clip("x", 1f);
		// AddSound puts "x" in both sound sets, and GetSound returns the language set's clip. "y"
		// exists only as a registered resource with length 3, and "z" exists nowhere, which gives
		// null and a log line.
		storage.AddSound(Framework.Clip("x", 2f), storage.nonlanguage_sounds);
		storage.AddSound(own, storage.language_sounds);
		Host.RegisterResource("y", Framework.Clip("y", 3f));
		Assert.Same(own, LocalizationManager.GetSound("x"));
		Assert.Equal(3f, LocalizationManager.GetSound("y").length, 3);
		Assert.Null(LocalizationManager.GetSound("z"));
		Assert.Contains(Framework.Log, l => l.Contains("'z' is not found"));
	}

	[Fact]
	public void TheDeviceLanguageCountsWhenTheGameHasItAndNothingWasChosen()
	{
		Host.SystemLanguage = SystemLanguage.German;
		// Traced: with a German device, false gives German but true gives English; a Russian
		// device with true gives Russian; an Unknown device gives English.
		Assert.Equal(Language.German, Languages.DetectLanguage(false));
		Assert.Equal(Language.English, Languages.DetectLanguage(true));
		Assert.Equal(Language.German, Languages.GetOverrideLanguage(Language.German));
		Host.SystemLanguage = SystemLanguage.Russian;
		Assert.Equal(Language.Russian, Languages.DetectLanguage(true));
		Host.SystemLanguage = SystemLanguage.Unknown;
		Assert.Equal(Language.English, Languages.DetectLanguage(false));
	}

	[Fact]
	public void CsvReaderTypesCellsKeepsQuotedCommasAndSkipsRowsWithoutAKey()
	{
		// Trace: "hello" gets int 3, float 2.5 and a quoted text that keeps its comma, and its row
		// ends in \r\n. ",skipped" has an empty key, and the blank line is dropped. "bye" keeps
		// "x" as a string, loses the backslash in a\b and drops the fifth cell beyond the header,
		// so it has 4 entries. "short" has 2 cells and 2 entries, which makes 3 rows.
		var rows = CSVReader.Read("key,count,rate,text\nhello,3,2.5,\"Hi, you\"\r\n,skipped\n\nbye,1,x,a\\b,extra\nshort,2");
		Assert.Equal(3, rows.Count);
		Assert.Equal(3, rows[0]["count"]);
		Assert.Equal(2.5f, rows[0]["rate"]);
		Assert.Equal("Hi, you", rows[0]["text"]);
		Assert.Equal("x", rows[1]["rate"]);
		Assert.Equal("ab", rows[1]["text"]);
		Assert.Equal(4, rows[1].Count);
		Assert.Equal(2, rows[2].Count);
		Assert.Empty(CSVReader.Read("key,count"));
		var culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a comma is its decimal separator
		// The rate still parses as 2.5 under de-DE, so number parsing does not follow the current
		// culture. The finally restores the thread's culture for later tests.
		try { Assert.Equal(2.5f, CSVReader.Read("key,rate\nhello,2.5")[0]["rate"]); }
		finally { CultureInfo.CurrentCulture = culture; }
	}

	[Fact]
	public void LangButtonShowsTheLoadedLanguagesFlag()
	{
		var go = new GameObject("flag");
		// The object stays inactive until lang_array is set, because Unity calls Awake and
		// OnEnable on a component only once its object is active.
		go.SetActive(false);
		var image = go.AddComponent<Image>();
		var button = go.AddComponent<OBTAVEL.Linker.LangButton>();
		Sprite en = Flag("English"), ru = Flag("russian");
		// "Flag" matches no language and is logged, the null entry is passed over, and lowercase
		// "russian" still maps to Russian, as the later switch shows.
		button.lang_array = new[] { en, ru, Flag("Flag"), null };
		go.SetActive(true);
		Assert.Same(en, image.sprite);
		Assert.Contains("LangButton: Key are not language Flag", Framework.Log);
		Languages.SetLanguage(Language.Russian);
		Assert.Same(ru, image.sprite);
		Assert.Null(button.GetLangSprite(Language.German));
		// While the object is inactive a language change is not applied, so the image keeps the
		// Russian flag.
		go.SetActive(false);
		Languages.SetLanguage(Language.English);
		Assert.Same(ru, image.sprite);
	}

	static OBTAVEL.Linker.LangToggle LangToggle(Language lang, ToggleGroup group, Transform parent = null)
	{
		var go = new GameObject(lang.ToString());
		go.SetActive(false);
		go.transform.SetParent(parent);
		go.AddComponent<Toggle>().group = group;
		var toggle = go.AddComponent<OBTAVEL.Linker.LangToggle>();
		toggle.lang = lang;
		go.SetActive(true);
		return toggle;
	}

	[Fact]
	public void LangTogglesSwitchTheLanguageOnlyWhenThePlayerTurnsOneOn()
	{
		Framework.Start(Path.Combine(System.AppContext.BaseDirectory, "data"));
		var group = new GameObject("langs").AddComponent<ToggleGroup>();
		var en = LangToggle(Language.English, group);
		var ru = LangToggle(Language.Russian, group);
		var de = LangToggle(Language.German, group);
		Assert.False(de.gameObject.activeSelf);
		// One frame lets the English toggle turn on to match the active language.
		// GetOverrideLanguage(German) returning German shows that no choice was stored by that.
		Host.Frame();
		Assert.True(en.GetComponent<Toggle>().isOn);
		Assert.Equal(Language.German, Languages.GetOverrideLanguage(Language.German));
		Host.Click(ru.gameObject);
		Assert.Equal(Language.Russian, Languages.GetLanguage());
		Assert.False(en.GetComponent<Toggle>().isOn);
		Host.Run(0.5f); // the example's Russian voice lines
		Assert.Equal(2.5f, LocalizationManager.GetSound("hp-1").length, 3);
	}

	[Fact]
	public void SlidingPanelSlidesOutByItsSizeAndScrollsToTheActiveLanguage()
	{
		// There are three available languages with Russian, the middle one, chosen, so scrolling
		// to it gives a normalized position of 0.5.
		Framework.Start(setup: s => s.available_languages = new[] { Language.English, Language.Russian, Language.Turkish });
		Languages.SetLanguage(Language.Russian);
		var go = new GameObject("panel", typeof(RectTransform));
		go.SetActive(false);
		((RectTransform)go.transform).sizeDelta = new Vector2(200, 100);
		var panel = go.AddComponent<OBTAVEL.Linker.SlidingPanel>();
		panel.slide_direction = new Vector2(0, 1);
		panel.Rotator = (RectTransform)new GameObject("arrow", typeof(RectTransform)).transform;
		var scroll = new GameObject("scroll", typeof(RectTransform));
		scroll.transform.SetParent(go.transform);
		var scroller = scroll.AddComponent<ScrollRect>();
		scroller.horizontal = false;
		var content = new GameObject("content", typeof(RectTransform));
		content.transform.SetParent(scroll.transform);
		((RectTransform)content.transform).sizeDelta = new Vector2(100, 300);
		scroller.content = (RectTransform)content.transform;
		foreach (Language lang in OBTAVELSettings.settings.available_languages)
			LangToggle(lang, null, content.transform);
		go.SetActive(true);
		Host.Frame();
		Assert.Equal(0f, go.transform.localPosition.y);
		// ShowMenu toggles the panel. The first call slides it out by its 100-unit height times
		// slide_direction y (1) and turns the arrow 180 degrees; the second call slides it back to
		// 0.
		panel.ShowMenu();
		Host.Run(0.6f);
		Assert.Equal(100f, go.transform.localPosition.y, 2);
		Assert.Equal(180f, Mathf.Abs(panel.Rotator.localEulerAngles.z), 1);
		Assert.Equal(0.5f, scroller.verticalNormalizedPosition, 3);
		panel.ShowMenu();
		Host.Run(0.6f);
		Assert.Equal(0f, go.transform.localPosition.y, 2);
	}

	[Fact]
	public void BundleProgressShowsTheLoadAndTheTargetLanguagesFlag()
	{
		Framework.Start(StandardBundles());
		Host.Run(0.5f);
		var go = new GameObject("flag");
		go.SetActive(false);
		var image = go.AddComponent<Image>();
		Sprite ru = Flag("Russian");
		go.AddComponent<OBTAVEL.Linker.LangButton>().lang_array = new[] { Flag("English"), ru };
		var bar = go.AddComponent<OBTAVEL.Linker.LanguageBundleProgress>();
		bar.progress = new GameObject("bar").AddComponent<Image>();
		bar.percent = new GameObject("percent").AddComponent<Text>();
		go.SetActive(true);
		Assert.False(bar.progress.enabled);
		Host.Frame(); // the English bundle is loaded: full bar, blank text
		Assert.Equal(1f, bar.progress.fillAmount);
		Assert.Equal(" ", bar.percent.text);
		// Starting the Russian load greys the button image at once and shows the bar with the
		// target language's flag, taken from the LangButton on the same object.
		Languages.SetLanguage(Language.Russian);
		Assert.Equal(Color.grey, image.color);
		Assert.True(bar.progress.enabled);
		Assert.Same(ru, bar.progress.sprite);
		Host.Frame();
		Assert.Equal("0%", bar.percent.text);
		Assert.Equal(0f, bar.progress.fillAmount);
		Host.Run(0.3f); // loaded: the button comes back
		Assert.Equal(" ", bar.percent.text);
		Assert.Equal(Color.white, image.color);
		Assert.False(bar.progress.enabled);
		Assert.Null(bar.progress.sprite);

		// After a plain start with no bundle folder, a newly added LanguageBundleProgress is
		// expected to turn itself off.
		Framework.Start();
		var off = new GameObject("off").AddComponent<OBTAVEL.Linker.LanguageBundleProgress>();
		Assert.False(off.enabled);
	}
}
