/*
 * Builds a node map on a UI canvas from a seed, then links the nodes into downward paths and gives
 * each node a room type. ApplyWholeGenerationSequence drives the whole run. It lays out a grid,
 * jitters each node's position and drops nodes outside the map zone. It then picks top nodes,
 * walks several seeded paths from them, deletes nodes no path reached and joins every path end to
 * a final boss node. Room types are assigned last. Every step reads and edits the shared
 * spawnedNodes list, and each SpawnedMapNode keeps its outgoing links as target-to-connector
 * entries. Every random choice in the code shown draws from seededNumberGenerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapGenerator : SerializedMonoBehaviour
{
    [SerializeField] private GameObject nodePrefab;
    [SerializeField] private GameObject connectionPrefab;
    [SerializeField] private PolygonCollider2D mapZoneTrigger;
    [SerializeField] private Canvas nodeCanvas;
    [SerializeField] private Transform depthAssignationParent;
    [SerializeField] private EventTableScriptableObject eventTable; 
    [SerializeField] private Vector2 startOffset = new Vector2(0f, 0f);
    [SerializeField] private Vector2 defaultDeltaBetweenPoints = new Vector2(0f, 0f);
    public int numberOfRows = 6;
    public int numberOfColumns = 3;
    public float markerScale = 1f;
    public int connectionIterations = 3;
    /// <summary>
    /// Per-axis spacing: another node counts as too close only when it is nearer than x
    /// horizontally and also nearer than y vertically.
    /// </summary>
    public Vector2 minimumDistanceRequiredBetweenNodes;
    /// <summary>
    /// Relative weights that need not sum to 1; entries with zero or negative weight are never
    /// picked by GetRandomNodeType.
    /// </summary>
    [OdinSerialize] public Dictionary<RoomType, float> roomTypeWeights = new Dictionary<RoomType, float>()
    {
        { RoomType.Battle, 0.8f },
        { RoomType.RestSite, 0.1f },
        { RoomType.Event, 0.1f }
    };
    /// <summary>
    /// With 1, an Event or RestSite node whose parent is also Event or RestSite is turned into a
    /// battle, so two special rooms never follow each other.
    /// </summary>
    public int maxNumberOfSuccessiveSpecialRooms = 1;
    /// <summary>
    /// Acts only as an upper bound on anchored y after each random offset; there is no lower bound.
    /// </summary>
    public float maximumNodeHeight = 230f;
    public float xRandomOffsetRange = 5f;
    public float yRandomOffsetRange = 5f;
    /// <summary>
    /// Subtracted from each connector's length, with the connector moved half this amount along its
    /// direction.
    /// </summary>
    public float connectionWidthReduction = 1f;
    /// <summary>
    /// A soft limit: when every candidate is longer than this, ConnectGraphByDepth still links to
    /// the nearest one.
    /// </summary>
    public float maxConnectionLength = 10f;
    public bool removeNodesOutsideMapZone = true;
    
    public SeededNumberGenerator seededNumberGenerator;
    
    /// <summary>
    /// Holds every live node, including the boss node; each removal goes through DestroyNode or
    /// ClearNodes so the list and the scene stay in step.
    /// </summary>
    private List<SpawnedMapNode> spawnedNodes = new List<SpawnedMapNode>();
    private TaskCompletionSource<int> debugContinueGeneration = new TaskCompletionSource<int>();
    
    public List<SpawnedMapNode> SpawnedNodes => spawnedNodes;
    
    private void Update()
    {
    }

    /// <summary>
    /// The order of steps matters: the grid exists before it is jittered, top nodes are set before
    /// paths start from them, and unreached nodes are deleted before the boss is linked to the
    /// nodes that have no outgoing link. Types are assigned last because depth and sibling checks
    /// need the final graph.
    /// </summary>
    public async UniTask ApplyWholeGenerationSequence(string seed = null)
    {
        seededNumberGenerator = new SeededNumberGenerator(seed);

        Debug.Log($"Generating with Seed: {seededNumberGenerator.Seed} and number of gen: {seededNumberGenerator.GetNumberOfGenerations()}");
        
        ClearNodes();
        GenerateGridOfNodes();
        ApplyRandomnessInPositions();
        HideAllNodes();
        // One frame passes while the nodes are hidden, before world positions are tested against
        // the map zone.
        await UniTask.WaitForEndOfFrame();
        CheckNodePositionsValidity();
        ShowAllNodes();
        UpdateTopNodes();
        
        // Each pass starts a new walk from a seeded top node, so more passes give more paths; an
        // edge that already exists is not added twice.
        for (int i = 0; i < connectionIterations; i++) 
        {
            ConnectGraphByDepth();
        }
        DeleteUnlinkedNodes();
        SpawnFinalBossNode();
        AssignAllNodeTypes();
    }
    
    /// <summary>
    /// Parents the node to the canvas, sets its scale and zero z, places it by anchored position
    /// and registers it in spawnedNodes.
    /// </summary>
    private SpawnedMapNode SpawnNode(Vector2 rectPosition, AbstractMapNode nodeData)
    {
        var nodeObject = Instantiate(nodePrefab, nodeCanvas.transform);
        nodeObject.transform.localScale = Vector3.one * markerScale;
        nodeObject.transform.localPosition = new Vector3(nodeObject.transform.localPosition.x, nodeObject.transform.localPosition.y, 0f);
        nodeObject.GetComponent<RectTransform>().anchoredPosition = rectPosition;
        nodeObject.gameObject.name = nodeData.name;
        
        var nodeGO = new SpawnedMapNode(nodeObject, nodeData);
        spawnedNodes.Add(nodeGO);
        
        return nodeGO;
    }
    
    /// <summary>
    /// Destroying a node's object also removes its connector children, which are parented to it.
    /// </summary>
    private void ClearNodes()
    {
        foreach (var node in spawnedNodes)
        {
            Destroy(node.gameObject);
        }
        spawnedNodes.Clear();
    }
    
    private void GenerateGridOfNodes()
    {
        Vector2 finalStart = startOffset;
        Vector2 delta = defaultDeltaBetweenPoints;

        for (int x = 0; x < numberOfColumns; x++)
        {
            for (int y = 0; y < numberOfRows; y++)
            {
                // For example, with startOffset (0,0) and delta (50,40), column 1, row 2 is placed
                // at (50,80).
                Vector2 spawnPosition = finalStart + new Vector2(x * delta.x, y * delta.y);
                DefaultNode node = new DefaultNode();
                var yFinal = y;
                // The number is the list count at spawn time, zero-padded to two digits, so names
                // follow creation order, for example "#07 Node".
                node.name = "#" + spawnedNodes.Count.ToString("00") + " Node";
                var n = SpawnNode(spawnPosition, node);
                // Only row index 0 starts flagged; UpdateTopNodes moves these flags later.
                if (yFinal == 0)
                {
                    n.isTopNode = true;
                }
            }
        }
    }
    
    /// <summary>
    /// Jitters each node in list order and retries until no other node is too close on both axes.
    /// Nodes later in the list are tested while they still sit at their grid positions.
    /// </summary>
    private void ApplyRandomnessInPositions()
    {
        void ApplyRandomOffset(SpawnedMapNode node)
        {
            float xOffset = seededNumberGenerator.GetRandomFloat(-xRandomOffsetRange, xRandomOffsetRange);
            float yOffset = seededNumberGenerator.GetRandomFloat(-yRandomOffsetRange, yRandomOffsetRange);
            
            Vector2 offset = new Vector2(xOffset, yOffset);
            node.rectTransform.anchoredPosition += offset;
            
            // clamp the Y position to the maximum node height
            if (node.rectTransform.anchoredPosition.y > maximumNodeHeight)
            {
                // Only the y value is clamped; x keeps its offset.
                node.rectTransform.anchoredPosition = new Vector2(node.rectTransform.anchoredPosition.x, maximumNodeHeight);
            }
        }
        
        // A node is returned only when it is inside the minimum distance on both axes, so a node
        // near on just one axis does not force a retry.
        List<SpawnedMapNode> GetNodesWithinMinimumDistance(SpawnedMapNode origin)
        {
            var nodesWithinDistance = new List<SpawnedMapNode>();
            foreach (var node in spawnedNodes)
            {
                if(node == null) continue;
                if(node == origin) continue;
                bool xOutRange = false;
                bool yOutRange = false;
                var xDelta = Mathf.Abs(node.rectTransform.anchoredPosition.x - origin.rectTransform.anchoredPosition.x);
                var yDelta = Mathf.Abs(node.rectTransform.anchoredPosition.y - origin.rectTransform.anchoredPosition.y);
                if (xDelta < minimumDistanceRequiredBetweenNodes.x)
                {
                    xOutRange = true;
                }
                if (yDelta < minimumDistanceRequiredBetweenNodes.y)
                {
                    yOutRange = true;
                }

                if (xOutRange && yOutRange)
                {
                    nodesWithinDistance.Add(node);
                }
            }
            return nodesWithinDistance;
        }

        foreach (var n in spawnedNodes)
        {
            ApplyRandomOffset(n);
            // Each retry adds a new offset to the current position rather than to the grid point,
            // so a node can drift over several tries.
            while (GetNodesWithinMinimumDistance(n).Count > 0)
            {
                ApplyRandomOffset(n);
            }
        }
    }

    private void HideAllNodes()
    {
        foreach (var node in spawnedNodes)
        {
            node.gameObject.SetActive(false);
        }
    }
    
    private void ShowAllNodes()
    {
        foreach (var node in spawnedNodes)
        {
            node.gameObject.SetActive(true);
        }
    }
    
    private void CheckNodePositionsValidity()
    {
        // Iterates over a copy because DestroyNode removes entries from spawnedNodes during the
        // loop.
        foreach (var node in spawnedNodes.ToArray())
        {
            var nodePos = node.gameObject.transform.position;
            if (!IsPointInsideMapZone(nodePos))
            {
                if(removeNodesOutsideMapZone)
                {
                    DestroyNode(node);
                }
                else
                {
                    node.gameObject.GetComponentInChildren<Image>().color = Color.blue;
                }
            }
        }
    }
    
    /// <summary>
    /// Returns up to numberOfClosest nodes, nearest first, that lie below the origin and are more
    /// vertical than horizontal from it, that is within 45 degrees of straight down.
    /// </summary>
    private List<SpawnedMapNode> GetClosestNodesThatAreUnderTheOrigin(SpawnedMapNode origin, int numberOfClosest)
    {
        List<SpawnedMapNode> closestNodes = new List<SpawnedMapNode>();
        var nodeList = new List<SpawnedMapNode>(this.spawnedNodes);
        // Nodes at the same height stay in the list, but the yDelta > xDelta test later rejects
        // them because yDelta is 0 and cannot exceed xDelta, so every result is strictly lower.
        nodeList.RemoveAll(x => x.rectTransform.anchoredPosition.y > origin.rectTransform.anchoredPosition.y);
        nodeList.Remove(origin);
        var orderedNodes = nodeList.OrderBy(x => Vector2.Distance(x.rectTransform.anchoredPosition, origin.rectTransform.anchoredPosition)).ToList();
        foreach (var node in orderedNodes)
        {
            if(closestNodes.Count >= numberOfClosest) break;
            
            float yDelta = Mathf.Abs(node.rectTransform.anchoredPosition.y- origin.rectTransform.anchoredPosition.y);
            float xDelta = Mathf.Abs(node.rectTransform.anchoredPosition.x- origin.rectTransform.anchoredPosition.x);
            
            // Example: from (0,100), a node at (30,60) passes (40 > 30), but one at (50,80) fails
            // (20 < 50).
            if (yDelta > xDelta)
            {
                closestNodes.Add(node);
            }
        }
        
        return closestNodes;
    }

    private void DestroyNode(SpawnedMapNode node)
    {
        spawnedNodes.Remove(node);
        Destroy(node.gameObject);
    }

    /// <summary>
    /// Draws a connector from start to end and records it in start.connectedNodes, keyed by end, so
    /// links are directed from start to end.
    /// </summary>
    private void ConnectSpecificNodes(SpawnedMapNode start, SpawnedMapNode end)
    {
        GameObject SpawnConnector()
        {
            // Instantiate the segment as a child of the starting marker
            var segment = Instantiate(connectionPrefab, start.gameObject.transform);
            segment.transform.localPosition = Vector3.zero;
        
            // Calculate the direction and set the rotation
            Vector2 direction = end.rectTransform.anchoredPosition - start.rectTransform.anchoredPosition;
            // The connector prefab lies along the local x axis; rotating by the signed angle from
            // right aims it at end.
            float angle = Vector2.SignedAngle(Vector2.right, direction);
            segment.transform.localRotation = Quaternion.Euler(0, 0, angle);

            // Stretch the segment to cover the distance
            float distance = Vector2.Distance(start.rectTransform.anchoredPosition, end.rectTransform.anchoredPosition);

            // Divide the stretch size by the scale factor to compensate for the parent's scaling
            distance /= markerScale;

            // Example: direction (3,4) gives distance 5; with markerScale 1 and reduction 1 the
            // width becomes 4 and the shift is (0.3,0.4).
            Vector2 newSizeDelta = new Vector2(distance, segment.GetComponent<RectTransform>().sizeDelta.y);
        
            // Decrease the width by the specified reduction value
            newSizeDelta.x -= connectionWidthReduction;
        
            // Shift the segment towards the parent along the connection axis to keep the alignment
            Vector2 shiftDirection = direction.normalized * (connectionWidthReduction / 2);
            segment.GetComponent<RectTransform>().anchoredPosition += shiftDirection;

            segment.GetComponent<RectTransform>().sizeDelta = newSizeDelta;
            
            segment.name = "Connection to " + end.mapNode.name;
            return segment;
        }
        var go = SpawnConnector();
        start.connectedNodes.Add(end, go);
        // Any node that becomes a link target loses its top-node flag.
        end.isTopNode = false;
    }
    
    /// <summary>
    /// The connector is found by its name, which is built from end.mapNode.name in
    /// ConnectSpecificNodes, so that name must stay the same after the link is made.
    /// </summary>
    private void RemoveConnection(SpawnedMapNode start, SpawnedMapNode end)
    {
        if (start.connectedNodes.ContainsKey(end))
        {
            start.connectedNodes.Remove(end);
        }
        
        foreach (Transform child in start.gameObject.transform)
        {
            if (child.name == "Connection to " + end.mapNode.name)
            {
                Destroy(child.gameObject);
                return;
            }
        }
    }

    /// <summary>
    /// Walks from one top node down through the graph. Each step links the current node to one
    /// seeded pick among its closest lower nodes that cross no node and no existing connector. Each
    /// step enqueues at most one node, and each pick is strictly lower, so every walk is a single
    /// descending chain that ends.
    /// </summary>
    private void ConnectGraphByDepth(SpawnedMapNode startingPoint = null)
    {
        bool IsPointDistinct(Vector2 point1, Vector2 point2)
        {
            // Crossings closer than 0.25 to any endpoint count as touching at a node, not as
            // crossing.
            return Vector2.Distance(point1, point2) > 0.25f;
        }
        
        if (spawnedNodes.Count == 0)
        {
            Debug.LogError("No nodes to connect");
            return;
        }
        
        Queue<SpawnedMapNode> queue = new Queue<SpawnedMapNode>();
        if(startingPoint == null)
        {
            // Uses the seeded generator, so the same seed picks the same start node.
            startingPoint = GetTopNodes().GetRandomElementWithSeed(seededNumberGenerator);
        }
        queue.Enqueue(startingPoint);
        
        while (queue.Count > 0)
        {
            // reset the debugContinueGeneration
            debugContinueGeneration = new TaskCompletionSource<int>();
            var n = queue.Dequeue();
            
            // At most 3 candidates are considered for each step.
            List<SpawnedMapNode> closestNodes = GetClosestNodesThatAreUnderTheOrigin(n, 3);
            var logs = new List<string>();
            
            // filter out nodes which have a generated path intersecting with the line between the two nodes
            foreach (SpawnedMapNode nextNode in closestNodes.ToArray())
            {
                // Rejects a candidate when the segment to it passes within a node's half-width of
                // another node.
                var nodesIntersecting = GetNodesIntersectingWithConnection(n, nextNode);
                if (nodesIntersecting.Count > 0)
                {
                    logs.Add($"Connection between {n.mapNode.name} and {nextNode.mapNode.name} intersects with {nodesIntersecting.Count} nodes: {string.Join(", ", nodesIntersecting.Select(x => x.mapNode.name))}");
                    closestNodes.Remove(nextNode);
                    continue;
                }
                
                // Check for intersection with other lines
                // find start and end points for the line
                var start1 = n.rectTransform.anchoredPosition;
                var end1 = nextNode.rectTransform.anchoredPosition;
                var foundIntersection = false;
                foreach (var node in spawnedNodes)
                {
                    if(node.connectedNodes.Count == 0) continue;
                    
                    foreach (var lineSegment in node.connectedNodes)
                    {
                        var start2 = node.rectTransform.anchoredPosition;
                        var end2 = lineSegment.Key.rectTransform.anchoredPosition;
                        // Existing connectors that share the start point or the end point are
                        // skipped, so branches from the same node or merges into the same node are
                        // allowed.
                        if(start1 == start2 || end1 == end2) continue;
                        var intersection = GetIntersectionPoint(start1, end1, start2, end2);
                 
                        bool isDistinct = false;
                        
                        if (intersection != null)
                        {
                            bool check1 = IsPointDistinct(intersection.Value, start1);
                            bool check2 = IsPointDistinct(intersection.Value, start2);
                            bool check3 = IsPointDistinct(intersection.Value, end1);
                            bool check4 = IsPointDistinct(intersection.Value, end2);
                            
                            // A crossing counts only when it is away from all four endpoints.
                            isDistinct = check1 && check2 && check3 && check4;
                        }
                        
                        if (intersection != null && isDistinct)
                        {
                            logs.Add($"Connection between {n.mapNode.name} and {nextNode.mapNode.name} intersects with connection between {node.mapNode.name} and {lineSegment.Key.mapNode.name}");
                            closestNodes.Remove(nextNode);
                            foundIntersection = true;
                            break;
                        }
                    }
                    if(foundIntersection) break;    
                }
            }
            
            // filter out nodes which are too far
            SpawnedMapNode closestNode = null;
            // The nearest candidate is tracked across all remaining candidates, including ones
            // about to be dropped for length, so it can be used as the fallback.
            var shortestDistance = float.MaxValue;
            foreach (var nextNode in closestNodes.ToArray())
            {
                var dist = Vector2.Distance(n.rectTransform.anchoredPosition, nextNode.rectTransform.anchoredPosition);
                    
                // Too-long candidates leave the list but can still win the nearest-candidate
                // tracking below.
                if (dist > maxConnectionLength)
                {
                    logs.Add($"Connection between {n.mapNode.name} and {nextNode.mapNode.name} is too long ({dist} > {maxConnectionLength})");
                    closestNodes.Remove(nextNode);
                }

                if (dist < shortestDistance)
                {
                    shortestDistance = dist;
                    closestNode = nextNode;
                }
            }
            
            // if no nodes left, then connect to the closest node
            if (closestNode != null && closestNodes.Count == 0)
            {
                // The fallback is used only when length filtering emptied the list; if crossing
                // checks rejected every candidate, closestNode stays null and the walk stops.
                logs.Add($"We decide to still connect to {closestNode.mapNode.name} (even though its too far)");
                closestNodes.Add(closestNode);
            }
            
            // pick a random node from the remaining closest nodes
            if(closestNodes.Count == 0) continue;
            
            // GetRandomInt is called with the list count as its upper bound to pick one index.
            var nextNode1 = closestNodes[seededNumberGenerator.GetRandomInt(0, closestNodes.Count)];
            if (nextNode1 != null)
            {
                queue.Enqueue(nextNode1);
                if(!n.connectedNodes.ContainsKey(nextNode1))
                {
                    ConnectSpecificNodes(n, nextNode1);
                }
            }
        }
    }

    /// <summary>
    /// Keeps every node that has an outgoing link or is the target of one, and destroys all other
    /// nodes.
    /// </summary>
    private void DeleteUnlinkedNodes()
    {
        var nodesToDelete = new HashSet<SpawnedMapNode>();
        
        foreach (var n in spawnedNodes)
        {
            if(n.connectedNodes.Count > 0)
            {
                nodesToDelete.Add(n);
                nodesToDelete.AddRange(n.connectedNodes.Keys);
            }
        }
        
        // The result is copied to a list first because DestroyNode changes spawnedNodes.
        spawnedNodes.Except(nodesToDelete).ToList().ForEach(x => DestroyNode(x));
    }

    /// <summary>
    /// Sets the top flags: the three highest nodes are flagged, then flags move upward. A flagged
    /// node hands its flag to a higher unflagged node, and an unflagged node takes a flag from a
    /// lower flagged one.
    /// </summary>
    private void UpdateTopNodes()
    {
        // sort the nodes by their Y position, mark the first 3 as top nodes
        spawnedNodes.OrderByDescending(x => x.rectTransform.anchoredPosition.y).Take(3).ToList().ForEach(x => x.isTopNode = true);
        
        foreach (var node in spawnedNodes)
        {
            // if this node is a top node, hand the flag to a higher node that is not a top node
            if(node.isTopNode)
            {
                // Once the flag has been handed on, node.isTopNode is false, so the rest of the
                // loop makes no further changes.
                var nodesWithHigherYPosition = spawnedNodes.Where(x => x.rectTransform.anchoredPosition.y > node.rectTransform.anchoredPosition.y);
                foreach (var nextNode in nodesWithHigherYPosition)
                {
                    if(node.isTopNode && !nextNode.isTopNode)
                    {
                        nextNode.isTopNode = true;
                        node.isTopNode = false;
                    }
                }
            }
            // if this node is not a top node, take the flag from a lower top node
            else
            {
                // Only the first lower flagged node is taken, because node is flagged after that
                // swap.
                var nodesWithLowerYPosition = spawnedNodes.Where(x => x.rectTransform.anchoredPosition.y < node.rectTransform.anchoredPosition.y);
                foreach (var nextNode in nodesWithLowerYPosition)
                {
                    if(nextNode.isTopNode && !node.isTopNode)
                    {
                        nextNode.isTopNode = false;
                        node.isTopNode = true;
                    }
                }
            }
        }

        // Clears the flag on every direct target of a top node, so no top node is also a link
        // target.
        spawnedNodes.Where(x => x.isTopNode).Select(x => x.connectedNodes).ForEach(x => x.ForEach(y => y.Key.isTopNode = false));
    }
    
    private List<SpawnedMapNode> GetTopNodes()
    {
        return spawnedNodes.Where(x => x.isTopNode).ToList();
    }

    private void SpawnFinalBossNode()
    {
        // OrderBy is ascending, so this is the node with the lowest anchored y, which is the
        // bottom of the map because the walks descend.
        var secondToTopNode = spawnedNodes.OrderBy(x => x.rectTransform.anchoredPosition.y).First();
        // The list is fixed before the boss is spawned, so it holds the nodes with no outgoing
        // link, which are the path ends, and not the boss itself.
        var nodesToConnect = spawnedNodes.Where(x => x.connectedNodes.Count == 0).ToImmutableList();
        // get the median X position of the nodes that have no children
        var middleNodeExisting = 
            nodesToConnect.OrderBy(x => x.rectTransform.anchoredPosition.x).Select(x => x.rectTransform.anchoredPosition.x).Median();
        // Places the boss three y-offset ranges below the lowest node and shifts it in x by the
        // median x of the path ends.
        var finalPos1 = secondToTopNode.rectTransform.anchoredPosition + new Vector2(middleNodeExisting, -yRandomOffsetRange * 3);
        AbstractMapNode finalBossNode = new FinalBossNode();
        finalBossNode.name = "Final Boss Node";
        var finalBoss = SpawnNode(finalPos1, finalBossNode);
        foreach (var node in nodesToConnect)
        {
            ConnectSpecificNodes(node, finalBoss);
        }
    }

    /// <summary>
    /// A node counts as blocking when its distance to the segment is under half the prefab width
    /// times markerScale; the two endpoints are never counted.
    /// </summary>
    private List<SpawnedMapNode> GetNodesIntersectingWithConnection(SpawnedMapNode start, SpawnedMapNode end)
    {
        var nodesIntersecting = new List<SpawnedMapNode>();
        var from = start.rectTransform.anchoredPosition;
        var to = end.rectTransform.anchoredPosition;
        
        foreach (var node in spawnedNodes)
        {
            if(node == start || node == end) continue;
            
            var testPos = node.rectTransform.anchoredPosition;
            
            float GetPointDistanceFromLine(Vector2 lineStart, Vector2 lineEnd, Vector2 point)
            {
                // Calculate the squared length of the line.
                float lengthSquared = (lineEnd - lineStart).sqrMagnitude;

                // If the line is length zero, return the distance from the start point.
                if (lengthSquared == 0.0) return Vector2.Distance(point, lineStart);

                // Consider the line extending the segment, parameterized as lineStart + t (lineEnd - lineStart).
                // We find projection of point onto the line.
                // It falls where t = [(point-lineStart) . (lineEnd-lineStart)] / |lineEnd-lineStart|^2
                float t = Mathf.Clamp01(Vector2.Dot(point - lineStart, lineEnd - lineStart) / lengthSquared);
                Vector2 projection = lineStart + t * (lineEnd - lineStart);

                // Return the distance from the point to the projection on the segment.
                return Vector2.Distance(point, projection);
            }

            // Projects the point onto the segment: t is the projected length along the line,
            // clamped at 0 and at the line length, then turned into a fraction by t / lineLength.
            float DistanceToLine(Vector2 point, Vector2 lineStart, Vector2 lineEnd)
            {
                float lineLength = (lineEnd - lineStart).magnitude;

                if (lineLength == 0)
                {
                    return 0; // Line is a point
                }

                Vector2 pointToStart = point - lineStart;
                float dot = Vector2.Dot(pointToStart, lineEnd - lineStart);

                if (dot < 0)
                {
                    return pointToStart.magnitude; // Closest point is start of the line segment
                }

                // Example: a line from (0,0) to (10,0) and the point (4,3) give dot 40 and t 4, so
                // the closest point is (4,0) and the distance is 3.
                float t = dot / lineLength;
                if (t > lineLength)
                {
                    t = lineLength; // Closest point is end of the line segment
                }

                Vector2 closestPoint = lineStart + (lineEnd - lineStart) * (t / lineLength);
                return (point - closestPoint).magnitude;
            }
            
            var testDist = GetPointDistanceFromLine(from, to, testPos);
            var dist = DistanceToLine(testPos, from, to);
            
            // Uses the prefab's width, not the spawned node's, scaled by markerScale.
            var nodesize = nodePrefab.GetComponent<RectTransform>().sizeDelta.x / 2;
            if (dist < nodesize * markerScale)
            {
                nodesIntersecting.Add(node);
            }
        }
        return nodesIntersecting;
    }
    
    /// <summary>
    /// Puts each segment's line in the form a*x + b*y + d = 0 and tests which side of the other
    /// line each endpoint lies on. An intersection exists only when both segments have their
    /// endpoints on opposite sides.
    /// </summary>
    public static Vector2? GetIntersectionPoint(Vector2 start1, Vector2 end1, Vector2 start2, Vector2 end2)
    {
        Vector2 line1Dif = end1 - start1;
        Vector2 line2Dif = end2 - start2;

        float a1 = -line1Dif.y;
        float b1 = +line1Dif.x;
        float d1 = -(a1 * start1.x + b1 * start1.y);

        float a2 = -line2Dif.y;
        float b2 = +line2Dif.x;
        float d2 = -(a2 * start2.x + b2 * start2.y);

        float seg1_line2_start = a2 * start1.x + b2 * start1.y + d2;
        float seg1_line2_end = a2 * end1.x + b2 * end1.y + d2;

        float seg2_line1_start = a1 * start2.x + b1 * start2.y + d1;
        float seg2_line1_end = a1 * end2.x + b1 * end2.y + d1;

        // A product of zero or more means the endpoints are on the same side or one touches the
        // line, so touching and collinear segments return null.
        if (seg1_line2_start * seg1_line2_end >= 0 || seg2_line1_start * seg2_line1_end >= 0)
            return null;

        // u is the fraction along segment 1. Example: (0,0)-(2,2) and (0,2)-(2,0) give side values
        // -4 and 4, so u = 0.5 and the point is (1,1).
        float u = seg1_line2_start / (seg1_line2_start - seg1_line2_end);
        Vector2 returnValue = start1 + u * line1Dif;

        return returnValue;
    }

    /// <summary>
    /// Expects a world-space point, as the 2D collider tests against world positions;
    /// CheckNodePositionsValidity passes transform.position.
    /// </summary>
    private bool IsPointInsideMapZone(Vector2 point)
    {
        return mapZoneTrigger.OverlapPoint(point);
    }

    /// <summary>
    /// Returns the first node in spawnedNodes order that links to the given node, or null for nodes
    /// with no incoming link, such as top nodes.
    /// </summary>
    public SpawnedMapNode GetParentNode(SpawnedMapNode node)
    {
        foreach (var n in spawnedNodes)
        {
            if (n.connectedNodes.ContainsKey(node))
            {
                return n;
            }
        }
        return null;
    }
    
    public List<SpawnedMapNode> GetAllParentNodes(SpawnedMapNode node)
    {
        return spawnedNodes.Where(x => x.connectedNodes.ContainsKey(node)).ToList();
    }

    /// <summary>
    /// Top nodes become depth-0 battles. A breadth-first pass from their targets then types each
    /// node that still holds a DefaultNode. Last, any run of special rooms longer than allowed is
    /// replaced by battles.
    /// </summary>
    private void AssignAllNodeTypes()
    {
        // Top nodes are typed first so the BFS, which assigns only DefaultNode entries, leaves
        // them alone.
        spawnedNodes.Where(x => x.isTopNode).ForEach(x => SetNodeData(x, new BattleNode(0, seededNumberGenerator)));

        void ExploreBFS()
        {
            Queue<SpawnedMapNode> nodesToAssign = new Queue<SpawnedMapNode>();
            HashSet<SpawnedMapNode> visitedNodes = new HashSet<SpawnedMapNode>();
            var topNodes = spawnedNodes.Where(x => x.isTopNode);
            foreach (var node in topNodes)
            {
                foreach (var connectedNode in node.connectedNodes.Keys)
                {
                    nodesToAssign.Enqueue(connectedNode);
                    visitedNodes.Add(connectedNode);
                }
            }
            while (nodesToAssign.Count > 0)
            {
                var n = nodesToAssign.Dequeue();
                
                // assign node type
                if (n.mapNode is DefaultNode)
                {
                    // The boss node holds a FinalBossNode, so it is skipped here and keeps its
                    // type.
                    AssignNodeType(n);
                }
                n.connectedNodes.Keys.Where(x => !visitedNodes.Contains(x)).ForEach(x => nodesToAssign.Enqueue(x));
                visitedNodes.AddRange(n.connectedNodes.Keys);
            }
        }

        void PreventSuccessiveNodeTypes(int maxNumber)
        {
            bool HaveSpecializedType(SpawnedMapNode node)
            {
                return node != null && (node.mapNode is EventNode || node.mapNode is RestSiteNode);
            }

            // Counts the longest chain of consecutive special ancestors above the node, not
            // counting the node itself. Example: if parent P and P's parent Q are special and Q's
            // parents are not, the count is 2.
            int GetSuccessiveSpecializedNodeCount(SpawnedMapNode node, int count = 0)
            {
                var parentNodes = GetAllParentNodes(node);
                var specializedParentNodes = new List<SpawnedMapNode>();
                foreach (var parent in parentNodes)
                {
                    if(HaveSpecializedType(parent))
                    {
                        specializedParentNodes.Add(parent);
                    }
                }
                if (specializedParentNodes.Count == 0)
                {
                    return count;
                }
                count++;
                foreach (var parent in specializedParentNodes)
                {
                    count = Mathf.Max(count, GetSuccessiveSpecializedNodeCount(parent, count));
                }
                
                return count;
            }
            
            foreach (var node in spawnedNodes)
            {
                // Nodes are checked in list order, and each replacement is visible to later
                // checks, so turning one node into a battle can end a chain for nodes after it.
                if (HaveSpecializedType(node) && GetSuccessiveSpecializedNodeCount(node) >= maxNumber)
                {
                    SetNodeData(node, new BattleNode(GetBattleDepth(node), seededNumberGenerator));
                }
            }
        }
        
        // Siblings come only from the first parent found, and only siblings already typed as
        // RestSite or Event remove those weights, so siblings under that parent do not repeat a
        // special type.
        void AssignNodeType(SpawnedMapNode currentNode)
        {
            var localWeigths = new Dictionary<RoomType, float>(roomTypeWeights);
            
            // prevent duplicate nodes
            var siblings = GetSiblings(currentNode);
            foreach (var sibling in siblings)
            {
                if(sibling.mapNode is RestSiteNode)
                {
                    localWeigths.Remove(RoomType.RestSite);
                }
                else if(sibling.mapNode is EventNode)
                {
                    localWeigths.Remove(RoomType.Event);
                }
            }

            // This happens only when every entry in the weights is a type that the siblings
            // removed; a battle is then forced.
            if (localWeigths.Count == 0)
            {
                localWeigths.Add(RoomType.Battle, 1);
            }
            
            var nodeType = GetRandomNodeType(localWeigths);
            var nodeData = GetNodeDataFromType(nodeType, currentNode);

            SetNodeData(currentNode, nodeData);
        }

        RoomType GetRandomNodeType(Dictionary<RoomType, float> weights)
        {
            weights = weights.Where(x => x.Value > 0).ToDictionary(x => x.Key, x => x.Value);
            var sum = weights.Sum(x => x.Value);
            // Example with the default weights: a roll of 0.85 minus Battle 0.8 leaves 0.05, and
            // minus RestSite 0.1 it drops below zero, so RestSite is chosen. Weights are checked
            // in the dictionary's enumeration order.
            var random = seededNumberGenerator.GetRandomFloat(0, 1) * sum;
            foreach (var weight in weights)
            {
                random -= weight.Value;
                if (random <= 0)
                {
                    return weight.Key;
                }
            }
            return RoomType.Battle;
        }
        
        AbstractMapNode GetNodeDataFromType(RoomType roomType, SpawnedMapNode spawnedMapNode)
        {
            switch (roomType)
            {
                case RoomType.Battle:
                    return new BattleNode(GetBattleDepth(spawnedMapNode), seededNumberGenerator);
                case RoomType.RestSite:
                    return new RestSiteNode();
                case RoomType.Event:
                    return new EventNode(eventTable.GetRandomEvent(GetBattleDepth(spawnedMapNode), this.seededNumberGenerator));
                default:
                    return new DefaultNode();
            }
        }
        
        // nodes that share the same parent as the current node are called "siblings"
        List<SpawnedMapNode> GetSiblings(SpawnedMapNode node)
        {
            var siblings = new List<SpawnedMapNode>();
            // Nodes without a parent have no siblings, so the full weights apply to them.
            var parentNode = GetParentNode(node);
            if (parentNode == null)
            {
                return siblings;
            }
            
            foreach (var child in parentNode.connectedNodes.Keys)
            {
                if(child != node)
                {
                    siblings.Add(child);
                }
            }
            return siblings;
        }
        
        ExploreBFS();
        PreventSuccessiveNodeTypes(maxNumberOfSuccessiveSpecialRooms);
    }

    /// <summary>
    /// Walks the children of depthAssignationParent in order and returns the index of the last
    /// child whose world y is at or above the node. A node above every child gets the first child's
    /// index. At least one child must exist.
    /// </summary>
    private int GetBattleDepth(SpawnedMapNode battleMapNode)
    {
        var rectY = battleMapNode.rectTransform.transform.position.y;
        Transform previousChild = depthAssignationParent.GetChild(0);
        foreach (Transform child in depthAssignationParent)
        {
            if(child.position.y < rectY) break;
            previousChild = child;
        }
        return previousChild.GetSiblingIndex();
    }

    private void SetNodeData(SpawnedMapNode spawnedMapNode, AbstractMapNode nodeData)
    {
        // The old display name is copied onto the new data, so connector names built from
        // mapNode.name still match in RemoveConnection.
        nodeData.name = spawnedMapNode.mapNode.name;
        spawnedMapNode.mapNode = nodeData;
        spawnedMapNode.gameObject.name = nodeData.name;
        var image = spawnedMapNode.gameObject.GetComponentInChildren<Image>();
        image.sprite = nodeData.icon;
        if (nodeData is BattleNode node)
        {
            image.color = node.BiomeSettings.backgroundColor;
            // Battle nodes also take their biome background color, and their encounter number is
            // added to the object name.
            spawnedMapNode.gameObject.name = $"{spawnedMapNode.gameObject.name} (Encounter {node.encounterNumber})";
        }
    }
    
    /// <summary>
    /// Wraps a spawned node object with its cached RectTransform and Button, its current room data,
    /// its top flag and its outgoing links.
    /// </summary>
    public class SpawnedMapNode
    {
        public GameObject gameObject;
        public Button button;
        public RectTransform rectTransform;
        public AbstractMapNode mapNode;
        public bool isTopNode;
        /// <summary>
        /// Keys are link targets and values are the connector objects drawn from this node; entries
        /// exist only for outgoing links.
        /// </summary>
        public Dictionary<SpawnedMapNode, GameObject> connectedNodes = new Dictionary<SpawnedMapNode, GameObject>();
        
        public SpawnedMapNode(GameObject nodeObject, AbstractMapNode mapNode)
        {
            this.gameObject = nodeObject;
            this.rectTransform = nodeObject.GetComponent<RectTransform>();
            this.mapNode = mapNode;
            this.button = nodeObject.GetComponent<Button>();
        }
    }
    
    /// <summary>
    /// Keys of roomTypeWeights; GetNodeDataFromType turns each one into its node data.
    /// </summary>
    public enum RoomType
    {
        Battle,
        RestSite,
        Event
    }
}
