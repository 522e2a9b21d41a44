/*
 * Once localization has initialised, records the built-in locales, installs CustomTableProvider,
 * then registers a locale for each subfolder of the custom localization folder. The built-in list
 * is captured before the custom locales are added, so templates are generated only for built-in
 * locales.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class LocalesLoader : MonoBehaviour
{
	public static List<Locale> bakedInLocales = new();

	void Start()
	{
		try
		{
			StartCoroutine(this.LoadLocales());
		}
		catch (System.Exception e)
		{
			Debug.LogError(e);
		}
	}

	IEnumerator LoadLocales()
	{
		yield return LocalizationSettings.InitializationOperation;

		foreach (var locale in LocalizationSettings.AvailableLocales.Locales)
		{
			LocalesLoader.bakedInLocales.Add(locale);
		}

		LocalizationSettings.StringDatabase.TableProvider = new CustomTableProvider();
		foreach (var customLocale in GetCustomLocales())
		{
			var newLocale = Locale.CreateLocale(customLocale);
			// This metadata is the marker CustomTableProvider checks, and it points missing
			// entries at English.
			newLocale.Metadata.AddMetadata(new UnityEngine.Localization.Metadata.FallbackLocale(Locale.CreateLocale("en")));
			LocalizationSettings.AvailableLocales.AddLocale(newLocale);
			Debug.Log($"Found custom locale: {newLocale.Identifier}");
		}
		// Runs after the custom locales are registered, so a stored language preference can match
		// one of them.
		LanguageSelectorInjector.LoadPreference();

		yield return CustomLocalizationsManager.GenerateLocalizationTemplates();
	}

	private List<string> GetCustomLocales()
	{
		var customLocalesDir = CustomLocalizationsManager.GetCustomLocalizationsFoldersPath();
		if (!Directory.Exists(customLocalesDir))
		{
			Directory.CreateDirectory(customLocalesDir);
		}

		var customLocales = new List<string>();
		if (Directory.Exists(customLocalesDir))
		{
			foreach (var dir in Directory.GetDirectories(customLocalesDir))
			{
				// The folder name itself becomes the locale code passed to Locale.CreateLocale.
				customLocales.Add(Path.GetFileName(dir));
			}
		}
		else
		{
			Debug.LogWarning("Path does not exist: " + customLocalesDir);
		}
		return customLocales;
	}
}
