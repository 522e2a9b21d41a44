/*
 * Builds a MapGenerator from hand-made prefabs and assets, then checks that a seed fully
 * determines the generated map and its links. Generator supplies six encounters, each with one
 * biome encounter, and one diary event. It also sets six depth markers, a polygon zone, a 3-column
 * by 5-row grid and weights for three room types. Map runs the whole generation sequence for a
 * seed and prints each spawned node's type, position and connected node names, so two maps can be
 * compared as strings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MapTests : GameTest
{
    /// <summary>
    /// The GameObject gets the given components and is parented. A null parent leaves it at the
    /// scene root.
    /// </summary>
    private static GameObject Node(string name, Transform parent, params System.Type[] components)
    {
        var gameObject = new GameObject(name, components);
        gameObject.transform.SetParent(parent);
        return gameObject;
    }

    private static MapGenerator Generator()
    {
        var encounters = Asset<EncountersScriptableObject>();
        // Each encounter has a single weighted biome, so its biome encounter is the one the last
        // assertion expects.
        for (int i = 0; i < 6; i++)
            encounters.encounters.Add(new EncountersScriptableObject.Encounter { weightedBiomes = { new EncountersScriptableObject.WeightedBiome
                { biomeEncounter = Asset<BiomeEncounterScriptableObject>(null, ("biome", Asset<BiomeSettingsScriptableObject>())) } } });
        Constants(c => c.encounters = encounters);
        var events = Asset<EventTableScriptableObject>();
        events.events.Add(new EventTableScriptableObject.EventTableEntry { diaryEvent = Asset<DiaryEventScriptableObject>() });
        var prefab = Node("node", null, typeof(RectTransform));
        prefab.GetComponent<RectTransform>().sizeDelta = new Vector2(6, 6);
        Node("icon", prefab.transform, typeof(Image));
        var zone = Node("zone", null, typeof(PolygonCollider2D)).GetComponent<PolygonCollider2D>();
        zone.points = new[] { new Vector2(-40, 40), new Vector2(130, 40), new Vector2(130, -220), new Vector2(-40, -220) };
        var depths = Node("depths", null).transform;
        for (int i = 0; i < 6; i++)
            Node("depth", depths).transform.position = new Vector3(0, 10 - 40 * i);
        var generator = Spawn<MapGenerator>(("nodePrefab", prefab), ("connectionPrefab", Node("link", null, typeof(RectTransform))),
            ("mapZoneTrigger", zone), ("nodeCanvas", Node("canvas", null, typeof(Canvas)).GetComponent<Canvas>()),
            ("depthAssignationParent", depths), ("eventTable", events), ("startOffset", Vector2.zero),
            ("defaultDeltaBetweenPoints", new Vector2(40, -40)), ("minimumDistanceRequiredBetweenNodes", new Vector2(8, 8)));
        generator.numberOfColumns = 3;
        generator.numberOfRows = 5;
        generator.maxConnectionLength = 70;
        generator.roomTypeWeights = new Dictionary<MapGenerator.RoomType, float>
            { { MapGenerator.RoomType.Battle, 0.2f }, { MapGenerator.RoomType.RestSite, 0.4f }, { MapGenerator.RoomType.Event, 0.4f } };
        return generator;
    }

    private static string Map(MapGenerator generator, string seed)
    {
        // Run drives the generation coroutine to its end before the nodes are read.
        Run(generator.ApplyWholeGenerationSequence(seed));
        // Any change in a node's type, position or links changes the string.
        return string.Join("\n", generator.SpawnedNodes.Select(n => $"{n.mapNode.GetType().Name} {n.rectTransform.anchoredPosition} > "
            + string.Join(",", n.connectedNodes.Keys.Select(c => c.mapNode.name))));
    }

    [Fact]
    public void TheSeedMakesTheMapAndItsLinksRunDownToTheFinalBoss()
    {
        MapGenerator generator = Generator();
        // The same generator is reused for all three runs. The same seed must give the same string
        // and another seed a different one.
        string map = Map(generator, "seed-a");
        Assert.Equal(map, Map(generator, "seed-a"));
        Assert.NotEqual(map, Map(generator, "seed-b"));

        // The checks below read the seed-b map, the last one generated.
        List<MapGenerator.SpawnedMapNode> nodes = generator.SpawnedNodes;
        var boss = Assert.Single(nodes, n => n.mapNode is FinalBossNode);
        Assert.Empty(boss.connectedNodes);
        Assert.Contains(nodes, n => n.mapNode is EventNode { diaryEvent: not null });
        Assert.Contains(nodes, n => n.mapNode is RestSiteNode);
        // Every top node must be a battle with encounter number 0.
        Assert.All(nodes.Where(n => n.isTopNode), n => Assert.Equal(0, Assert.IsType<BattleNode>(n.mapNode).encounterNumber));
        foreach (var node in nodes.Where(n => n != boss))
        {
            Assert.False(node.mapNode is DefaultNode);
            Assert.NotEmpty(node.connectedNodes);
            foreach (var child in node.connectedNodes.Keys)
            {
                // A child is never above its parent, though it may sit at the same height.
                Assert.True(child.rectTransform.anchoredPosition.y <= node.rectTransform.anchoredPosition.y);
                // "is EventNode or RestSiteNode" binds tighter than &&. This forbids an event or
                // rest site from linking to another event or rest site.
                Assert.False(node.mapNode is EventNode or RestSiteNode && child.mapNode is EventNode or RestSiteNode);
                if (node.mapNode is BattleNode from && child.mapNode is BattleNode to)
                    Assert.True(to.encounterNumber >= from.encounterNumber);
                if (child.mapNode is BattleNode battle)
                    Assert.Same(ConstantsManager.BattleConfig.encounters.encounters[battle.encounterNumber].weightedBiomes[0].biomeEncounter, battle.biomeEncounter);
            }
        }
    }
}
