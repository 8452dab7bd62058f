/*
 * Builds 2D edge colliders for the tiles of the sibling Tilemap, with one physics object per
 * square chunk of cells. Each solid cell becomes an axis-aligned rectangle in tilemap-local space,
 * stored as integers scaled by CoordinatePrecision. For each chunk, the rectangles of its own
 * cells and of a one-cell ring around it are merged on a compressed grid, and only the outline
 * edges are kept. Those edges become two-point edge shapes on a CustomCollider2D under a shared
 * root object. Reported cell changes mark the surrounding chunks dirty and grow a pending bounds;
 * LateUpdate or the Immediately methods rebuild those chunks, then wake sleeping dynamic bodies
 * near the change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace HeartOfTheForge.Mine
{
    /// <summary>
    /// Needs the Tilemap on the same object. The Tilemap is read for tiles and cell geometry, and
    /// its transform parents the chunk root, so collider points given in tilemap-local units land
    /// in place.
    /// </summary>
    [RequireComponent(typeof(Tilemap))]
    public sealed class ChunkTilemapCollider2D : MonoBehaviour
    {
        /// <summary>
        /// Local units are stored as integers scaled by this factor, so 1.25 becomes 12500. Shared
        /// rectangle edges then compare exactly, and ToColliderPoint divides back.
        /// </summary>
        private const float CoordinatePrecision = 10000f;
        /// <summary>
        /// Child name used both to create the root and to find roots to remove in OnEnable.
        /// </summary>
        private const string ChunksRootName = "Chunk Colliders";

        [Header("Chunk")]
        [SerializeField, Min(1)]
        private int chunkSize = 16;

        [Header("Startup")]
        [SerializeField]
        private bool buildOnStart = true;

        /// <summary>
        /// Maps a chunk coordinate to its collider data. A chunk is created on first solid content
        /// and kept, with its shapes cleared, when it empties.
        /// </summary>
        private readonly Dictionary<Vector2Int, Chunk> chunks = new();
        /// <summary>
        /// Chunks waiting for the next RebuildDirtyChunks; being a set, repeated notifications
        /// rebuild a chunk only once.
        /// </summary>
        private readonly HashSet<Vector2Int> dirtyChunks = new();
        /// <summary>
        /// Reused buffers for WakeDynamicBodies, so each call avoids allocation and wakes each body
        /// once.
        /// </summary>
        private readonly List<Collider2D> wakeResults = new();
        private readonly HashSet<Rigidbody2D> bodiesToWake = new();

        private Tilemap tilemap;
        private Transform chunksRoot;
        /// <summary>
        /// World-space union of the cells reported through the Notify methods since the last
        /// rebuild; it is valid only while hasDirtyAffectedBounds is true.
        /// </summary>
        private Bounds dirtyAffectedBounds;
        private bool hasDirtyAffectedBounds;

        private void Awake()
        {
            tilemap = GetComponent<Tilemap>();
        }

        private void OnEnable()
        {
            if (tilemap == null)
                tilemap = GetComponent<Tilemap>();

            // Removes any root already under this object together with all chunk state, so the new
            // root starts from an empty dictionary.
            RemoveExistingChunksRoots();
            CreateChunksRoot();

            // Runs on every enable, because OnDisable destroyed the previous root and its chunks.
            if (buildOnStart)
                RebuildAll();
        }

        private void OnDisable()
        {
            DestroyChunksRoot();
        }

        /// <summary>
        /// Batches all cells notified during the frame into one rebuild per dirty chunk.
        /// </summary>
        private void LateUpdate()
        {
            RebuildDirtyChunks();
        }

        /// <summary>
        /// Deferred path: the change is applied in the next LateUpdate, and the cell's bounds join
        /// the area woken after that rebuild.
        /// </summary>
        public void NotifyCellChanged(Vector3Int cell)
        {
            MarkCellAndNeighboursDirty(cell);
            EncapsulateCell(cell, ref dirtyAffectedBounds, ref hasDirtyAffectedBounds);
        }

        public void NotifyCellsChanged(IEnumerable<Vector3Int> cells)
        {
            foreach (Vector3Int cell in cells)
            {
                MarkCellAndNeighboursDirty(cell);
                EncapsulateCell(cell, ref dirtyAffectedBounds, ref hasDirtyAffectedBounds);
            }
        }

        /// <summary>
        /// Rebuilds at once, including chunks already pending from Notify calls, then wakes bodies
        /// over the union of just these cells. An empty sequence still flushes pending chunks but
        /// wakes nothing extra.
        /// </summary>
        public void RebuildCellsImmediately(IEnumerable<Vector3Int> cells)
        {
            Bounds affectedBounds = default;
            bool hasAffectedCells = false;

            foreach (Vector3Int cell in cells)
            {
                MarkCellAndNeighboursDirty(cell);
                EncapsulateCell(cell, ref affectedBounds, ref hasAffectedCells);
            }

            RebuildDirtyChunks();

            if (hasAffectedCells)
                WakeDynamicBodies(affectedBounds);
        }

        /// <summary>
        /// Single-cell form of RebuildCellsImmediately; it wakes bodies only around this cell.
        /// </summary>
        public void RebuildCellImmediately(Vector3Int cell)
        {
            MarkCellAndNeighboursDirty(cell);
            RebuildDirtyChunks();
            WakeDynamicBodies(GetCellWorldBounds(cell));
        }

        /// <summary>
        /// Full rebuild: scans the tilemap's cell bounds on layer z = 0 for cells that yield a
        /// rectangle and rebuilds their chunks.
        /// </summary>
        public void RebuildAll()
        {
            HashSet<Vector2Int> chunksToRebuild = new HashSet<Vector2Int>();
            BoundsInt bounds = tilemap.cellBounds;

            for (int y = bounds.yMin; y < bounds.yMax; y++)
            {
                for (int x = bounds.xMin; x < bounds.xMax; x++)
                {
                    Vector3Int cell = new(x, y, 0);
                    if (TryGetCollisionRect(cell, out _))
                        chunksToRebuild.Add(CellToChunk(cell));
                }
            }

            // Existing chunks are added as well, so a chunk whose tiles were all removed gets its
            // shapes cleared instead of keeping old edges.
            foreach (Vector2Int chunkPosition in chunks.Keys)
                chunksToRebuild.Add(chunkPosition);

            foreach (Vector2Int chunkPosition in chunksToRebuild)
                RebuildChunk(chunkPosition);
        }

        private void RebuildDirtyChunks()
        {
            if (dirtyChunks.Count == 0)
                return;

            foreach (Vector2Int chunkPosition in dirtyChunks)
                RebuildChunk(chunkPosition);

            dirtyChunks.Clear();
            // Flushes pending transform changes to the physics scene before the overlap query in
            // WakeDynamicBodies.
            Physics2D.SyncTransforms();

            // Only bounds gathered by the Notify methods are woken here; the immediate methods
            // wake their own areas.
            if (hasDirtyAffectedBounds)
            {
                WakeDynamicBodies(dirtyAffectedBounds);
                hasDirtyAffectedBounds = false;
                dirtyAffectedBounds = default;
            }
        }

        /// <summary>
        /// Rebuilds one chunk's collider from scratch, using the current tiles.
        /// </summary>
        private void RebuildChunk(Vector2Int chunkPosition)
        {
            List<CollisionRect> coreRectangles = new();
            List<CollisionRect> allRectangles = new();
            CollectRectangles(chunkPosition, coreRectangles, allRectangles);

            chunks.TryGetValue(chunkPosition, out Chunk chunk);

            // Nothing to collide and no chunk yet, so no object is created for an empty area.
            if (coreRectangles.Count == 0 && chunk == null)
                return;

            if (chunk == null)
                chunk = GetOrCreateChunk(chunkPosition);

            // The chunk has emptied; its object is kept and reused if tiles return.
            if (coreRectangles.Count == 0)
            {
                chunk.collider.ClearCustomShapes();
                return;
            }

            List<BoundarySegment> segments = BuildBoundarySegments(
                coreRectangles,
                allRectangles);

            ApplySegments(chunk, segments);
        }

        /// <summary>
        /// Fills allRectangles from the chunk's cells plus a one-cell ring around it, and
        /// coreRectangles from the chunk's own cells only. With chunkSize 16 at chunk (1, 0), x
        /// runs 15..32 and y runs -1..16, and only x 16..31, y 0..15 count as core. The ring lets
        /// edges against solid cells in a neighbouring chunk be suppressed.
        /// </summary>
        private void CollectRectangles(
            Vector2Int chunkPosition,
            List<CollisionRect> coreRectangles,
            List<CollisionRect> allRectangles)
        {
            int chunkStartX = chunkPosition.x * chunkSize;
            int chunkStartY = chunkPosition.y * chunkSize;
            int chunkEndX = chunkStartX + chunkSize;
            int chunkEndY = chunkStartY + chunkSize;

            for (int y = chunkStartY - 1; y <= chunkEndY; y++)
            {
                for (int x = chunkStartX - 1; x <= chunkEndX; x++)
                {
                    Vector3Int cell = new(x, y, 0);
                    if (!TryGetCollisionRect(cell, out CollisionRect rectangle))
                        continue;

                    allRectangles.Add(rectangle);

                    bool isInsideChunk = x >= chunkStartX
                        && x < chunkEndX
                        && y >= chunkStartY
                        && y < chunkEndY;

                    if (isInsideChunk)
                        coreRectangles.Add(rectangle);
                }
            }
        }

        /// <summary>
        /// Outlines the union of the rectangles. The distinct rectangle edges split the plane into
        /// a compressed grid of cells. Each grid cell covered by a core rectangle gets an edge on
        /// every side whose neighbour is covered by no rectangle, so only the outer boundary is
        /// kept and ring cells emit no edges of their own. Edges run counter-clockwise around solid
        /// area, keeping it on their left.
        /// </summary>
        private static List<BoundarySegment> BuildBoundarySegments(
            List<CollisionRect> coreRectangles,
            List<CollisionRect> allRectangles)
        {
            List<int> xCoordinates = new();
            List<int> yCoordinates = new();

            foreach (CollisionRect rectangle in allRectangles)
            {
                xCoordinates.Add(rectangle.MinX);
                xCoordinates.Add(rectangle.MaxX);
                yCoordinates.Add(rectangle.MinY);
                yCoordinates.Add(rectangle.MaxY);
            }

            SortAndRemoveDuplicates(xCoordinates);
            SortAndRemoveDuplicates(yCoordinates);

            // Maps each coordinate to its index in the sorted list. This must follow
            // deduplication, because Dictionary.Add throws on a repeated key.
            Dictionary<int, int> xIndexes = BuildIndexes(xCoordinates);
            Dictionary<int, int> yIndexes = BuildIndexes(yCoordinates);

            // Number of rectangles covering each grid cell, ring rectangles included; it decides
            // whether a neighbour counts as solid.
            int[,] coverage = BuildCoverage(
                allRectangles,
                xCoordinates.Count,
                yCoordinates.Count,
                xIndexes,
                yIndexes);

            // The same grid counting only this chunk's own rectangles; it decides which grid cells
            // emit edges.
            int[,] coreCoverage = BuildCoverage(
                coreRectangles,
                xCoordinates.Count,
                yCoordinates.Count,
                xIndexes,
                yIndexes);

            // Grid cells lie between consecutive coordinates, so there is one fewer cell than
            // coordinates on each axis.
            int cellColumns = xCoordinates.Count - 1;
            int cellRows = yCoordinates.Count - 1;
            List<BoundarySegment> segments = new();

            for (int row = 0; row < cellRows; row++)
            {
                for (int column = 0; column < cellColumns; column++)
                {
                    // Only grid cells belonging to this chunk's own tiles emit edges.
                    if (coreCoverage[column, row] <= 0
                        || coverage[column, row] <= 0)
                        continue;

                    int left = xCoordinates[column];
                    int right = xCoordinates[column + 1];
                    int bottom = yCoordinates[row];
                    int top = yCoordinates[row + 1];

                    // The bottom, right, top and left neighbours are checked in turn. A neighbour
                    // outside the range counts as empty, so the grid's border always gets edges.
                    if (!IsCovered(coverage, column, row - 1, cellColumns, cellRows))
                    {
                        segments.Add(new BoundarySegment(
                            new Vector2Int(left, bottom),
                            new Vector2Int(right, bottom)));
                    }

                    if (!IsCovered(coverage, column + 1, row, cellColumns, cellRows))
                    {
                        segments.Add(new BoundarySegment(
                            new Vector2Int(right, bottom),
                            new Vector2Int(right, top)));
                    }

                    if (!IsCovered(coverage, column, row + 1, cellColumns, cellRows))
                    {
                        segments.Add(new BoundarySegment(
                            new Vector2Int(right, top),
                            new Vector2Int(left, top)));
                    }

                    if (!IsCovered(coverage, column - 1, row, cellColumns, cellRows))
                    {
                        segments.Add(new BoundarySegment(
                            new Vector2Int(left, top),
                            new Vector2Int(left, bottom)));
                    }
                }
            }

            return segments;
        }

        /// <summary>
        /// Counts how many rectangles cover each compressed grid cell, using a 2D difference array
        /// and prefix sums. The array is sized by coordinate count so the max-side marks fit. One
        /// rectangle spanning index 0..1 on both axes marks [0,0]=1, [1,0]=-1, [0,1]=-1 and
        /// [1,1]=1. The sums then give [0,0]=1 and 0 everywhere else, so only grid cell (0,0) is
        /// covered.
        /// </summary>
        private static int[,] BuildCoverage(
            List<CollisionRect> rectangles,
            int xCount,
            int yCount,
            Dictionary<int, int> xIndexes,
            Dictionary<int, int> yIndexes)
        {
            int[,] coverage = new int[xCount, yCount];

            foreach (CollisionRect rectangle in rectangles)
            {
                int left = xIndexes[rectangle.MinX];
                int right = xIndexes[rectangle.MaxX];
                int bottom = yIndexes[rectangle.MinY];
                int top = yIndexes[rectangle.MaxY];

                // Adds +1 at the lower-left corner and -1 past each far side; the +1 at the far
                // corner cancels the double subtraction.
                coverage[left, bottom]++;
                coverage[right, bottom]--;
                coverage[left, top]--;
                coverage[right, top]++;
            }

            // Inclusion-exclusion prefix sum; in this loop order the x-1 and y-1 entries are
            // already final when read.
            for (int x = 0; x < xCount; x++)
            {
                for (int y = 0; y < yCount; y++)
                {
                    if (x > 0)
                        coverage[x, y] += coverage[x - 1, y];

                    if (y > 0)
                        coverage[x, y] += coverage[x, y - 1];

                    if (x > 0 && y > 0)
                        coverage[x, y] -= coverage[x - 1, y - 1];
                }
            }

            return coverage;
        }

        /// <summary>
        /// A position outside the grid counts as uncovered.
        /// </summary>
        private static bool IsCovered(
            int[,] coverage,
            int x,
            int y,
            int width,
            int height)
        {
            return x >= 0
                && x < width
                && y >= 0
                && y < height
                && coverage[x, y] > 0;
        }

        /// <summary>
        /// Index lookup for coordinates; it requires a list without duplicates.
        /// </summary>
        private static Dictionary<int, int> BuildIndexes(List<int> coordinates)
        {
            Dictionary<int, int> indexes = new(coordinates.Count);

            for (int i = 0; i < coordinates.Count; i++)
                indexes.Add(coordinates[i], i);

            return indexes;
        }

        /// <summary>
        /// Sorts ascending, then walks from the end, so each RemoveAt leaves the indexes still to
        /// be checked unchanged.
        /// </summary>
        private static void SortAndRemoveDuplicates(List<int> values)
        {
            values.Sort();

            for (int i = values.Count - 1; i > 0; i--)
            {
                if (values[i] == values[i - 1])
                    values.RemoveAt(i);
            }
        }

        /// <summary>
        /// Chains edge segments into point lists. Open chains, which start at a point no segment
        /// ends at, are traced first so they are not cut in the middle. The second pass then picks
        /// up the closed loops.
        /// </summary>
        private static List<List<Vector2Int>> BuildContours(
            List<BoundarySegment> segments)
        {
            // Maps each start point to the indexes of segments leaving it, and records every end
            // point, which tells chain starts apart from loop points.
            Dictionary<Vector2Int, List<int>> outgoing = new();
            HashSet<Vector2Int> ends = new();

            for (int i = 0; i < segments.Count; i++)
            {
                Vector2Int start = segments[i].Start;
                ends.Add(segments[i].End);

                if (!outgoing.TryGetValue(start, out List<int> startSegments))
                {
                    startSegments = new List<int>();
                    outgoing.Add(start, startSegments);
                }

                startSegments.Add(i);
            }

            bool[] used = new bool[segments.Count];
            List<List<Vector2Int>> contours = new();

            for (int i = 0; i < segments.Count; i++)
            {
                if (!ends.Contains(segments[i].Start))
                    AddContour(i, segments, outgoing, used, contours);
            }

            // AddContour returns at once for segments already used, so this pass traces only what
            // the first pass left.
            for (int i = 0; i < segments.Count; i++)
                AddContour(i, segments, outgoing, used, contours);

            return contours;
        }

        private static void AddContour(
            int startIndex,
            List<BoundarySegment> segments,
            Dictionary<Vector2Int, List<int>> outgoing,
            bool[] used,
            List<List<Vector2Int>> contours)
        {
            if (used[startIndex])
                return;

            List<Vector2Int> points = TraceContour(
                startIndex,
                segments,
                outgoing,
                used);
            SimplifyContour(points);

            // A trace reduced below two points gives no usable edge and is dropped.
            if (points.Count >= 2)
                contours.Add(points);
        }

        /// <summary>
        /// Follows segments end to start, marking each one used, until it returns to the first
        /// point or no unused segment leaves the current end. The list holds the start point
        /// followed by every end point reached.
        /// </summary>
        private static List<Vector2Int> TraceContour(
            int startIndex,
            List<BoundarySegment> segments,
            Dictionary<Vector2Int, List<int>> outgoing,
            bool[] used)
        {
            List<Vector2Int> points = new();
            int segmentIndex = startIndex;
            Vector2Int start = segments[startIndex].Start;
            points.Add(start);

            while (segmentIndex >= 0)
            {
                BoundarySegment segment = segments[segmentIndex];
                used[segmentIndex] = true;
                points.Add(segment.End);

                if (segment.End == start)
                    break;

                segmentIndex = FindNextSegment(
                    segment,
                    segments,
                    outgoing,
                    used);
            }

            return points;
        }

        /// <summary>
        /// Picks the unused segment leaving the current segment's end with the highest score, or
        /// returns -1 if there is none.
        /// </summary>
        private static int FindNextSegment(
            BoundarySegment current,
            List<BoundarySegment> segments,
            Dictionary<Vector2Int, List<int>> outgoing,
            bool[] used)
        {
            if (!outgoing.TryGetValue(current.End, out List<int> candidates))
                return -1;

            Vector2Int currentDirection = current.End - current.Start;
            int bestIndex = -1;
            int bestScore = int.MinValue;

            foreach (int candidateIndex in candidates)
            {
                if (used[candidateIndex])
                    continue;

                BoundarySegment candidate = segments[candidateIndex];
                Vector2Int candidateDirection = candidate.End - candidate.Start;
                int cross = currentDirection.x * candidateDirection.y
                    - currentDirection.y * candidateDirection.x;
                int dot = currentDirection.x * candidateDirection.x
                    + currentDirection.y * candidateDirection.y;
                // Cross is positive for a left turn. With equal lengths L, a left turn scores 2L²,
                // straight L², a reversal -L² and a right turn -2L², so left turns win.
                int score = cross * 2 + dot;

                if (score <= bestScore)
                    continue;

                bestScore = score;
                bestIndex = candidateIndex;
            }

            return bestIndex;
        }

        /// <summary>
        /// Removes interior points where the path keeps the same direction, walking backward so
        /// removals do not shift pending indexes; the first and last points stay. (0,0),(1,0),(2,0)
        /// loses (1,0), while a reversal has a negative dot and is kept.
        /// </summary>
        private static void SimplifyContour(List<Vector2Int> points)
        {
            for (int i = points.Count - 2; i > 0; i--)
            {
                Vector2Int before = points[i] - points[i - 1];
                Vector2Int after = points[i + 1] - points[i];
                int cross = before.x * after.y - before.y * after.x;
                int dot = before.x * after.x + before.y * after.y;

                if (cross == 0 && dot > 0)
                    points.RemoveAt(i);
            }
        }

        /// <summary>
        /// Rewrites the chunk's shape group with one zero-radius, two-point edge per segment,
        /// reusing edgePoints as the vertex buffer.
        /// </summary>
        private static void ApplySegments(
            Chunk chunk,
            List<BoundarySegment> segments)
        {
            chunk.shapes.Clear();

            foreach (BoundarySegment segment in segments)
            {
                chunk.edgePoints.Clear();
                chunk.edgePoints.Add(ToColliderPoint(segment.Start));
                chunk.edgePoints.Add(ToColliderPoint(segment.End));
                chunk.shapes.AddEdges(chunk.edgePoints, 0f);
            }

            // No shapes results when every grid side is covered, for example a fully filled chunk
            // whose neighbouring ring is filled too.
            if (chunk.shapes.shapeCount == 0)
            {
                chunk.collider.ClearCustomShapes();
                return;
            }

            chunk.collider.SetCustomShapes(chunk.shapes);
        }

        /// <summary>
        /// Turns quantized integers back into local units, so 12500 gives 1.25.
        /// </summary>
        private static Vector2 ToColliderPoint(Vector2Int point)
        {
            return new Vector2(
                point.x / CoordinatePrecision,
                point.y / CoordinatePrecision);
        }

        /// <summary>
        /// Gives the tile's collision area as an axis-aligned rectangle in quantized tilemap-local
        /// units. It returns false for empty cells, disabled or zero-size configured colliders, and
        /// rectangles that collapse when quantized.
        /// </summary>
        private bool TryGetCollisionRect(
            Vector3Int cell,
            out CollisionRect collisionRect)
        {
            TileBase sourceTile = tilemap.GetTile(cell);

            if (sourceTile == null)
            {
                collisionRect = default;
                return false;
            }

            // Configured tiles use their own rectangle, moved and turned by the cell's tile
            // transform; other tiles fill the whole cell.
            if (sourceTile is ConfigurableColliderTile configurableTile)
            {
                Vector2 colliderSize = configurableTile.ColliderSize;

                if (!configurableTile.ColliderEnabled
                    || colliderSize.x <= Mathf.Epsilon
                    || colliderSize.y <= Mathf.Epsilon)
                {
                    collisionRect = default;
                    return false;
                }

                // All four corners are transformed and their axis-aligned bounds taken, so a
                // rotated tile yields the box enclosing its rotated rectangle. ColliderCenter (0,
                // -0.25), size (1, 0.5), an identity transform and cell center (0.5, 0.5) give x
                // 0..1 and y 0..0.5, quantized to 0..10000 and 0..5000.
                Vector2 localCenter = configurableTile.ColliderCenter;
                Vector2 halfSize = colliderSize * 0.5f;
                Matrix4x4 tileTransform = tilemap.GetTransformMatrix(cell);
                Vector3 cellCenter = tilemap.GetCellCenterLocal(cell);

                Vector2 corner = TransformColliderPoint(
                    localCenter - halfSize,
                    tileTransform,
                    cellCenter);
                float minX = corner.x;
                float minY = corner.y;
                float maxX = corner.x;
                float maxY = corner.y;

                ExpandBounds(
                    TransformColliderPoint(
                        localCenter + new Vector2(halfSize.x, -halfSize.y),
                        tileTransform,
                        cellCenter),
                    ref minX,
                    ref minY,
                    ref maxX,
                    ref maxY);
                ExpandBounds(
                    TransformColliderPoint(
                        localCenter + halfSize,
                        tileTransform,
                        cellCenter),
                    ref minX,
                    ref minY,
                    ref maxX,
                    ref maxY);
                ExpandBounds(
                    TransformColliderPoint(
                        localCenter + new Vector2(-halfSize.x, halfSize.y),
                        tileTransform,
                        cellCenter),
                    ref minX,
                    ref minY,
                    ref maxX,
                    ref maxY);

                return TryCreateCollisionRect(minX, minY, maxX, maxY, out collisionRect);
            }

            // Opposite corners of the cell in local space; Min and Max order them whichever way
            // the cell layout maps them.
            Vector3 cellCorner = tilemap.CellToLocalInterpolated(
                new Vector3(cell.x, cell.y, cell.z));
            Vector3 oppositeCellCorner = tilemap.CellToLocalInterpolated(
                new Vector3(cell.x + 1, cell.y + 1, cell.z));

            return TryCreateCollisionRect(
                Mathf.Min(cellCorner.x, oppositeCellCorner.x),
                Mathf.Min(cellCorner.y, oppositeCellCorner.y),
                Mathf.Max(cellCorner.x, oppositeCellCorner.x),
                Mathf.Max(cellCorner.y, oppositeCellCorner.y),
                out collisionRect);
        }

        /// <summary>
        /// Quantizes the bounds and rejects rectangles with no width or height after rounding. For
        /// example, 0.00001..0.00004 rounds both sides to 0.
        /// </summary>
        private static bool TryCreateCollisionRect(
            float minX,
            float minY,
            float maxX,
            float maxY,
            out CollisionRect collisionRect)
        {
            int minXValue = Quantize(minX);
            int minYValue = Quantize(minY);
            int maxXValue = Quantize(maxX);
            int maxYValue = Quantize(maxY);

            if (minXValue >= maxXValue || minYValue >= maxYValue)
            {
                collisionRect = default;
                return false;
            }

            collisionRect = new CollisionRect(
                minXValue,
                minYValue,
                maxXValue,
                maxYValue);
            return true;
        }

        /// <summary>
        /// Rounds to the nearest integer in 1/10000 units, so 0.33333 gives 3333.
        /// </summary>
        private static int Quantize(float value)
        {
            return Mathf.RoundToInt(value * CoordinatePrecision);
        }

        private static void ExpandBounds(
            Vector2 point,
            ref float minX,
            ref float minY,
            ref float maxX,
            ref float maxY)
        {
            minX = Mathf.Min(minX, point.x);
            minY = Mathf.Min(minY, point.y);
            maxX = Mathf.Max(maxX, point.x);
            maxY = Mathf.Max(maxY, point.y);
        }

        /// <summary>
        /// Applies the tile transform to a point relative to the cell center, then offsets the
        /// result by the cell center; z is dropped.
        /// </summary>
        private static Vector2 TransformColliderPoint(
            Vector2 point,
            Matrix4x4 tileTransform,
            Vector3 cellCenter)
        {
            Vector3 transformedPoint = tileTransform.MultiplyPoint3x4(point);
            return new Vector2(cellCenter.x + transformedPoint.x,
                cellCenter.y + transformedPoint.y);
        }

        /// <summary>
        /// Creates a child object with a static Rigidbody2D and a CustomCollider2D, on this
        /// object's layer and named after its chunk coordinate. Its shapes are assigned later by
        /// ApplySegments.
        /// </summary>
        private Chunk GetOrCreateChunk(Vector2Int chunkPosition)
        {
            if (chunks.TryGetValue(chunkPosition, out Chunk existingChunk))
                return existingChunk;

            GameObject chunkObject = new(
                $"Chunk [{chunkPosition.x}, {chunkPosition.y}]");
            chunkObject.layer = gameObject.layer;
            chunkObject.transform.SetParent(chunksRoot, false);

            Rigidbody2D body = chunkObject.AddComponent<Rigidbody2D>();
            body.bodyType = RigidbodyType2D.Static;

            Chunk chunk = new()
            {
                collider = chunkObject.AddComponent<CustomCollider2D>()
            };

            chunks.Add(chunkPosition, chunk);

            return chunk;
        }

        private void CreateChunksRoot()
        {
            GameObject chunksRootObject = new(ChunksRootName);
            chunksRootObject.layer = gameObject.layer;
            chunksRoot = chunksRootObject.transform;
            chunksRoot.SetParent(transform, false);
        }

        /// <summary>
        /// Destroys every child named ChunksRootName, not only the one held in chunksRoot. It also
        /// resets all chunk bookkeeping, since the dictionary refers to objects under those roots.
        /// </summary>
        private void RemoveExistingChunksRoots()
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Transform child = transform.GetChild(i);

                if (child.name != ChunksRootName)
                    continue;

                // Deactivated first because Destroy in play mode takes effect only at the end of
                // the frame; this way the colliders stop acting at once.
                child.gameObject.SetActive(false);
                DestroyRuntimeObject(child.gameObject);
            }

            chunks.Clear();
            dirtyChunks.Clear();
            hasDirtyAffectedBounds = false;
            dirtyAffectedBounds = default;
        }

        /// <summary>
        /// Undoes CreateChunksRoot and applies the same state reset as RemoveExistingChunksRoots,
        /// so the next OnEnable starts empty.
        /// </summary>
        private void DestroyChunksRoot()
        {
            if (chunksRoot != null)
            {
                chunksRoot.gameObject.SetActive(false);
                DestroyRuntimeObject(chunksRoot.gameObject);
                chunksRoot = null;
            }

            chunks.Clear();
            dirtyChunks.Clear();
            hasDirtyAffectedBounds = false;
            dirtyAffectedBounds = default;
        }

        /// <summary>
        /// Grows a running world-space bounds by one cell.
        /// </summary>
        private void EncapsulateCell(
            Vector3Int cell,
            ref Bounds affectedBounds,
            ref bool hasAffectedCells)
        {
            Bounds cellBounds = GetCellWorldBounds(cell);

            // The first cell seeds the bounds; encapsulating into default bounds would stretch
            // them to the world origin.
            if (!hasAffectedCells)
            {
                affectedBounds = cellBounds;
                hasAffectedCells = true;
                return;
            }

            affectedBounds.Encapsulate(cellBounds.min);
            affectedBounds.Encapsulate(cellBounds.max);
        }

        /// <summary>
        /// Axis-aligned world bounds of the cell's four corners, so a rotated or skewed tilemap
        /// still yields an enclosing box.
        /// </summary>
        private Bounds GetCellWorldBounds(Vector3Int cell)
        {
            Vector3 corner = tilemap.CellToWorld(cell);
            Bounds bounds = new(corner, Vector3.zero);
            bounds.Encapsulate(tilemap.CellToWorld(cell + Vector3Int.right));
            bounds.Encapsulate(tilemap.CellToWorld(cell + Vector3Int.up));
            bounds.Encapsulate(
                tilemap.CellToWorld(cell + Vector3Int.right + Vector3Int.up));

            return bounds;
        }

        /// <summary>
        /// Wakes each simulated dynamic body whose collider touches the area, so sleeping bodies
        /// near changed cells respond to the new shapes.
        /// </summary>
        private void WakeDynamicBodies(Bounds affectedBounds)
        {
            // Grows the size by 0.2 on x and y, which is 0.1 on each side, to catch bodies resting
            // right at the area's edges.
            affectedBounds.Expand(new Vector3(0.2f, 0.2f, 0f));

            wakeResults.Clear();
            bodiesToWake.Clear();

            // noFilter includes every layer and trigger colliders; the results go into the reused
            // list.
            Physics2D.OverlapBox(
                affectedBounds.center,
                affectedBounds.size,
                0f,
                ContactFilter2D.noFilter,
                wakeResults);

            foreach (Collider2D wakeResult in wakeResults)
            {
                Rigidbody2D body = wakeResult.attachedRigidbody;

                // HashSet.Add returns false for a body already seen, so a body with several
                // colliders is woken once.
                if (body == null
                    || body.bodyType != RigidbodyType2D.Dynamic
                    || !body.simulated
                    || !bodiesToWake.Add(body))
                    continue;

                body.WakeUp();
            }
        }

        /// <summary>
        /// Destroy is allowed only in play mode; outside it, the object is removed at once.
        /// </summary>
        private static void DestroyRuntimeObject(GameObject target)
        {
            if (Application.isPlaying)
                Destroy(target);
            else
                DestroyImmediate(target);
        }

        /// <summary>
        /// Finds the chunk coordinate by floor division, so negative cells map correctly: with
        /// chunkSize 16, cell -1 gives chunk -1, not 0.
        /// </summary>
        private Vector2Int CellToChunk(Vector3Int cell)
        {
            return new Vector2Int(
                FloorDiv(cell.x, chunkSize),
                FloorDiv(cell.y, chunkSize));
        }

        /// <summary>
        /// Marks the 3x3 block of chunks around the cell's chunk. Neighbouring chunks read a
        /// one-cell ring, so they may gain or lose edges against this cell.
        /// </summary>
        private void MarkCellAndNeighboursDirty(Vector3Int cell)
        {
            Vector2Int chunkPosition = CellToChunk(cell);

            for (int y = -1; y <= 1; y++)
            {
                for (int x = -1; x <= 1; x++)
                    dirtyChunks.Add(chunkPosition + new Vector2Int(x, y));
            }
        }

        /// <summary>
        /// Integer division that rounds toward negative infinity when the divisor is positive.
        /// </summary>
        private static int FloorDiv(int value, int divisor)
        {
            // C# division truncates toward zero, and shifting the numerator corrects that: (-1 -
            // 16 + 1) / 16 = -1, (-16 - 15) / 16 = -1, (-17 - 15) / 16 = -2.
            if (value < 0)
                return (value - divisor + 1) / divisor;

            return value / divisor;
        }

        /// <summary>
        /// Per-chunk physics data reused across rebuilds.
        /// </summary>
        private sealed class Chunk
        {
            public CustomCollider2D collider;
            /// <summary>
            /// Initial capacity for 8 shapes and 64 vertices.
            /// </summary>
            public PhysicsShapeGroup2D shapes = new(8, 64);
            public readonly List<Vector2> edgePoints = new();
        }

        /// <summary>
        /// Axis-aligned rectangle in quantized tilemap-local units; TryCreateCollisionRect builds
        /// it only with min below max on both axes.
        /// </summary>
        private readonly struct CollisionRect
        {
            public CollisionRect(int minX, int minY, int maxX, int maxY)
            {
                MinX = minX;
                MinY = minY;
                MaxX = maxX;
                MaxY = maxY;
            }

            public int MinX { get; }
            public int MinY { get; }
            public int MaxX { get; }
            public int MaxY { get; }
        }

        /// <summary>
        /// Directed edge whose direction matters; BuildBoundarySegments keeps solid area on its
        /// left.
        /// </summary>
        private readonly struct BoundarySegment
        {
            public BoundarySegment(Vector2Int start, Vector2Int end)
            {
                Start = start;
                End = end;
            }

            public Vector2Int Start { get; }
            public Vector2Int End { get; }
        }
    }
}
