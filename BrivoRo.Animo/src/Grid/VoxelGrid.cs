/*
 * Keeps a simulation world as a rectangular array of column cells indexed by X and Z. Each cell
 * holds a floor height, a water height, a ground material and the objects standing anywhere in
 * that column, and the grid also keeps a registry of every object by instance ID and a lazily
 * built index of characters by character ID. Objects are registered through PlaceOn or PlaceOff,
 * and then either put into a column with PlaceOn or kept off the grid with PlaceOff. Moves, floor
 * changes and resizes all run PlaceOff and then PlaceOn, so the column lists and each object's
 * transform stay in step, while CanPlace and CanOverlap decide which types may share a column. The
 * Wiggle methods use one shared random source to jitter floors, characters and medium items on
 * each call, and the grid round-trips through JSON for copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Simulation;
using BrivoRo.Animo.Simulation.Events;
using BrivoRo.Animo.Tools;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Grid
{
    /// <summary>
    /// Only members marked JsonProperty take part in serialization, and the grid goes through a
    /// custom converter; the character index is rebuilt after loading rather than stored.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [JsonConverter(typeof(VoxelGridConverter))]
    public class VoxelGrid
    {
        /// <summary>
        /// Water depth above the floor, or above zero when there is no floor, that
        /// CreateDefaultGrid gives every column through SetWaterHeight.
        /// </summary>
        public const int WaterLine = 1;

        /// <summary>
        /// Static, so every VoxelGrid instance shares this one search helper.
        /// </summary>
        private static readonly VoxelGridSearch Search = new VoxelGridSearch();

        #region Query/Find Methods

        /// <summary>
        /// Get all the objects that match the filter
        /// </summary>
        public int GetObjects(List<GridObject> outResult = null, Predicate<GridObject> filter = null) => GetObjects<GridObject>(outResult, filter);

        /// <summary>
        /// Get all the objects that match the filter and are of type T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="outResult"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public int GetObjects<T>(List<T> outResult = null, Predicate<T> filter = null) where T : GridObject
        {
            // Counts every match whether or not a list is given, so a null outResult turns this
            // into a pure count. Matches are appended to the caller's list, which is not cleared
            // first, and they come in the registry's enumeration order.
            var count = 0;
            foreach (var gridObject in Objects)
            {
                if (!(gridObject is T obj)) continue;
                if (filter != null && !filter(obj)) continue;
                outResult?.Add(obj);
                count++;
            }
            return count;
        }

        /// <summary>
        /// Get all the objects with a type ID.
        /// </summary>
        /// <param name="typeFilter"></param>
        /// <param name="outResult"></param>
        /// <returns></returns>
        public int GetObjects(TypeIds typeFilter, List<GridObject> outResult = null)
        {
            // Matches on the exact TypeId, unlike the generic overload, which matches by CLR type.
            // Off-grid objects are included because the registry holds them too.
            int count = 0;
            foreach (var gridObject in Objects)
            {
                if (gridObject.TypeId != typeFilter) continue;
                outResult?.Add(gridObject);
                count++;
            }
            return count;
        }

        public GridObject FindObject(Predicate<GridObject> filter = null) => FindObject<GridObject>(filter);

        public T FindObject<T>(Predicate<T> filter = null) where T : GridObject
        {
            // Returns the first match in the registry's enumeration order, which is not a spatial
            // order, or null when nothing matches.
            foreach (var gridObject in Objects)
            {
                if (!(gridObject is T obj)) continue;
                if (filter != null && !filter(obj)) continue;
                return obj;
            }
            return default;
        }

        public int GetObjectsAt(Vector3Int gridPosition, List<GridObject> outResult, bool exactYMatch = false, Predicate<GridObject> filter = null) => GetObjectsAt<GridObject>(gridPosition, outResult, exactYMatch, filter);

        public int GetObjectsAt<T>(Vector3Int gridPosition, List<T> outResult, bool exactYMatch = false, Predicate<T> filter = null) where T : GridObject
        {
            // A cell is a whole column, so without exactYMatch every object in the X,Z column
            // counts, whatever its height. With exactYMatch, only objects whose Y equals
            // gridPosition.Y count. The range check covers Y as well, so a Y outside 0 to
            // MaxHeight-1 returns 0 even though the column exists.
            if (!IsInRange(gridPosition)) return 0;
            var cell = GetCellAt(gridPosition);
            int count = 0;
            foreach (var v in cell.Objects)
            {
                if (!(v is T obj)) continue;
                if (filter != null && !filter(obj)) continue;
                if (exactYMatch && v.Position.Y != gridPosition.Y) continue;
                outResult?.Add(obj);
                count++;
            }
            return count;
        }

        public GridObject GetObjectAt(Vector3Int gridPosition, bool exactYMatch, Predicate<GridObject> filter = null) => GetObjectAt<GridObject>(gridPosition, exactYMatch, filter);

        public T GetObjectAt<T>(Vector3Int gridPosition, bool exactYMatch = false, Predicate<T> filter = null) where T : GridObject
        {
            // Returns the first object in the column's list that is a T and passes the filter.
            // Returns null when the position is out of range (Y included) or nothing matches.
            if (!IsInRange(gridPosition)) return null;
            var cell = GetCellAt(gridPosition);
            foreach (var v in cell.Objects)
            {
                if (!(v is T obj)) continue;
                if (filter != null && !filter(obj)) continue;
                return obj;
            }
            return null;
        }

        /// <summary>
        /// Type-ID variant that returns the first object in the column whose TypeId equals
        /// typeFilter, or null.
        /// </summary>
        public GridObject GetObjectAt(Vector3Int gridPosition, bool exactYMatch, TypeIds typeFilter)
        {
            if (!IsInRange(gridPosition)) return null;
            var cell = GetCellAt(gridPosition);
            foreach (var obj in cell.Objects)
            {
                if (obj.TypeId != typeFilter) continue;
                return obj;
            }
            return null;
        }

        /// <summary>
        /// Constant-time lookup in the registry, so objects placed off the grid are found too.
        /// </summary>
        public GridObject GetObjectById(Guid instanceId)
        {
            return ObjectsById.TryGetValue(instanceId, out var value) ? value : null;
        }

        /// <summary>
        /// Null when no ID is given, when the ID is unknown, or when it belongs to an object that
        /// is not a T.
        /// </summary>
        public T GetObjectById<T>(Guid? instanceId) where T : GridObject
        {
            if (!instanceId.HasValue) return null;
            var obj = GetObjectById(instanceId.Value);
            return obj as T;
        }

        public Character GetCharacter(int? characterId)
        {
            // Reading CharacterCache may build the index from the registry on first use.
            if (!characterId.HasValue) return null;
            return CharacterCache.TryGetValue(characterId.Value, out var character) ? character : null;
        }

        /// <summary>
        /// Scans every registered object and keeps the nearest on-grid one by full 3D
        /// Vector3Int.Distance. A later object must be strictly closer to win, so ties keep the one
        /// met first. Example: distances 3, 2, 2 in enumeration order return the object at the
        /// first 2.
        /// </summary>
        public T FindClosestAt<T>(Vector3Int position, Predicate<T> predicate = null) where T : GridObject
        {
            T result = null;
            var bestDistance = float.MaxValue;
            foreach (var gridObject in Objects)
            {
                if (!(gridObject is T obj)) continue;
                if (predicate != null && !predicate(obj)) continue;
                if (!gridObject.IsOnGrid) continue;
                var objectDistance = Vector3Int.Distance(gridObject.Position, position);
                if (result != null && objectDistance >= bestDistance) continue;
                result = obj;
                bestDistance = objectDistance;
            }
            return result;
        }

        public GridObject FindClosestAt(Vector3Int position, TypeIds typeId, GridObject ignored = null, int? characterId = null)
        {
            GridObject result = null;
            var bestDistance = float.MaxValue;
            foreach (var gridObject in Objects)
            {
                // Resolution objects never count as a match, even when their TypeId equals typeId.
                if (gridObject is Resolution) continue;
                if (gridObject.TypeId != typeId) continue;
                if (gridObject == ignored) continue;
                if (!gridObject.IsOnGrid) continue;
                // The cast runs only when typeId is Character, and characterId is ignored for
                // every other type.
                if (characterId.HasValue
                    && typeId == TypeIds.Character
                    && ((Character)gridObject).CharacterId != characterId.Value) continue;
                var objectDistance = Vector3Int.Distance(gridObject.Position, position);
                if (result != null && objectDistance >= bestDistance) continue;
                result = gridObject;
                bestDistance = objectDistance;
            }
            return result;
        }

        /// <summary>
        /// Finds the closest grid cell to the origin that has ground material of the given type
        /// </summary>
        public Vector3Int? FindClosestGroundMaterial(Vector3Int position, GroundMaterials material)
        {
            var result = default(Vector3Int?);
            // The search starts from the XZ of position. The callback receives the material passed
            // as the last argument and a candidate position, and returns true only when that
            // cell's ground material matches. result holds the position from a true return, or
            // stays null when nothing matched.
            Search.Search(this, position.XZ(), null, (data, pos) =>
            {
                if ((GroundMaterials) data != GetGroundMaterialAt(pos)) return false;
                result = pos;
                return true;
            }, material);
            return result;
        }

        #endregion

        #region Create/Modify

        /// <summary>
        /// Creates a default world with a round platform in the middle.
        /// </summary>
        /// <param name="gridSize"></param>
        /// <param name="platformRadius">a positive value</param>
        /// <returns></returns>
        public static VoxelGrid CreateDefaultGrid(Vector3Int gridSize, int? platformRadius = null)
        {
            // The default radius is half the smaller horizontal side. For a 20 by 16 grid it is 8,
            // and columns whose distance from the centre (10, 0, 8) is 8 or more get no blocks.
            if (platformRadius == null) platformRadius = Math.Min(gridSize.X, gridSize.Z) / 2;

            var grid = new VoxelGrid(gridSize);
            var gridCenter = new Vector3Int(grid.Width / 2, 0, grid.Depth / 2);
            // The loop variable named y walks the Z axis (Depth); each position is built with Y 0.
            for (var y = 0; y < grid.Depth; y++)
            for (var x = 0; x < grid.Width; x++)
            {
                var cellPos = new Vector3Int(x, 0, y);

                // While a column still has no floor, this stores a WaterHeight equal to WaterLine.
                grid.SetWaterHeight(cellPos, height: WaterLine);

                // out of platform radius bounds
                if (Vector3Int.Distance(gridCenter, cellPos) >= platformRadius.Value) continue;

                // AddBlockAt ignores the Y it is given, so the two calls simply raise the floor
                // twice. On a floorless column the first creates floor 0 and the second lifts it
                // to 1, provided MaxHeight is above 1.
                grid.AddBlockAt(cellPos); // rock at 0
                cellPos.Y += 1;
                grid.AddBlockAt(cellPos); // ground at 1
            }

            return grid;
        }

        /// <summary>
        /// Decides whether two types may share a column; the rules run in order and the first that
        /// applies wins. Equal types and any Obstacle never overlap. When both types have info and
        /// either is Medium, they overlap, and this is checked before the NPC rules. An NPC never
        /// overlaps NPCObstacle. A Character or NPC overlaps a type that has info only if that type
        /// is not an occupier or is Medium. Everything else is false, such as two non-character,
        /// non-Medium types, or a character beside a type with no info.
        /// </summary>
        public static bool CanOverlap(TypeIds a, TypeIds b)
        {
            if (a == b) return false;
            if (a == TypeIds.Obstacle || b == TypeIds.Obstacle) return false;
            var aInfo = ObjectInfos.GetInfo(a);
            var bInfo = ObjectInfos.GetInfo(b);

            if (aInfo != null && bInfo != null)
            {
                if (aInfo.ItemType == ItemTypes.Medium || bInfo.ItemType == ItemTypes.Medium)
                {
                    return true;
                }
            }
            if (aInfo?.ItemType == ItemTypes.NPC && b == TypeIds.NPCObstacle) return false;
            if (bInfo?.ItemType == ItemTypes.NPC && a == TypeIds.NPCObstacle) return false;
            var firstIsCharacter = a == TypeIds.Character || aInfo?.ItemType == ItemTypes.NPC;
            var secondIsCharacter = b == TypeIds.Character || bInfo?.ItemType == ItemTypes.NPC;
            if (firstIsCharacter && bInfo != null) return !bInfo.IsOccupier || bInfo.ItemType == ItemTypes.Medium;
            if (secondIsCharacter && aInfo != null) return !aInfo.IsOccupier || aInfo.ItemType == ItemTypes.Medium;
            return false;
        }

        /// <summary>
        /// Pick chooses an entry from spawnLocations. A null pick gives Unknown; otherwise the
        /// object is placed at that exact position, with no floor snapping, facing Forward.
        /// </summary>
        public PlacementResults TryPlaceAtRandomPosition(GridObject gridObject, Vector3Int[] spawnLocations)
        {
            var pos = spawnLocations.Pick();
            return pos == null ? PlacementResults.Unknown : PlaceOn(gridObject, pos.Value);
        }

        public void GetAdjacentPositionsForItem(Vector3Int origin, int maxNumberOfPositions, TypeIds itemId, List<Vector3Int> outValidPositionsPool)
        {
            // Tries the XZ neighbours of origin in random order, snapping each to its floor or Y
            // 0, and appends those where itemId can be placed. The limit counts what the caller's
            // list already held and is checked only after each add, so a list already at the limit
            // still gets one more valid position.
            using (var pooledPlaces = PooledList<Vector3Int>.Acquire())
            {
                foreach (var dir in Vector3Int.AdjacentDirectionsXZ)
                {
                    pooledPlaces.List.Add(origin + dir);
                }

                pooledPlaces.List.Shuffle();

                foreach (var adjacentCell in pooledPlaces.List)
                {
                    var spawnPos = GetFloorOrZeroHeightPosition(adjacentCell);
                    if (!CanPlace(itemId, spawnPos)) continue;
                    outValidPositionsPool.Add(spawnPos);
                    if (outValidPositionsPool.Count >= maxNumberOfPositions) break;
                }
            }
        }

        /// <summary>
        /// PlaceOff on an unregistered object registers it without putting it in any column, so the
        /// resolution can be found by ID but not by position.
        /// </summary>
        public void AddResolution(Resolution resolution) => PlaceOff(resolution);

        /// <summary>
        /// Lifecycle hooks the grid calls on each object by casting the GridObject. They fire on
        /// registration, on being put into a column (with or without events), on leaving a column,
        /// and on removal from the registry.
        /// </summary>
        internal interface IGridObject
        {
            void OnAddToGrid(VoxelGrid grid);
            void OnPlaceOn(GridTransform transform, bool fireEvents);
            void OnPlaceOff();
            void OnRemoveFromGrid();
        }

        #endregion

        /// <summary>
        /// Column cells indexed [X, Z]; a cell holds objects of every height in its column. This
        /// stays null until Resize or deserialization sets it.
        /// </summary>
        [JsonProperty] private GridCell[,] Grid2D { get; set; }
        /// <summary>
        /// Holds width, MaxHeight and depth. Resize sets it from the array lengths and MaxHeight,
        /// so after a resize Size.Y equals MaxHeight.
        /// </summary>
        [JsonProperty]
        public Vector3Int Size { get; private set; }
        /// <summary>
        /// Exclusive upper bound on Y: AddBlockAt and WiggleBlocks keep floors at or below
        /// MaxHeight - 1.
        /// </summary>
        [JsonProperty]
        public int MaxHeight { get; private set; } = 0;

        /// <summary>
        /// Every roll in the Wiggle methods comes from this one shared instance, not from per-grid
        /// state.
        /// </summary>
        public Random Random => RandomUtils.Instance;
        public int Width => Size.X;
        public int Depth => Size.Z;

        /// <summary>
        /// Registry of every object known to the grid, on or off the grid, keyed by InstanceId.
        /// </summary>
        [JsonProperty]
        private Dictionary<Guid, GridObject> ObjectsById { get; set; } = new Dictionary<Guid, GridObject>();

        /// <summary>
        /// Keyed by character ID
        /// </summary>
        private Dictionary<int, Character> _characterCache;
        /// <summary>
        /// When null, this is built on first read from the registry, and ToDictionary throws if two
        /// characters share a CharacterId. After that, AddToGrid, Remove and OnDeserializedMethod
        /// keep it in step.
        /// </summary>
        private Dictionary<int, Character> CharacterCache => _characterCache ?? (_characterCache = Objects.OfType<Character>().ToDictionary(it => it.CharacterId));
        
        /// <summary>
        /// Live view of the registry's values. Adding or removing objects while enumerating it
        /// makes the enumeration throw, as with any Dictionary.
        /// </summary>
        public Dictionary<Guid, GridObject>.ValueCollection Objects =>
            ObjectsById.Values;

        public Dictionary<int, Character>.ValueCollection Characters =>
            CharacterCache.Values;

        [JsonProperty]
        public EndCondition EndConditions { get; private set; } = new EndCondition();

        /// <summary>
        /// The pending events (not serialized).
        /// </summary>
        public readonly List<SimulationEvent> PendingEvents = new List<SimulationEvent>();

        #region Constructor & Factory methods

        /// <summary>
        /// Used for deserialization; Grid2D stays null until the serializer fills the properties.
        /// </summary>
        [JsonConstructor]
        internal VoxelGrid()
        {
        }

        /// <summary>
        /// With no existing array, Resize builds a fresh GridCell for every column.
        /// </summary>
        public VoxelGrid(Vector3Int size) => Resize(size);

        #endregion

        #region Methods

        /// <summary>
        /// Only X and Z are used. There is no range check, so an X or Z outside the array makes the
        /// indexer throw IndexOutOfRangeException.
        /// </summary>
        private GridCell GetCellAt(Vector3Int position) => Grid2D[position.X, position.Z];

        /// <summary>
        /// Keeps the object's current transform and swaps only the position.
        /// </summary>
        public PlacementResults TryMoveObject(GridObject gridObject, Vector3Int position, bool snapToFloorOrZero = true) => TryMoveObject(gridObject, gridObject.Transform.WithPosition(position), snapToFloorOrZero);
        public PlacementResults TryMoveObject(GridObject gridObject, GridTransform transform, bool snapToFloorOrZero = true)
        {
            // Off-grid objects cannot be moved and must be placed with PlaceOn instead.
            if (!gridObject.IsOnGrid) throw new OffGridException();

            if (snapToFloorOrZero) transform = transform.WithPosition(GetFloorOrZeroHeightPosition(transform.Position));

            // The check ignores the moving object itself and runs before anything changes, so a
            // refused move leaves the object where it was.
            if (!CanPlace(gridObject.TypeId, transform.Position, gridObject)) return PlacementResults.NotPlaced;
            // The old transform is captured before PlaceOff so OnTransformUpdate gets both ends of
            // the move. It is called even when PlaceOn reports Destroyed.
            var origin = gridObject.Transform;

            PlaceOff(gridObject);

            var result = PlaceOn(gridObject, transform);

            gridObject.OnTransformUpdate(origin, transform);

            return result;
        }

        public void ReportEvent(SimulationEvent characterEventArgs)
        {
            // Events are only queued here, not dispatched; an event with EventIds.None is
            // rejected.
            if (characterEventArgs.EventId == EventIds.None) throw new ArgumentException("Invalid event");
            PendingEvents.Add(characterEventArgs);
        }

        /// <summary>
        /// Grid is stored as normal .NET rectangular array for performance reasons.
        /// This method will copy/migrate the existing data if the grid dimentions change.
        /// </summary>
        /// <param name="newSize"></param>
        public void Resize(Vector3Int newSize)
        {
            var oldGrid = Grid2D;
            // On the first call there is no array, so oldSize is null, any size differs, and a
            // fresh array is built.
            var oldSize = oldGrid != null ? (Vector3Int?) Size : null;
            if (newSize == oldSize) return;

            // create grid from array
            var newGrid = new GridCell[newSize.X, newSize.Z];

            // First build: every column gets an empty cell.
            if (oldGrid == null)
                for (var x = 0; x < newSize.X; x++)
                for (var z = 0; z < newSize.Z; z++)
                {
                    newGrid[x, z] = new GridCell();
                }
            else
            {
                // Remove objects that no longer fit in the grid
                var upperBoundX = oldGrid.GetUpperBound(0);
                var upperBoundZ = oldGrid.GetUpperBound(1);
                for (var x = oldGrid.GetLowerBound(0); x <= upperBoundX; x++)
                for (var z = oldGrid.GetLowerBound(1); z <= upperBoundZ; z++)
                {
                    var cell = oldGrid[x, z];
                    // Objects are collected into a pooled list so Destroy does not run while the
                    // cell's own list is being enumerated. Example: shrinking MaxHeight from 8 to
                    // 5 destroys objects at Y 5, 6 and 7.
                    using (var destroyedGridObjectsPool = PooledList<GridObject>.Acquire())
                    {
                        foreach (var gridObject in cell.Objects)
                            if (gridObject.Position.Y >= newSize.Y) destroyedGridObjectsPool.List.Add(gridObject);

                        foreach (var gridObject in destroyedGridObjectsPool.List) gridObject.Destroy();
                    }
                }

                // Migrate the rest
                MigrateGrid(oldGrid, newGrid);
            }

            // MaxHeight is set before Size, and Size takes X and Z from the array actually
            // allocated.
            MaxHeight = newSize.Y;
            Grid2D = newGrid;
            Size = new Vector3Int(Grid2D.GetLength(0), MaxHeight, Grid2D.GetLength(1));
        }

        /// <summary>
        /// Moves the cells of the old grid into the new grid, keeping them centered.
        /// Objects that fall outside of the new grid are destroyed.
        /// </summary>
        /// <param name="oldGrid"></param>
        /// <param name="newGrid"></param>
        private static void MigrateGrid(GridCell[,] oldGrid, GridCell[,] newGrid)
        {
            // Both sizes carry only X and Z, with Y at 0, because heights are not touched here.
            var newSize = new Vector3Int(newGrid.GetLength(0), 0, newGrid.GetLength(1));
            var oldSize = new Vector3Int(oldGrid.GetLength(0), 0, oldGrid.GetLength(1));

            // Remove objects that are out of the grid
            var delta = oldSize - newSize;
            // Half the size difference per axis shifts the old cells so the kept block is centred.
            // Shrinking width 10 to 6 gives delta 4 and offset 2: old columns 0, 1, 8 and 9 fall
            // outside and their objects are destroyed, and new column 0 takes old column 2.
            // Growing 6 to 10 gives offset -2: new columns 0, 1, 8 and 9 get fresh cells, and new
            // column 2 takes old column 0.
            var deltaDiv2 = delta / 2;

            for (var x = 0; x < oldSize.X; x++)
            for (var z = 0; z < oldSize.Z; z++)
            {
                var posInNewGrid = new Vector3Int(x - deltaDiv2.X, 0, z - deltaDiv2.Z);

                if (posInNewGrid.X >= 0 && posInNewGrid.X < newSize.X
                    && posInNewGrid.Z >= 0 && posInNewGrid.Z < newSize.Z)
                {
                    continue; // we don't do changes here
                }

                // item is outside of new grid, destroy it
                using (var destroyedGridObjectsPool = PooledList<GridObject>.Acquire())
                {
                    // Copied to a pooled list first so Destroy is not called while the cell's list
                    // is being enumerated.
                    foreach (var gridObject in oldGrid[x, z].Objects) destroyedGridObjectsPool.List.Add(gridObject);

                    foreach (var gridObject in destroyedGridObjectsPool.List) gridObject.Destroy();
                }
            }

            // Migrate items inside new grid
            for (var x = 0; x < newSize.X; x++)
            for (var z = 0; z < newSize.Z; z++)
            {
                var posInOldGrid = new Vector3Int(x + deltaDiv2.X, 0, z + deltaDiv2.Z);

                if (posInOldGrid.X < 0
                    || posInOldGrid.X >= oldSize.X
                    || posInOldGrid.Z < 0
                    || posInOldGrid.Z >= oldSize.Z)
                {
                    newGrid[x, z] = new GridCell();
                    continue; // nothing to move
                }

                var oldCell = oldGrid[posInOldGrid.X, posInOldGrid.Z];

                // The old GridCell object itself moves into the new array, keeping its floor,
                // water and object list; only each object's X and Z are rewritten below.
                newGrid[x, z] = oldCell;

                foreach (var gridObject in newGrid[x, z].Objects)
                {
                    var obj = (IGridObject) gridObject;

                    // Remove from old position
                    var originalTransform = gridObject.Transform;
                    // OnPlaceOff followed by OnPlaceOn with fireEvents false moves the object's
                    // transform to the new column index. Its Y is kept, and no placement events
                    // are raised.
                    obj.OnPlaceOff();

                    // Update with new position
                    var newPosition = originalTransform.Position;
                    newPosition.X = x;
                    newPosition.Z = z;

                    obj.OnPlaceOn(originalTransform.WithPosition(newPosition), false);
                }
            }
        }

        /// <summary>
        /// These blocks help destroy grass and balance water, so there should be a constant 'wiggle'.
        /// </summary>
        public void WiggleBlocks(Wiggle wiggle)
        {
            // Each column is rolled on its own, and a roll above Chance skips it, so Chance 0.25
            // wiggles about a quarter of the columns per call.
            for (var posX = 0; posX < Width; posX++)
            {
                for (var posZ = 0; posZ < Depth; posZ++)
                {
                    var roll = Random.NextDouble();
                    if (roll > wiggle.Chance) continue;

                    // With Amount 2, the result is one of -2, -1, 0, 1 or 2.
                    var amount = Random.Next(-wiggle.Amount, wiggle.Amount + 1); // plus one to include the max number wanted
                    var foundFloor = TryGetFloorOrZeroHeight(new Vector3Int(posX, 0, posZ), out var pos);
                    // A floorless column counts as -1, so an amount of +1 gives it floor 0.
                    // Example: floor 3 with amount -2 gives floor 1, while no floor with amount -1
                    // gives -2 and stays floorless. When no floor is found, pos is still the
                    // column at Y 0, so it stays in range.
                    var posY = foundFloor ? pos.Y : -1;

                    // This ensures no negatives happen and allows for proper wiggling.
                    var newFloorHeight = posY + amount;
                    
                    
                    // Any result below zero becomes "no floor", so the floor never goes negative,
                    // and a floor stays below MaxHeight, as AddBlockAt keeps it.
                    SetFloorHeightAtPosition(pos, newFloorHeight < 0 ? (int?) null : Math.Min(newFloorHeight, MaxHeight - 1));
                }
            }
        }

        /// <summary>
        /// This is used to wiggle the characters. We only want to do this when the characters are on the grid.
        /// </summary>
        public void WiggleCharacters(Wiggle wiggle)
        {
            using (var validPositionPool = PooledList<Vector3Int>.Acquire())
            {
                foreach (var gridObject in Characters)
                {
                    if (!gridObject.IsOnGrid) continue;
                    var roll = Random.NextDouble();
                    if (roll > wiggle.Chance) continue;

                    // Candidates form a square of side 2 * Amount + 1 around the character at Y 0,
                    // and CanPlace drops out-of-range columns. The character's own column is never
                    // a candidate, because this check ignores no object and two Characters cannot
                    // overlap. Example: Amount 1 tests 9 columns, of which at most 8 are usable.
                    validPositionPool.List.Clear();
                    for (var x = gridObject.Position.X - wiggle.Amount;
                        x <= gridObject.Position.X + wiggle.Amount;
                        x++)
                    {
                        for (var z = gridObject.Position.Z - wiggle.Amount;
                            z <= gridObject.Position.Z + wiggle.Amount;
                            z++)
                        {
                            var pos = new Vector3Int(x, 0, z);
                            if (!CanPlace(TypeIds.Character, pos)) continue;

                            // Characters are not moved onto deep water.
                            if (GetGroundMaterialAt(pos) == GroundMaterials.DeepWater) continue;

                            validPositionPool.List.Add(pos);
                        }
                    }

                    var newPosition = validPositionPool.List.Pick();

                    if (newPosition == null) continue;

                    // TryMoveObject snaps to the floor or Y 0 and checks placement again at that
                    // position, so a chosen column can still be refused.
                    TryMoveObject(gridObject, newPosition.Value);
                }
            }
        }

        /// <summary>
        /// This is used to wiggle the items.  It is meant for medium items such as berryBushes and driftwoods.
        /// </summary>
        public void WiggleItems(Wiggle wiggle)
        {
            using (var validPositionPool = PooledList<Vector3Int>.Acquire())
            {
                foreach (var gridObject in Objects)
                {
                    if (!gridObject.IsOnGrid) continue;
                    if (gridObject.Info.ItemType != ItemTypes.Instrument && gridObject.Info.ItemType != ItemTypes.Medium) continue;

                    var roll = Random.NextDouble();
                    if (roll > wiggle.Chance) continue;

                    validPositionPool.List.Clear();
                    for (var x = gridObject.Position.X - wiggle.Amount;
                        x <= gridObject.Position.X + wiggle.Amount;
                        x++)
                    {
                        for (var z = gridObject.Position.Z - wiggle.Amount;
                            z <= gridObject.Position.Z + wiggle.Amount;
                            z++)
                        {
                            var pos = new Vector3Int(x, 0, z);
                            // Unlike WiggleCharacters, the item itself is ignored in this check,
                            // so its own column can be picked and the move may leave it in place,
                            // snapped to the floor.
                            if (!CanPlace(gridObject, pos)) continue;

                            // Check if entity can exist in the adjecent cells.
                            var material = GetGroundMaterialAt(pos);
                            
                            // The water tests look only at the column's ground material; an item
                            // flagged to be destroyed in that kind of water is never moved onto
                            // it.
                            if(material == GroundMaterials.DeepWater && gridObject.Info.IsDestroyedInDeepWater)
                                continue;

                            if (material == GroundMaterials.ShallowWater && gridObject.Info.IsDestroyedInShallowWater)
                                continue;

                            validPositionPool.List.Add(pos);
                        }
                    }

                    var newPosition = validPositionPool.List.Pick();

                    if (newPosition == null) continue;

                    TryMoveObject(gridObject, newPosition.Value);
                }
            }
        }

        /// <summary>
        /// Builds a separate grid by writing this one to JSON and reading it back, so the copy
        /// holds exactly what serialization writes.
        /// </summary>
        public VoxelGrid Copy() => FromJson(ToJson());
        
        public static VoxelGrid FromJson(string json) => JsonConvert.DeserializeObject<VoxelGrid>(json);

        public static string ToJson(VoxelGrid grid) => JsonConvert.SerializeObject(grid);

        public string ToJson() => ToJson(this);

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Rebuilds the character index from the registry after loading; Add throws if two
            // characters share a CharacterId.
            if (_characterCache == null) _characterCache = new Dictionary<int, Character>();
            _characterCache.Clear();
            foreach (var gridObject in Objects)
            {
                if (gridObject is Character ch) _characterCache.Add(ch.CharacterId, ch);
            }
        }

        #endregion

        /// <summary>
        /// Determines if the object is added to the grid
        /// </summary>
        public bool Contains(GridObject obj)
        {
            // Linear in the number of registered objects, unlike the keyed lookup in
            // GetObjectById; PlaceOn and PlaceOff call this on every placement.
            foreach (var gridObject in Objects)
                if (obj == gridObject)
                    return true;

            return false;
        }
    
        /// <summary>
        /// Out-of-range positions, including a Y outside 0 to MaxHeight-1, give Unknown rather than
        /// throwing.
        /// </summary>
        public GroundMaterials GetGroundMaterialAt(Vector3Int position2d) => IsInRange(position2d) ? GetCellAt(position2d).GroundMaterial:GroundMaterials.Unknown;
        
        public bool HasWaterAt(Vector3Int position)
        {
            // The range check includes Y, and the cell then decides for that Y.
            if (!IsInRange(position)) return false;
            return GetCellAt(position).HasWaterAt(position.Y);
        }

        /// <summary>
        /// Y must be in range too, which is why callers pass positions with Y 0.
        /// </summary>
        public bool HasFloorAt(Vector3Int cellPosition)
        {
            if (!IsInRange(cellPosition)) return false;
            return GetCellAt(cellPosition).FloorHeight != null;
        }

        /// <summary>
        /// Sets the water height relative to the cell's floor height (or zero when the cell has no floor).
        /// </summary>
        public void SetWaterHeight(Vector3Int position, int height)
        {
            // No range check here, so X and Z must be inside the grid. Example: floor 2 with
            // height 1 stores WaterHeight 3, and no floor with height 1 stores 1.
            var cell = GetCellAt(position);
            cell.WaterHeight = (cell.FloorHeight ?? 0) + height;
        }

        #region Placement

        public bool CanPlace(GridObject existingObject, Vector3Int cellPosition) => CanPlace(existingObject.TypeId, cellPosition, existingObject);

        /// <summary>
        /// Only the XZ column is range-checked. Every object in the column counts, whatever its
        /// height, and each must allow overlap with objectType. objToIgnore lets an object be
        /// tested against its own column without blocking itself, and an empty column allows
        /// placement.
        /// </summary>
        public bool CanPlace(TypeIds objectType, Vector3Int cellPosition, GridObject objToIgnore = null)
        {
            // are we in range?
            if (!IsInRange(cellPosition.WithY(0))) return false;

            // Check all objects at position to see if we can overlap them
            using (var pooledObjects = PooledList<GridObject>.Acquire())
            {
                GetObjectsAt(cellPosition, pooledObjects.List, false);
                foreach (var otherGridObject in pooledObjects.List)
                {
                    if (otherGridObject == objToIgnore) continue;
                    if (!CanOverlap(otherGridObject.TypeId, objectType)) return false;
                }
                return true;
            }
        }

        #region Place/Remove from Grid

        private void AddToGrid(GridObject gridObject)
        {
            // An object tied to a different grid is refused; a null Grid or this grid passes.
            var gridRef = gridObject.Grid;
            if (gridRef != null && gridRef != this) throw new Exception("Object belongs to other grid");
            var entityId = gridObject.InstanceId;
            if (ObjectsById.ContainsKey(entityId)) throw new Exception("Duplicate Instance IDs");
            // CharacterCache is read before the object enters ObjectsById. If the cache is built
            // lazily right here, it therefore cannot already hold the new character and report a
            // false duplicate. A duplicate also throws before the registry changes.
            if (gridObject is Character ch)
            {
                if (CharacterCache.ContainsKey(ch.CharacterId)) throw new Exception("Duplicate Character Id");
                CharacterCache.Add(ch.CharacterId, ch);
            }

            ObjectsById.Add(entityId, gridObject);
            ((IGridObject) gridObject).OnAddToGrid(this);
        }

        /// <summary>
        /// Move a grid object to the position on the grid.
        /// Keeps Y, height
        /// Flat in XZ
        /// </summary>
        /// <param name="gridObject"></param>
        /// <param name="position">The target grid position. Y is the height (floor will be Y=0).</param>
        /// <param name="forceHeight">Snaps the Y coord to the floor height of the cell</param>
        /// <returns></returns>
        public PlacementResults PlaceOn(GridObject gridObject, Vector3Int position, bool forceHeight = false) => PlaceOn(gridObject, new GridTransform(position, Vector3Int.Forward), forceHeight);

        public PlacementResults PlaceOn(GridObject gridObject, GridTransform transform, bool forceHeight = false)
        {
            // A zero direction is rejected first. PlaceOn does not take the object out of a column
            // it already occupies, so TryMoveObject and SetFloorHeightAtPosition call PlaceOff
            // first.
            if (transform.Direction.Equals(Vector3Int.Zero)) throw new Exception("Bad direction");
            if (forceHeight)
                transform = transform.WithPosition(GetFloorOrZeroHeightPosition(transform.Position));
            if (!CanPlace(gridObject.TypeId, transform.Position, gridObject)) return PlacementResults.NotPlaced;
            if (!Contains(gridObject)) AddToGrid(gridObject);
            var cell = GetCellAt(transform.Position);
            cell.Objects.Add(gridObject);
            var obj = (IGridObject) gridObject;
            obj.OnPlaceOn(transform, true);

            // OnPlaceOn may leave the object destroyed, and that is reported as Destroyed rather
            // than Placed.
            return gridObject.IsDestroyed ? PlacementResults.Destroyed : PlacementResults.Placed;
        }

        public void PlaceOff(GridObject gridObject)
        {
            // An unregistered object is registered and told it is off the grid, which is how
            // off-grid objects such as resolutions enter the registry. An object in a column is
            // removed from the list of the column found by its current Position and is told
            // OnPlaceOff.
            if (!Contains(gridObject))
            {
                AddToGrid(gridObject);
                var obj = (IGridObject) gridObject;
                obj.OnPlaceOff();
            }

            if (gridObject.IsOnGrid)
            {
                var cell = GetCellAt(gridObject.Position);
                cell.Objects.Remove(gridObject);

                var obj = (IGridObject) gridObject;
                obj.OnPlaceOff();
            }
        }

        public bool Remove(GridObject gridObject)
        {
            // Takes the object out of its column first, then out of the registry and the character
            // index. OnRemoveFromGrid is called whether or not the object was registered, and the
            // return value says which it was.
            if (gridObject.IsOnGrid) PlaceOff(gridObject);
            var removed = ObjectsById.Remove(gridObject.InstanceId);
            if (removed && gridObject is Character ch)
            {
                var removedChar = CharacterCache.Remove(ch.CharacterId);
                // A registered character missing from the index throws, since the registry and the
                // index must stay in step.
                if (!removedChar) throw new Exception("Character should have been in cache;");
            }

            var obj = (IGridObject) gridObject;
            obj.OnRemoveFromGrid();

            return removed;
        }

        #endregion Place/Remove

        #region Position

        /// <summary>
        /// Replaces the floor blocks at the position by setting a new floor height.  If you are adding water, you should probably use SetWaterHeight.
        /// </summary>
        /// <param name="cellPosition">XZ position</param>
        /// <param name="newFloorHeight">Where the floor is in terms of Y in cellPosition</param>
        /// <returns></returns>
        public bool SetFloorHeightAtPosition(Vector3Int cellPosition, int? newFloorHeight)
        {
            // Any Y passed in is dropped, because the whole column is the unit changed.
            cellPosition = cellPosition.WithY(0);
            if (!IsInRange(cellPosition)) return false;

            using (var pooledObjects = PooledList<GridObject>.Acquire())
            using (var pooledGridObjectPlacementPositions = PooledList<Vector3Int>.Acquire())
            {
                // Objects are collected, taken off, the floor is changed, and then they are placed
                // back, since heights and placement depend on the new floor. The two pooled lists
                // are parallel: index i holds an object and its target position.
                GetObjectsAt(cellPosition, pooledObjects.List, false);

                var cell = GetCellAt(cellPosition);
                // No floor counts as height 0, where objects on a floorless column stand, so
                // objects keep to their floor. Example: going from floor 2 to no floor gives delta
                // -2, so an object at Y 2 drops to 0. Going from no floor to floor 0 leaves it at 0.
                var currentFloor = cell.FloorHeight ?? 0;
                var newFloor = newFloorHeight ?? 0;
                var delta = newFloor - currentFloor;
                var offset = Vector3Int.Up * delta;

                foreach (var objectAtPosition in pooledObjects.List)
                {
                    // Every object in the column shifts by the same delta: raising floor 1 to 3
                    // lifts an object at Y 1 to 3 and one at Y 4 to 6.
                    var newObjectPosition = objectAtPosition.Position + offset;

                    // Put objects that were placed on the floor from moving down
                    if (newObjectPosition.Y < 0) newObjectPosition.Y = 0;

                    pooledGridObjectPlacementPositions.List.Add(newObjectPosition);

                    PlaceOff(objectAtPosition); // this removes it from lists, keep references alive first
                }

                cell.FloorHeight = newFloorHeight;

                var count = pooledObjects.List.Count;
                for (var i = 0; i < count; i++)
                {
                    var gridObject = pooledObjects.List[i];
                    var gridObjectPosition = pooledGridObjectPlacementPositions.List[i];

                    // Objects go back through the position overload, so each gets a fresh
                    // transform facing Vector3Int.Forward, and any object PlaceOn refuses is
                    // destroyed.
                    if (PlaceOn(gridObject, gridObjectPosition) == PlacementResults.NotPlaced)
                    {
                        gridObject.Destroy();
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Retrieves the cell's floor position (Y) or if it doesn't exist, the cell base Y = 0.
        /// </summary>
        public Vector3Int GetFloorOrZeroHeightPosition(Vector3Int cellPosition)
        {
            // Out-of-range columns still return a position at Y 0, so callers that need a valid
            // cell must check range themselves. Example: a column with floor 3 gives (x, 3, z),
            // and a floorless one gives (x, 0, z).
            var posAtZero = cellPosition.WithY(0); // Using 0 floor position

            // Invalid position
            if (!IsInRange(posAtZero)) return posAtZero;

            // Basic case, floor at height zero
            if (!HasFloorAt(posAtZero)) return posAtZero;

            // Get cell's floor height
            var height = GetCellAt(cellPosition).FloorHeight ?? 0;
            return cellPosition.WithY(height);
        }
        
        /// <summary>
        /// Retrieves the cell's floor position (Y); returns false if the cell has no floor or is out of range.
        /// </summary>
        public bool TryGetFloorOrZeroHeight(Vector3Int cellPosition, out Vector3Int floorPosition)
        {
            // Unlike GetFloorOrZeroHeightPosition, this returns false for a floorless or
            // out-of-range column. floorPosition is still left at Y 0 in that case, which
            // WiggleBlocks relies on.
            floorPosition = cellPosition.WithY(0); // Using 0 floor position

            // Invalid position
            if (!IsInRange(floorPosition)) return false;

            // Basic case, floor at height zero
            if (!HasFloorAt(floorPosition)) return false;

            // Get cell's floor height
            var height = GetCellAt(floorPosition).FloorHeight ?? 0;
            floorPosition = floorPosition.WithY(height);
            return true;
        }
        
        /// <summary>
        /// Verifies that the grid position exists within the range of the current grid.
        /// </summary>
        public bool IsInRange(Vector3Int gridPosition)
        {
            // All three axes must fall within 0 to Size-1. A column check must therefore pass a Y
            // from 0 to MaxHeight-1, which is why callers use WithY(0), and with MaxHeight 0
            // nothing is in range.
            if (0 > gridPosition.X || gridPosition.X >= Size.X) return false;
            if (0 > gridPosition.Y || gridPosition.Y >= Size.Y) return false;
            if (0 > gridPosition.Z || gridPosition.Z >= Size.Z) return false;
            
            return true;
        }

        #endregion

        #endregion Placement

        #region Blocks

        public bool RemoveBlockAt(Vector3Int cellPosition)
        {
            cellPosition = cellPosition.WithY(0);
            if (!IsInRange(cellPosition)) return false;
            if (!HasFloorAt(cellPosition)) return false;
            // Lowers the floor by one, and a floorless column returns false. Example: floor 3
            // becomes 2, and floor 0 becomes no floor.
            cellPosition = GetFloorOrZeroHeightPosition(cellPosition); // grab the floor
            --cellPosition.Y; // one lower!
            var newHeight = cellPosition.Y >= 0 ? (int?)cellPosition.Y : null;
            return SetFloorHeightAtPosition(cellPosition, newHeight);
        }

        public bool AddBlockAt(Vector3Int cellPosition)
        {
            cellPosition = cellPosition.WithY(0);
            if (!IsInRange(cellPosition)) return false;
            // A floorless column gets floor 0; otherwise the floor rises by one unless that would
            // reach MaxHeight. Example with MaxHeight 4: floor 2 becomes 3, while floor 3 stays
            // and the call returns false.
            if (!HasFloorAt(cellPosition)) return SetFloorHeightAtPosition(cellPosition, 0);
            cellPosition = GetFloorOrZeroHeightPosition(cellPosition);
            
            // check if we can even expand up here
            if (++cellPosition.Y >= MaxHeight) return false;            
            
            return SetFloorHeightAtPosition(cellPosition, cellPosition.Y);
        }

        #endregion
    }
}
