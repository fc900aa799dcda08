/*
 * Static helpers that turn objects and terrain cells into float features for the learning sensors.
 * An object's type can be encoded four ways: one-hot on the type id, a fixed list of 17 property
 * flags, or the id written as binary or as shifted ternary digits. GetObjectTypeObservationLength
 * gives the slot count for each encoding, and AddObjectTypeObservation fills the slots.
 * AddTerrainPropertiesObservation writes 12 features for a cell relative to a character, and each
 * flag helper returns 0 or 1.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Sensors.Encoders {
    public static class ObservationEncoder {
        /// <summary>
        /// This must equal the number of values AddTerrainPropertiesObservation writes: 3 cell
        /// flags, 3 occupier bits, 5 height bands and 1 normalized height.
        /// </summary>
        public const int NumTerrainProperties = 12;
        /// <summary>
        /// This must equal the number of flags AddObjectPropertiesObservation writes.
        /// </summary>
        public const int ObjectPropertiesLength = 17;
        /// <summary>
        /// This is the one-hot width and the value passed to NarySize for the binary and ternary
        /// widths; since type ids are used directly as one-hot indices, ids must be below it.
        /// </summary>
        private const int NumPerceivable = 255;

        /// <summary>
        /// Writes 17 flags in a fixed order to slots 0 to 16, each as the maximum of the flag and
        /// the slot's current value, so a slot already at 1 stays 1. The caller must zero the span
        /// to get only this object's flags, and a span shorter than 17 throws on indexing.
        /// </summary>
        public static void AddObjectPropertiesObservation(ObjectInfo objectInfo, Span<float> values) {
            var index = 0;
            values[index] = Math.Max(CanBeDestroyed(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(IsHoldable(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(IsDroppedWhenUsed(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(UsableOnGrid(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(MakesStuff(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(IsNPC(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(TreeLike(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(FlowerLike(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(MakesFire(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(MovesStuff(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(DoesDamage(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(IsCharacter(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(IsCollectible(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(IsFire(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(IsPaint(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(IsPaintColourRed(objectInfo), values[index]);
            index++;
            values[index] = Math.Max(IsFood(objectInfo), values[index]);
            index++;
        }

        /// <summary>
        /// Fire counts as destroyable even when its IsDestructible is false.
        /// </summary>
        public static int CanBeDestroyed(ObjectInfo objectInfo) => objectInfo.IsDestructible || objectInfo.TypeId == TypeIds.Fire ? 1 : 0;
        public static int IsHoldable(ObjectInfo objectInfo) => objectInfo.IsGrabbable ? 1 : 0;

        public static int IsDroppedWhenUsed(ObjectInfo objectInfo) {
            switch (objectInfo.TypeId) {
                case TypeIds.TreeFruit:
                case TypeIds.Ball:
                case TypeIds.Flower:
                case TypeIds.FlowerSeed:
                case TypeIds.SmallSnowball:
                case TypeIds.WiltedFlower:
                    return 1;
            }

            return 0;
        }

        public static int UsableOnGrid(ObjectInfo objectInfo) => objectInfo.IsUsableOnGrid ? 1 : 0;

        /// <summary>
        /// This is 1 when CreatesObjects has at least one entry, or for BlockMaker; a null or empty
        /// CreatesObjects alone gives 0.
        /// </summary>
        public static int MakesStuff(ObjectInfo objectInfo) =>
            objectInfo.CreatesObjects is {Length: > 0} || objectInfo.TypeId == TypeIds.BlockMaker ? 1 : 0;

        public static int IsNPC(ObjectInfo objectInfo) {
            switch (objectInfo.TypeId) {
                case TypeIds.Salamander:
                case TypeIds.Dog:
                case TypeIds.SnowPal:
                    return 1;
            }

            return 0;
        }

        public static int TreeLike(ObjectInfo objectInfo) {
            switch (objectInfo.TypeId) {
                case TypeIds.Tree:
                case TypeIds.Bush:
                case TypeIds.Cactus:
                case TypeIds.TreeFruit:
                    return 1;
            }

            return 0;
        }

        public static int FlowerLike(ObjectInfo objectInfo) {
            switch (objectInfo.TypeId) {
                case TypeIds.Flower:
                case TypeIds.FlowerSeed:
                case TypeIds.WiltedFlower:
                    return 1;
            }

            return 0;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this is 1 when CreatesObjects is non-null and
        /// contains Fire, or when the type is Flute or Torch.
        /// </summary>
        public static int MakesFire(ObjectInfo objectInfo) =>
            objectInfo.CreatesObjects != null && Array.IndexOf(objectInfo.CreatesObjects, TypeIds.Fire) >= 0 ||
            objectInfo.TypeId == TypeIds.Flute ||
            objectInfo.TypeId == TypeIds.Torch
                ? 1
                : 0;

        public static int MovesStuff(ObjectInfo objectInfo) {
            switch (objectInfo.TypeId) {
                case TypeIds.BlockMaker:
                case TypeIds.Bat:
                case TypeIds.Shovel:
                    return 1;
            }

            return 0;
        }

        public static int DoesDamage(ObjectInfo objectInfo) {
            switch (objectInfo.TypeId) {
                case TypeIds.Axe:
                case TypeIds.Bat:
                case TypeIds.SmallSnowball:
                    return 1;
            }

            return 0;
        }

        public static int IsCharacter(ObjectInfo objectInfo) {
            switch (objectInfo.TypeId) {
                case TypeIds.Character:
                case TypeIds.FakeAgent:
                    return 1;
            }

            return 0;
        }

        public static int IsCollectible(ObjectInfo objectInfo) => objectInfo.TypeId == TypeIds.Crystal ? 1 : 0;
        public static int IsFire(ObjectInfo objectInfo) => objectInfo.TypeId == TypeIds.Fire ? 1 : 0;

        public static int IsPaint(ObjectInfo objectInfo) {
            switch (objectInfo.TypeId) {
                case TypeIds.RedPaint:
                case TypeIds.RedPaintBrush:
                    return 1;
            }

            return 0;
        }

        public static int IsPaintColourRed(ObjectInfo objectInfo) {
            switch (objectInfo.TypeId) {
                case TypeIds.RedPaint:
                case TypeIds.RedPaintBrush:
                    return 1;
            }

            return 0;
        }

        public static int IsFood(ObjectInfo objectInfo) {
            switch (objectInfo.TypeId) {
                case TypeIds.TreeFruit:
                case TypeIds.FlowerSeed:
                    return 1;
            }

            return 0;
        }

        public static void AddObjectTypeObservation(GridObject observedObject,
                                                    ObjectObservationEncodings objectObservationEncoding,
                                                    Span<float> outTargetSpan) {
            // The type id cast to int is both the one-hot slot and the number that the binary and
            // ternary encoders write.
            var index = (int) observedObject.TypeId;

            switch (objectObservationEncoding) {
                case ObjectObservationEncodings.OneHot:
                    // Only this slot is set; every other slot depends on the caller having cleared
                    // the span.
                    outTargetSpan[index] = 1;
                    break;
                case ObjectObservationEncodings.Properties:
                    // This branch reads the object's Info rather than only its type id, so flags
                    // such as IsDestructible or CreatesObjects come from the info.
                    AddObjectPropertiesObservation(observedObject.Info, outTargetSpan);
                    break;
                case ObjectObservationEncodings.Binary:
                    AddBinaryNumberObservation(index, outTargetSpan);
                    break;
                case ObjectObservationEncodings.Ternary:
                    AddTernaryNumberObservation(index, outTargetSpan);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(objectObservationEncoding), objectObservationEncoding,
                                                          null);
            }
        }

        /// <summary>
        /// Callers size their spans with this count, so it must match what each branch of
        /// AddObjectTypeObservation writes.
        /// </summary>
        public static int GetObjectTypeObservationLength(ObjectObservationEncodings observationEncoding) =>
            observationEncoding switch {
                ObjectObservationEncodings.OneHot => NumPerceivable,
                ObjectObservationEncodings.Properties => ObjectPropertiesLength,
                ObjectObservationEncodings.Binary => MathHelpers.NarySize(NumPerceivable, 2),
                ObjectObservationEncodings.Ternary => MathHelpers.NarySize(NumPerceivable, 3),
                _ => throw new ArgumentOutOfRangeException(nameof(observationEncoding), observationEncoding, null)
            };

        /// <summary>
        /// Writes number as binary digits, most significant first, using the span length as the
        /// digit count. Example with 4 slots and number 5: the divisor starts at 8 and gives 0
        /// (rest 5), then 1 (rest 1), then 0, then 1, so the slots read 0,1,0,1.
        /// </summary>
        public static void AddBinaryNumberObservation(int number, Span<float> outTargetSpan) {
            var maxNumber = (1 << outTargetSpan.Length) - 1;
            var divideIterator = 1 << (outTargetSpan.Length - 1);
            // With 4 slots the largest encodable number is 15, and anything larger throws instead
            // of losing its high digits.
            if (number > maxNumber) throw new Exception("Attempting to encode a too big of a number into binary");

            var numberToProcess = number;
            for (var i = 0; i < outTargetSpan.Length; i++) {
                outTargetSpan[i] = numberToProcess / divideIterator;
                numberToProcess %= divideIterator;
                divideIterator >>= 1;
            }
        }

        /// <summary>
        /// Writes number as base-3 digits, most significant first, each shifted down by 1 so that
        /// every slot holds -1, 0 or 1. Example with 3 slots and number 5: divisor 9 gives 0, which
        /// becomes -1 (rest 5); divisor 3 gives 1, which becomes 0 (rest 2); divisor 1 gives 2,
        /// which becomes 1; so the slots read -1,0,1.
        /// </summary>
        public static void AddTernaryNumberObservation(int number, Span<float> outTargetSpan) {
            // Math.Pow returns a double, so the bound and the divisor are cast to int; with 3
            // slots they are 26 and 9.
            int maxNumber = (int) (Math.Pow(3d, outTargetSpan.Length) - 1);
            int divideIterator = (int) Math.Pow(3d, outTargetSpan.Length - 1);
            if (number > maxNumber)
                throw new Exception("Attempting to encode a too big of a number into binary");

            int numberToProcess = number;
            for (int i = 0; i < outTargetSpan.Length; i++) {
                outTargetSpan[i] = numberToProcess / divideIterator -
                                   1;
                numberToProcess %= divideIterator;
                divideIterator /= 3;
            }
        }

        /// <summary>
        /// Fills 12 slots in order: forbidden, deep water, shallow water, three occupier bits, five
        /// height bands and the normalized height. Example: ground height 3 under a character at
        /// height 5 gives a relative height of -2, which sets the two-or-more-below band and a
        /// normalized height of -0.4.
        /// </summary>
        public static void AddTerrainPropertiesObservation(CharacterObject character, Vec2Int absoluteCell,
                                                           Span<float> values) {
            var grid = character.Grid;
            var groundHeight = grid.GetSurfaceHeight(absoluteCell);
            // A negative value means the cell's surface is below the character.
            var relativeHeight = groundHeight - character.Position.Y;

            var i = 0;

            values[i++] = IsForbiddenCell(absoluteCell, grid);
            values[i++] = IsDeepWater(absoluteCell, grid);
            values[i++] = IsShallowWater(absoluteCell, grid);

            (values[i++], values[i++], values[i++]) = HasOccupier(absoluteCell, grid);

            values[i++] = IsTwoOrMoreBelow(relativeHeight);
            values[i++] = IsOneBelow(relativeHeight);
            values[i++] = IsSameHeight(relativeHeight);
            values[i++] = IsOneAbove(relativeHeight);
            values[i++] = IsTwoOrMoreAbove(relativeHeight);

            values[i++] = NormalizedRelativeHeight(relativeHeight);
        }

        /// <summary>
        /// A cell outside the grid counts as forbidden, and a cell inside it is forbidden only if
        /// an Obstacle is among its objects.
        /// </summary>
        public static int IsForbiddenCell(Vec2Int absoluteCell, VoxelGrid grid) {
            if (grid.IsInRange(absoluteCell)) {
                var objectsAtCell = grid.GetObjectsAt(absoluteCell);
                if (!objectsAtCell.Exists(obj => obj.TypeId == TypeIds.Obstacle)) return 0;
            }

            return 1;
        }

        public static int IsDeepWater(Vec2Int absoluteCell, VoxelGrid grid) =>
            grid.GetGroundMaterialAt(absoluteCell) == GroundMaterials.DeepWater ? 1 : 0;

        public static int IsShallowWater(Vec2Int absoluteCell, VoxelGrid grid) =>
            grid.GetGroundMaterialAt(absoluteCell) == GroundMaterials.ShallowWater ? 1 : 0;

        /// <summary>
        /// Occupier bits: no occupier or an out-of-range cell gives (0,0,0), height 1 gives
        /// (1,0,0), 2 gives (1,1,0), 3 gives (1,0,1), and any other height gives (1,1,1). Only the
        /// object that GetObjectAt returns for the IsOccupier test is used.
        /// </summary>
        public static (int, int, int) HasOccupier(Vec2Int absoluteCell, VoxelGrid grid) {
            if (!grid.IsInRange(absoluteCell))
                return (0, 0, 0);

            var occupier = grid.GetObjectAt(absoluteCell, obj => obj.Info.IsOccupier);
            switch (occupier?.Height) {
                case null:
                    return (0, 0, 0);
                case 1:
                    return (1, 0, 0);
                case 2:
                    return (1, 1, 0);
                case 3:
                    return (1, 0, 1);
                default:
                    return (1, 1, 1);
            }
        }

        /// <summary>
        /// The five bands split relative height into -2 or less, -1, 0, 1, and 2 or more, so
        /// exactly one of them is 1 for any value.
        /// </summary>
        public static int IsTwoOrMoreBelow(int relativeHeight) => relativeHeight <= -2 ? 1 : 0;

        public static int IsOneBelow(int relativeHeight) => relativeHeight == -1 ? 1 : 0;
        public static int IsSameHeight(int relativeHeight) => relativeHeight == 0 ? 1 : 0;
        public static int IsOneAbove(int relativeHeight) => relativeHeight == 1 ? 1 : 0;
        public static int IsTwoOrMoreAbove(int relativeHeight) => relativeHeight >= 2 ? 1 : 0;

        // NOTE: This method relies on the relative height being in the range [-5,5] for normalized between [-1,1]
        public static float NormalizedRelativeHeight(int relativeHeight) =>
            MathHelpers.Clamp(relativeHeight / 5f, -1, 1);
    }
}
