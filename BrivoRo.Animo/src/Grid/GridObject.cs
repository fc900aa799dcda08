/*
 * Base class for objects placed on a voxel grid, plus its off-grid exception and an immutable
 * transform holding position and facing. The grid drives the life cycle through the explicit
 * IGridObject members: adding sets Grid, placing stores the transform, placing off clears it, and
 * removing clears Grid. Each of these forwards to a protected virtual hook, and TransformOnGrid is
 * only written there. The public setters build a new GridTransform and ask the grid to move the
 * object. Subclasses override the intent, conflict and reaction hooks; OnSmack carries a default
 * push. GridTransform converts between world coordinates and coordinates relative to the facing.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Newtonsoft.Json;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;


namespace BrivoRo.Animo.Grid
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class GridObject : VoxelGrid.IGridObject
    {
        [JsonProperty]
        public TypeIds TypeId => Info.TypeId;
        [JsonProperty, Reference]
        public VoxelGrid Grid { get; private set; }
        [JsonProperty]
        public virtual GridTransform? TransformOnGrid { get; private set; }
        [JsonProperty]
        public bool IsDestroyed { get; private set; }
        /// <summary>
        /// A new Guid is made on every construction; deserialization may overwrite it through the
        /// private setter.
        /// </summary>
        [JsonProperty]
        public Guid InstanceId { get; private set; } = Guid.NewGuid();
        [JsonProperty]
        public int VariantId { get; set; } = 0;

        /// <summary>
        /// Looked up from the runtime type in the constructor, so each subclass gets its own info,
        /// and TypeId is read from it.
        /// </summary>
        public readonly ObjectInfo Info;

        public bool IsOnGrid => TransformOnGrid != null;
        public abstract bool CanBeOnGrid { get; }
        public virtual GridTransform Transform
        {
            // Position and Direction go through this getter, so reading either one off the grid
            // throws OffGridException.
            get => TransformOnGrid ?? throw new OffGridException();
        }

        protected Random Random => Grid.Random;

        public Vector3Int Position
        {
            get => Transform.Position;
        }
        public Vector3Int Direction
        {
            get => Transform.Direction;
        }

        protected GridObject()
        {
            Info = ObjectInfos.GetInfo(GetType());
        }

        public virtual PlacementResults TrySetPosition(Vector3Int newPosition)
        {
            // Reads the current Transform first, so calling this off the grid throws before the
            // grid is asked.
            return TrySetTransform(Transform.WithPosition(newPosition));
        }

        public virtual PlacementResults TrySetDirection(Vector3Int newDirection)
        {
            return TrySetTransform(Transform.WithDirection(newDirection));
        }

        public virtual PlacementResults TrySetTransform(Vector3Int newPosition, Vector3Int newDirection)
        {
            return this.TrySetTransform(new GridTransform(newPosition, newDirection));
        }

        public virtual PlacementResults TrySetTransform(GridTransform transform)
        {
            // Only objects already placed can be moved; placing from off the grid happens through
            // the grid itself.
            if (!IsOnGrid)
                throw new OffGridException();
            return Grid.TryMoveObject(this, transform, true);
        }

        void VoxelGrid.IGridObject.OnAddToGrid(VoxelGrid grid)
        {
            Grid = grid;
            OnAddToGrid();
        }

        void VoxelGrid.IGridObject.OnPlaceOn(GridTransform transform, bool fireEvents)
        {
            // A zero direction is rejected. With fireEvents false, the transform is stored but
            // OnPlaceOn, and with it the water destruction check, is skipped.
            if (transform.Direction.SqrMagnitude == 0)
                throw new Exception("Bad Direction");
            this.TransformOnGrid = transform;
            if (fireEvents)
                OnPlaceOn();
        }

        void VoxelGrid.IGridObject.OnPlaceOff()
        {
            // The old transform is captured before it is cleared, so the hook can still see where
            // the object was.
            var oldTransform = IsOnGrid ? (GridTransform?) Transform : null;
            TransformOnGrid = null;
            OnPlaceOff(oldTransform);
        }

        void VoxelGrid.IGridObject.OnRemoveFromGrid()
        {
            // The grid reference is kept in a local for the hook, since Grid is already null when
            // the hook runs.
            var oldGrid = Grid;
            Grid = null;
            OnRemoveFromGrid(oldGrid);
        }


        protected virtual void OnAddToGrid()
        {

        }

        protected virtual void OnPlaceOn()
        {
            // Objects whose info marks them as destroyed by water are destroyed as soon as they
            // land in the matching water type.
            var groundType = Grid.GetGroundMaterialAt(Position);
            if (Info.IsDestroyedInDeepWater && groundType == GroundMaterials.DeepWater)
                Destroy();
            if (Info.IsDestroyedInShallowWater && groundType == GroundMaterials.ShallowWater)
                Destroy();
        }

        protected virtual void OnPlaceOff(GridTransform? oldTransform)
        {

        }

        protected virtual void OnRemoveFromGrid(VoxelGrid oldGrid)
        {

        }
        

        /// <summary>
        /// Only clears the destroyed flag; the grid membership and transform are left as they are.
        /// </summary>
        public virtual void Reset()
        {
            IsDestroyed = false;
        }

        public virtual void HandleConflict(IEnumerable<Intent> conflicts, Intent intent, List<GridObject> toRecalculate)
        {

        }

        public virtual void ExecuteIntent(Intent intent, List<GridObject> toRecalculate)
        {
        }

        public virtual Intent CalculateIntent()
        {
            return null;
        }

        /// <summary>
        /// A second call returns early. The first call removes the object from its grid before
        /// setting the flag, so Grid must still be set.
        /// </summary>
        public virtual void Destroy()
        {
            if (this.IsDestroyed) return;
            this.Grid.Remove(this);
            IsDestroyed = true;
        }


        public virtual void OnTransformUpdate(GridTransform oldTransform, GridTransform newTransform)
        {
            
        }
        
        public virtual bool OnSlashed(GridObject source, Character causer)
        {
            return false;
        }

        public virtual bool OnBurn(GridObject source, Character causer)
        {
            return false;
        }

        public virtual bool OnSplashed(GridObject source, Character causer)
        {
            return false;
        }

        /// <summary>
        /// Returns true whenever a smack is handled, even if nothing moved. It returns false only
        /// off the grid or for Medium items. The push target is the position plus the offset from
        /// the source after ClampBounds(1), snapped to that column's floor.
        /// </summary>
        public virtual bool OnSmack(GridObject source, Character causer)
        {
            if (!IsOnGrid)
                return false;
            if (Info.ItemType == ItemTypes.Medium)
                return false;
            var diff = Position - source.Position;
            var step = diff.ClampBounds(1);
            var pushed = Position + step;
            var pushedFloor = Grid.GetFloorOrZeroHeightPosition(pushed);
            // A target floor higher than the current Y blocks the push, but the smack still counts
            // as handled.
            if (pushedFloor.Y - Position.Y > 0)
                return true;
            if (!Info.CanBePushed) return true;
            var oldPosition = Position;
            var placementResult = Grid.TryMoveObject(this, pushedFloor, true);
            // PushedPosition is recorded for any outcome other than NotPlaced, which includes
            // being destroyed on arrival.
            if (placementResult != PlacementResults.NotPlaced && this is Item item)
                item.PushedPosition = pushedFloor;
            // The causer is told the outcome, so it must not be null whenever a push goes ahead.
            if (placementResult == PlacementResults.Destroyed)
                causer.DestroyedObject(this, pushedFloor);
            if (placementResult == PlacementResults.Placed)
                causer.MovedObject(this, oldPosition);
            return true;
        }

        public virtual void OnStepPerformed()
        {

        }        
    }

    /// <summary>
    /// Thrown when transform data is read or changed while the object is off the grid.
    /// </summary>
    public class OffGridException : InvalidOperationException
    {
        public OffGridException() : base(
            "Cannot get/set the Transform, position or rotation of an object that's off grid")
        {
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public readonly struct GridTransform : IEquatable<GridTransform>
    {
        public Vector3Int Forward => Direction;
        public Vector3Int Back => -Direction;
        /// <summary>
        /// Turns the facing a quarter turn: forward (0,0,1) gives right (1,0,0), and forward
        /// (1,0,0) gives right (0,0,-1).
        /// </summary>
        public Vector3Int Right => new Vector3Int(Forward.Z, Forward.Y, -Forward.X);
        public Vector3Int Left => -Right;
        
        [JsonProperty]
        public Vector3Int Position { get; }
        [JsonProperty]
        public Vector3Int Direction { get; }
        public bool IsValid => Direction.SqrMagnitude != 0;

        public GridTransform(Vector3Int position, Vector3Int direction)
        {
            Position = position;
            // The direction is passed through ToUnitDirection on construction; IsValid is false
            // only when the stored direction is zero.
            Direction = direction.ToUnitDirection();
        }

        public override string ToString()
        {
            return $"Pos: ({Position}), Dir: ({Direction})";
        }

        public GridTransform WithPosition(Vector3Int position)
        {
            return new GridTransform(position, Direction);
        }

        public GridTransform WithDirection(Vector3Int direction)
        {
            return new GridTransform(Position, direction.ToUnitDirection());
        }

        /// <summary>
        /// Inverse of GetAbsolutePosition for the four flat facings; any other direction throws.
        /// Facing +X, an offset of (0,0,1) becomes (-1,0,0), which maps back through Right (0,0,-1)
        /// correctly.
        /// </summary>
        public Vector3Int GetRelativePosition(Vector3Int absolutePosition)
        {
            var diff = absolutePosition - Position;
            if (Direction.X == 0 && Direction.Z == 1)
                return diff;
            if (Direction.X == 0 && Direction.Z == -1)
                return -diff;
            if (Direction.X == 1 && Direction.Z == 0)
                return new Vector3Int(-diff.Z, 0, diff.X);
            if (Direction.X == -1 && Direction.Z == 0)
                return new Vector3Int(diff.Z, 0, -diff.X);
            throw new ArgumentException("Unexpected Rotation");
        }

        /// <summary>
        /// Relative Z runs along Forward, X along Right and Y straight up.
        /// </summary>
        public Vector3Int GetAbsolutePosition(Vector3Int relativePosition)
        {
            return Position + Forward * relativePosition.Z + Right * relativePosition.X +
                   Vector3Int.Up * relativePosition.Y;
        }

        public Vector3Int GetRelativeDirection(Vector3Int absoluteDirection)
        {
            if (Direction.X == 0 && Direction.Z == 1)
                return absoluteDirection;
            if (Direction.X == 0 && Direction.Z == -1)
                return -absoluteDirection;
            if (Direction.X == 1 && Direction.Z == 0)
                return new Vector3Int(-absoluteDirection.Z, 0, absoluteDirection.X);
            if (Direction.X == -1 && Direction.Z == 0)
                return new Vector3Int(absoluteDirection.Z, 0, -absoluteDirection.X);
            throw new ArgumentException("Unexpected Rotation");
        }

        /// <summary>
        /// Treats the direction as a relative position and subtracts the origin, leaving only the
        /// rotation.
        /// </summary>
        public Vector3Int GetAbsoluteDirection(Vector3Int relativeDirection)
        {
            var result = GetAbsolutePosition(relativeDirection);
            return result - Position;
        }

        /// <summary>
        /// Two transforms are equal only when both position and direction match.
        /// </summary>
        public bool Equals(GridTransform other)
        {
            return Direction.Equals(other.Direction) && Position.Equals(other.Position);
        }
    }
}
