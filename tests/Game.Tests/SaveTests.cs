using CardEffectsScripts.TalentsScripts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CardEffectsScripts.TalentsScripts.Items;
using Xunit;

public class SaveTests : MetaTest
{
    [Fact]
    public void RunDeckAndItemsAreSavedAndContinued()
    {
        var token = Asset<TokenScriptableObject>(null, ("tokenEffect", new SpeedTokenEffect()));
        var attack = Asset<AttackScriptableObject>();
        var extra = Asset<AttackScriptableObject>();
        var talent = Asset<TalentScriptableObject>();
        var creature = Creature("{\"maxHealth\":20,\"speed\":4,\"numberOfAttacks\":{\"x\":1,\"y\":1}}",
            ("attacks", new List<ItemProbability<AttackScriptableObject>> { new() { item = attack, probability = 1 } }),
            ("talents", new List<ItemProbability<TalentScriptableObject>> { new() { item = talent, probability = 1 } }));
        var item = Asset<ItemScriptableObject>(null, ("itemEffect", new FruitOfMightItemEffect { tokensToApply = new() { new() { tokenData = token } } }));
        Game(token, attack, extra, talent, creature, item);
        var run = Spawn<RunManager>();
        var pet = new CreatureInstance(creature) { Nickname = "Rex", CurrentHealth = 9 };
        pet.ForceAddTokenInstance(new TokenInstance(token, new TokenInstance.TokenSettings { Amount = 3, NumberOfTurnsLeft = 2 }));
        pet.Mutations.Add(new SpeedMutation(pet, 2));
        pet.Mutations.Add(new AttackMutation(pet, extra));
        run.PlayerCreatures = new() { pet };
        run.PlayerItems = new() { new ItemInstance(item) };
        Run(SaveManager.SaveToDisk());

        Restart(() => run = Spawn<RunManager>());
        var loaded = Assert.Single(run.PlayerCreatures);
        Assert.Same(creature, loaded.CreatureData);
        Assert.Equal(("Rex", 9, 6), (loaded.CreatureName, loaded.CurrentHealth, loaded.Speed));
        Assert.Equal(new[] { attack, extra }, loaded.AttackInstances.Select(a => a.AttackData));
        Assert.All(loaded.AttackInstances, a => Assert.Same(loaded, a.Owner));
        Assert.Same(talent, Assert.Single(loaded.TalentInstances).TalentData);
        var loadedToken = Assert.Single(loaded.TokenInstances);
        Assert.Equal((token, 3, 2), (loadedToken.TokenData, loadedToken.Amount, loadedToken.NumberOfTurnsLeft));
        Assert.IsType<SpeedTokenEffect>(loadedToken.TokenEffect);
        var loadedItem = Assert.Single(run.PlayerItems);
        Assert.Same(item, loadedItem.ItemData);
        Assert.Same(token, Assert.IsType<FruitOfMightItemEffect>(loadedItem.ItemEffect).tokensToApply[0].tokenData);
    }

    [Fact]
    public void TheGlobalSaveOutlivesTheRunSave()
    {
        var creature = Creature();
        var boss = Asset<BossDataScriptableObject>();
        var mode = Asset<GameModeScriptableObject>();
        Game(creature, boss, mode);
        SaveManager.SetGlobalValue("TutorialCompleted", true);
        UnlockablesManager.DiscoverCreature(creature);
        UnlockablesManager.AddVictoriousCreature(creature);
        UnlockablesManager.AddBeatenBoss(boss, mode, 1);
        Run(XpManager.GainXp(300, null));
        SaveManager.SetValue("RunSeed", "seed");
        Run(SaveManager.SaveToDisk());
        SaveManager.DeleteRunSave();
        Assert.Equal("none", SaveManager.GetValue("RunSeed", "none"));

        Restart();
        Assert.False(SaveManager.HasRunSave());
        Assert.Equal((2, 50), (XpManager.CurrentLevel, XpManager.CurrentExperience));
        Assert.Equal(BestiaryCreatureProfile.DiscoveryStatus.Discovered, creature.DiscoveryStatus);
        Assert.Equal(0, UnlockablesManager.GetCreatureVictoryHighestDifficultyLevel(creature));
        Assert.Equal(1, UnlockablesManager.GetBossVictoryHighestDifficultyLevel(boss, mode));

        SaveManager.SetValue("RunSeed", "seed");
        Run(SaveManager.SaveGlobalDataToDisk());
        Assert.False(SaveManager.HasRunSave());
        File.WriteAllText(Path.Combine(DataPath, "dive.dat"), "not a save");
        Restart();
        Assert.Equal("none", SaveManager.GetValue("RunSeed", "none"));
        Assert.Equal(2, XpManager.CurrentLevel);
    }

    [Fact]
    public void AnAssetGoneFromTheGameIsDroppedFromTheSave()
    {
        var kept = Creature();
        var gone = Creature();
        Game(kept, gone);
        SaveManager.SetGlobalValue("TutorialCompleted", true);
        var run = Spawn<RunManager>();
        run.PlayerCreatures = new() { new CreatureInstance(gone), new CreatureInstance(kept) };
        Run(SaveManager.SaveToDisk());

        ConstantsManager.BattleConfig.creatureIndex = Index<CreatureIndex, CreatureScriptableObject>(kept);
        Restart(() => run = Spawn<RunManager>());
        Assert.Equal(1, UnlockablesManager.GetTotalNumberOfDiscoveredCreatures());
        Assert.Equal(BestiaryCreatureProfile.DiscoveryStatus.Discovered, kept.DiscoveryStatus);
        Assert.Contains(run.PlayerCreatures, c => c.CreatureData == kept);
    }

    [Fact]
    public void UnlockAllIsUndoneFromTheBackupOfTheGlobalSave()
    {
        Game();
        XpManager.ForceSetLevel(3);
        Run(SaveManager.BackupUnlockAllGlobalSave());
        Assert.False(File.Exists(Path.Combine(DataPath, "backup_global.dat")));

        Run(SaveManager.SaveGlobalDataToDisk());
        Run(SaveManager.BackupUnlockAllGlobalSave());
        SaveManager.SetGlobalValue("HasUsedUnlockAll", true);
        XpManager.ForceSetLevel(99);
        Run(SaveManager.SaveToDisk());
        Run(SaveManager.RestoreUnlockAllGlobalSaveFromBackup());
        Assert.Equal(3, XpManager.CurrentLevel);
        Restart();
        Assert.Equal(3, XpManager.CurrentLevel);
    }

    [Fact]
    public void SavingKeepsTheBackupsOfTheSevenLatestDays()
    {
        Game();
        string root = Path.Combine(DataPath, "SaveBackups");
        string Day(int daysAgo) => Path.Combine(root, DateTime.Now.AddDays(-daysAgo).ToString("dd-MM-yy", CultureInfo.InvariantCulture));
        foreach (int daysAgo in new[] { 8, 1, 7, 2, 3, 4, 5, 6 })
            Directory.CreateDirectory(Day(daysAgo));
        Directory.CreateDirectory(Path.Combine(root, "notes"));
        Run(SaveManager.SaveToDisk());
        Assert.Equal(new[] { true, true, false, false, true }, new[] { 0, 6, 7, 8 }.Select(Day).Append(Path.Combine(root, "notes")).Select(Directory.Exists));
        Assert.True(File.Exists(Path.Combine(Directory.GetDirectories(Day(0)).Single(), "global.dat")));
    }
}
