using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class TelemetryTests : GameTest
{
    private static int proxyPort;

    // HttpClient reads HTTP_PROXY once per process: from the start, the game's requests go to a free loopback port
    [ModuleInitializer]
    internal static void PointTheGameAtTheTelemetryStandIn()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        proxyPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Environment.SetEnvironmentVariable("HTTP_PROXY", $"http://127.0.0.1:{proxyPort}");
    }

    private static T Named<T>(T asset, string name) where T : UnityEngine.Object
    {
        asset.name = name;
        return asset;
    }

    private static void RunConfig()
    {
        Constants(config =>
        {
            config.difficultyConfig = new DifficultyConfig { difficultyData = { new DifficultyConfig.DifficultyData() } };
            config.gameModeIndex = Asset<GameModeIndex>(null, ("defaultGameMode", Named(Asset<GameModeScriptableObject>(), "Vanilla")));
        });
        Spawn<SaveManager>();
    }

    [Fact]
    public void ARunsDataIsSavedAsJsonAndPostedToTheTelemetryServer()
    {
        RunConfig();
        Spawn<DiaryProgressionManager>().enabled = false; // its Start would begin a new run: the test gives the run's state
        RunManager run = Spawn<RunManager>();
        run.selectedStarter = new CreatureInstance(Named(Asset<CreatureScriptableObject>("{\"maxHealth\":5,\"speed\":2}"), "Eel"));
        run.selectedRat = new CreatureInstance(Named(Asset<CreatureScriptableObject>("{\"maxHealth\":3}"), "Rat"));
        run.PlayerCreatures = new List<CreatureInstance> { run.selectedStarter };
        run.PlayerDeadCreatures.Add(run.selectedRat);
        run.PlayerItems.Add(new ItemInstance(Named(Asset<ItemScriptableObject>(), "Net")));
        BossSelectionMenu.SelectedBoss = Named(Asset<BossDataScriptableObject>(), "Hydra");
        RunDurationManager.StartRunDuration();
        RunDurationManager.durationOffset = TimeSpan.FromMinutes(42);
        string received = Path.Combine(DataPath, "received");
        var log = new StringWriter();
        TextWriter console = Console.Out;

        using (new TelemetryServer(proxyPort, received))
        {
            Console.SetOut(TextWriter.Synchronized(log));
            try
            {
                RunTelemetry.SaveRunData(win: true);
                RunUntil(() =>
                {
                    Thread.Sleep(5);
                    return log.ToString().Contains("Sent run data");
                });
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        Assert.Contains("Sent run data response code: 200", log.ToString());
        byte[] saved = File.ReadAllBytes(Directory.GetFiles(Path.Combine(DataPath, "RunData"), "*.json").Single());
        Assert.Equal(saved, File.ReadAllBytes(Directory.GetFiles(received).Single()));
        JObject data = JObject.Parse(Encoding.UTF8.GetString(saved));
        Assert.True((bool)data["win"]);
        Assert.InRange((int)data["runDurationInSeconds"], 42 * 60, 43 * 60);
        Assert.Equal(new[] { "Eel", "Rat" }, data["finalDeck"].Select(creature => (string)creature["creatureName"]));
        Assert.Equal(5, (int)data["finalDeck"][0]["maxHealth"]);
        Assert.Equal(new[] { "Net", "Rat", "Hydra", "Vanilla" },
            new[] { data["playerItems"][0]["itemName"], data["ratCreature"]["creatureName"], data["selectedBoss"], data["gameMode"] }.Select(value => (string)value));
    }

    [Fact]
    public void AContinuedRunCountsOnFromItsSavedDuration()
    {
        RunDurationManager.stopWatch = null;
        Assert.Equal(TimeSpan.Zero, RunDurationManager.GetRunDuration());
        TimeSpan saved = TimeSpan.FromHours(2);
        RunConfig();
        SaveManager.SetValue("RunSeed", "seed");
        SaveManager.SetValue("RunDuration", saved.Ticks);
        Run(SaveManager.SaveToDisk());

        Spawn<DiaryProgressionManager>(("diaryEventTable", Asset<DiaryEventTableScriptableObject>()));
        RunUntil(() => SaveManager.GetValue("RunDuration", 0L) > saved.Ticks);
        RunDurationManager.StopRunDuration();
        TimeSpan duration = RunDurationManager.GetRunDuration();
        Thread.Sleep(20);

        Assert.Equal(duration, RunDurationManager.GetRunDuration());
        Assert.InRange(duration, saved, saved + TimeSpan.FromMinutes(1));
    }
}
