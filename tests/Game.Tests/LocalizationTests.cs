/*
 * Checks that custom translations load from CSV folders and that keywords are found in
 * descriptions. English adds entries to the English string tables. Csv writes a CSV for a locale
 * code under the custom localizations folder, or only returns its path. LoadLocales spawns
 * LocalesLoader with the saved language pointing past the locales that already exist, so the
 * custom locale it adds is the one selected. Text then resolves strings through the selected
 * locale. Indexes clears KeywordParser's cached item keywords and installs new keyword and item
 * indexes for the parser to read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Metadata;
using UnityEngine.Localization.Settings;
using Xunit;

public class LocalizationTests : GameTest, IDisposable
{
    /// <summary>
    /// Selects the first available locale again before the base cleanup, so a custom locale chosen
    /// by one test does not carry into the next.
    /// </summary>
    void IDisposable.Dispose()
    {
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[0];
        Dispose();
    }

    private static void English(string table, params (string key, string value)[] entries)
    {
        // Each entry goes into the table of that name for the "en" locale.
        foreach (var (key, value) in entries)
            LocalizationSettings.StringDatabase.GetTable(table, LocalizationSettings.AvailableLocales.GetLocale("en")).AddEntry(key, value);
    }

    private static string Csv(string code, string table, string content = null)
    {
        // CreateDirectory also succeeds when the folder already exists. It returns the folder,
        // which the file path is built from.
        string folder = Directory.CreateDirectory(Path.Combine(CustomLocalizationsManager.GetCustomLocalizationsFoldersPath(), code)).FullName;
        // Without content, no file is written and only the path comes back. The template test
        // fills that path later by copying.
        if (content != null)
            File.WriteAllText(Path.Combine(folder, table + ".csv"), content);
        return Path.Combine(folder, table + ".csv");
    }

    // The game's start: LocalesLoader adds a locale per custom folder, then the saved language (the new one) is applied
    private static Locale LoadLocales(string code)
    {
        // The locale count is the index the next added locale will take, so the saved language
        // points at the custom locale the loader adds.
        PlayerPrefs.SetInt("Language", LocalizationSettings.AvailableLocales.Locales.Count);
        Spawn<LocalesLoader>();
        RunFrames(2);
        return LocalizationSettings.AvailableLocales.GetLocale(code);
    }

    /// <summary>
    /// Resolves through whichever locale is selected at call time, so after LoadLocales it returns
    /// the custom strings.
    /// </summary>
    private static string Text(string table, string key) => new LocalizedString(table, key).GetLocalizedString();

    /// <summary>
    /// The keyword's title and text read the same entry.
    /// </summary>
    private static KeywordScriptableObject Keyword(string table, string key) =>
        Asset<KeywordScriptableObject>(null, ("keywordText", new LocalizedString(table, key)), ("keywordTitle", new LocalizedString(table, key)));

    /// <summary>
    /// talentDescription comes first, followed by any extra fields, such as keyword lists.
    /// </summary>
    private static TalentInstance Talent(string table, string key, params (string, object)[] fields) =>
        new TalentInstance(Asset<TalentScriptableObject>(null, [("talentDescription", new LocalizedString(table, key)), .. fields]));

    // The game's keyword and item indexes (KeywordParser makes the item keywords once per process: they are made anew)
    private static void Indexes(KeywordScriptableObject[] keywords, params ItemScriptableObject[] items)
    {
        ((List<KeywordScriptableObject>)typeof(KeywordParser).GetField("generatedItemKeywords", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        // This runs after the cached item keywords are cleared, so the parser builds item keywords
        // from the new item index.
        Constants(config =>
        {
            config.keywordIndex = Index<KeywordIndex, KeywordScriptableObject>(keywords);
            config.itemIndex = Index<ItemIndex, ItemScriptableObject>(items);
        });
    }

    /// <summary>
    /// Each entry gets a new Guid string as its id.
    /// </summary>
    private static TIndex Index<TIndex, T>(T[] assets) where TIndex : AbstractIndex<T> where T : UnityEngine.Object =>
        Asset<TIndex>(null, ("entries", assets.Select(asset => new AbstractIndex<T>.IndexEntry { guid = Guid.NewGuid().ToString(), asset = asset }).ToList()));

    [Fact]
    public void ACustomTranslationCsvBecomesALocaleAndItsStrings()
    {
        English("LocJob", ("play", "Play"), ("quote", "Say \"hi\", then go"), ("lines", "one\ntwo"));
        // Quoted fields follow CSV rules. A doubled quote stands for one quote, and a quoted field
        // may hold commas and line breaks, as the three assertions below expect.
        Csv("qaa", "LocJob", "Key,Value\nplay,Jouer\nquote,\"Dis \"\"salut\"\", puis va\"\nlines,\"un\ndeux, trois\"\n");

        Locale locale = LoadLocales("qaa");

        Assert.Same(locale, LocalizationSettings.SelectedLocale);
        // The custom locale is expected to fall back to English.
        Assert.Equal("en", locale.Metadata.GetMetadata<FallbackLocale>().Locale.Identifier.Code);
        Assert.Equal("Jouer", Text("LocJob", "play"));
        Assert.Equal("Dis \"salut\", puis va", Text("LocJob", "quote"));
        Assert.Equal("un\ndeux, trois", Text("LocJob", "lines"));
    }

    [Fact]
    public void WhatACustomTranslationLacksFallsBackToEnglish()
    {
        English("LocPartial", ("a", "A"), ("b", "B"), ("c", "C"));
        English("LocMissing", ("m", "M"));
        // "lonely" has no comma and no value. The test expects it to be skipped while c after it
        // still loads. b is absent, and LocMissing has no CSV at all, so both fall back to
        // English.
        Csv("qab", "LocPartial", "Key,Value\na,Ah\nlonely\nc,Ce\n");

        LoadLocales("qab");

        Assert.Equal(new[] { "Ah", "B", "Ce", "M" },
            new[] { Text("LocPartial", "a"), Text("LocPartial", "b"), Text("LocPartial", "c"), Text("LocMissing", "m") });
    }

    [Fact]
    public void AGeneratedTemplateReadsBackAsTheSameStrings()
    {
        var entries = new[] { ("plain", "Plain"), ("comma", "a, b"), ("quote", "say \"q\""), ("lines", "x\ny") };
        English("LocTemplate", entries);
        // Creates the qac folder with no file in it and returns where the file will go.
        string custom = Csv("qac", "LocTemplate");

        LoadLocales("qac");
        // Loading an empty custom folder is expected to write an English template under
        // Localization Templates. Copied in as the custom file, it must read back each English
        // value, including the comma, the quotes and the line break.
        File.Copy(Path.Combine(DataPath, "Localization Templates", "en", "LocTemplate.csv"), custom);

        foreach (var (key, value) in entries)
            Assert.Equal(value, CustomLocalizationsManager.GetCustomStringTable("LocTemplate", LocalizationSettings.SelectedLocale).GetEntry(key).Value);
    }

    [Fact]
    public void KeywordsAreFoundWhereAWordOfTheEnglishDescriptionStarts()
    {
        // The text tests where words start. In "Burn,heal", heal follows a comma. fire appears
        // only inside "Sunfire". foe is left out because burn names it as mutually exclusive, and
        // shield is blacklisted by the talent. Net comes from the item's name, and taunt is added
        // directly.
        English("LocKeywords", ("burn", "burn"), ("heal", "heal"), ("foe", "foe"), ("fire", "fire"), ("shield", "shield"), ("taunt", "taunt"),
            ("net", "Net"), ("text", "Burn,heal the foe. Sunfire and shield. Throw a net."));
        KeywordScriptableObject burn = Keyword("LocKeywords", "burn"), foe = Keyword("LocKeywords", "foe"), shield = Keyword("LocKeywords", "shield");
        Set(burn, ("mutuallyExclusiveWording", foe));
        Indexes(new[] { burn, Keyword("LocKeywords", "heal"), foe, Keyword("LocKeywords", "fire"), shield },
            Asset<ItemScriptableObject>(null, ("itemName", new LocalizedString("LocKeywords", "net"))));
        TalentInstance talent = Talent("LocKeywords", "text", ("additionalKeywords", new List<KeywordScriptableObject> { Keyword("LocKeywords", "taunt") }),
            ("blacklistKeywords", new List<KeywordScriptableObject> { shield }));

        List<KeywordScriptableObject> found = KeywordParser.GetKeywordsInDescription(talent);

        // The keywords are expected in the order they appear in the text, with the additional
        // keyword last.
        Assert.Equal(new[] { "burn", "heal", "Net", "taunt" }, found.Select(keyword => keyword.KeywordText.GetLocalizedString()));
    }

    [Fact]
    public void KeywordsAreBoldedInThePlayersLanguage()
    {
        English("LocBold", ("burn", "burn"), ("heal", "heal"), ("text", "Heal, then burn."));
        Csv("qad", "LocBold", "Key,Value\nburn,brûle\nheal,soigne\ntext,\"Soigne, puis brûle.\"\n");
        LoadLocales("qad");
        Indexes(new[] { Keyword("LocBold", "burn"), Keyword("LocBold", "heal") });

        // Matching uses the selected locale's strings. The lowercase keyword "soigne" is expected
        // to bold "Soigne" with its capital kept.
        Assert.Equal("<b>Soigne</b>, puis <b>brûle</b>.", KeywordParser.GetDescriptionWithKeywordsHighlighted(Talent("LocBold", "text")));
    }
}
