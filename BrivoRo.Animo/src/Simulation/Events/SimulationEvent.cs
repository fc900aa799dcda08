/*
 * Builds one value-type record per simulation event and hands it to the acting character's grid.
 * Each static factory fills a different subset of properties with an object initializer and leaves
 * the rest at their defaults. It then calls the private Report, which passes the struct to
 * VoxelGrid.ReportEvent. The setters are private, so populated events can only be built by the
 * methods inside this struct; listeners read the properties and use Is to dispatch on the id.
 */
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;

namespace BrivoRo.Animo.Simulation.Events
{
    /// <summary>
    /// Describes in a blittable (i.e. copyable) type (struct) properties of a simulation event.
    /// </summary>
    /// <remarks>
    /// Creates zero garbage, can be copied simply via pointer/value. Allows all simulation events to be
    /// described in one struct/type. When using this type (as a stack variable or otherwise) you may wish
    /// to declared it outside of loops so that it can be reused with no effort.
    /// Any information described by this type is only valid during the turn in which the event occured.
    /// </remarks>
    public struct SimulationEvent
    {
        /// <summary>
        /// Set by every factory method below; a default-constructed instance holds the enum's
        /// default value.
        /// </summary>
        public EventIds EventId     { get; private set; }
        /// <summary>
        /// The acting character. Every factory method sets it and also reads its Grid as the report
        /// destination, so a null character throws when the event is sent.
        /// </summary>
        public Character Causer     { get; private set; }
        /// <summary>
        /// Set only by the factories that take an item instrument, such as kick, throw, use, paint,
        /// projectile, landing and bounce events; null otherwise.
        /// </summary>
        public Item Source          { get; private set; }
        /// <summary>
        /// The affected object. Items and other characters are also stored here as GridObject. It
        /// is null when the event has no object target, and then TargetTypeId reports TypeIds.None.
        /// </summary>
        public GridObject Target    { get; private set; }
        /// <summary>
        /// Ground material used instead of an object: the surface landed or stepped on, or, for
        /// ReportCreatedBlock, the material that was at the position before the block was made.
        /// Events that leave it unset keep the enum's default.
        /// </summary>
        public GroundMaterials GroundTarget { get; private set; }
        /// <summary>
        /// Its meaning depends on the event. It is a position for created, planted, hit-with-bat,
        /// used and block events, the previous position for MovedObject and MovedSelf, and the
        /// previous facing for TurnedSelf. Events that do not set it hold default(Vector3Int).
        /// </summary>
        public Vector3Int VectorData        { get; private set; }
        /// <summary>
        /// True for the block overload of ReportHitWithProjectile, or when the caller of the vector
        /// overload of ReportUsed passes true; false for every other event.
        /// </summary>
        public bool DidTargetBlock          { get; private set; }

        public TypeIds TargetTypeId
        {
            // An event with no Target yields TypeIds.None instead of throwing.
            get { return Target?.TypeId ?? TypeIds.None; }
        }

        /// <summary>
        /// Shared final step of every factory: the fully initialized struct is handed to the grid
        /// in one call.
        /// </summary>
        private void Report(VoxelGrid grid)
        {
            grid.ReportEvent(this);
        }

        /// <summary>
        /// Plain equality on the id. For example, Is(EventIds.Dropped) is true only for events
        /// built by ReportDropped.
        /// </summary>
        public bool Is(EventIds eventId)
        {
            return EventId == eventId;
        }

        public static void ReportDestroyedObject(Character character, GridObject target, Vector3Int? position = null)
        {
            // A null position is stored as default(Vector3Int), so a listener cannot tell an
            // omitted position from one that equals the default vector.
            new SimulationEvent() { EventId = EventIds.DestroyedObject, Causer = character, Target = target, VectorData = position ?? default(Vector3Int) }.Report(character.Grid);
        }

        public static void ReportCreatedObject(Character character, GridObject target, Vector3Int position)
        {
            new SimulationEvent() { EventId = EventIds.Created, Causer = character, Target = target, VectorData = position }.Report(character.Grid);
        }
        
        /// <summary>
        /// VectorData holds where the target was before the move, not where it ended up.
        /// </summary>
        public static void ReportMovedObject(Character character, GridObject target, Vector3Int oldPosition)
        {
            new SimulationEvent() { EventId = EventIds.MovedObject, Causer = character, Target = target, VectorData = oldPosition }.Report(character.Grid);
        }

        public static void ReportPickedUp(Character character, GridObject target)
        {
            new SimulationEvent() { EventId = EventIds.PickedUp, Causer = character, Target = target }.Report(character.Grid);
        }

        public static void ReportPickupFailed(Character character)
        {
            // Failure events such as this one carry only the causer; Target, Source and VectorData
            // stay at their defaults.
            new SimulationEvent() { EventId = EventIds.PickupFailed, Causer = character }.Report(character.Grid);
        }

        public static void ReportDropped(Character character, GridObject target)
        {
            new SimulationEvent() { EventId = EventIds.Dropped, Causer = character, Target = target }.Report(character.Grid);
        }

        public static void ReportDropFailed(Character character)
        {
            new SimulationEvent() { EventId = EventIds.DropFailed, Causer = character }.Report(character.Grid);
        }

        public static void ReportStunnedOther(Character character, GridObject target)
        {
            new SimulationEvent() { EventId = EventIds.StunnedOther, Causer = character, Target = target }.Report(character.Grid);
        }

        public static void ReportSilenced(Character character, GridObject target)
        {
            new SimulationEvent() { EventId = EventIds.Silenced, Causer = character, Target = target }.Report(character.Grid);
        }

        public static void ReportFed(Character character, GridObject target)
        {
            new SimulationEvent() { EventId = EventIds.Fed, Causer = character, Target = target }.Report(character.Grid);
        }

        /// <summary>
        /// The collected item goes in Target, not Source, so TargetTypeId reports the item's type.
        /// </summary>
        public static void ReportCollected(Character character, Item target)
        {
            new SimulationEvent() { EventId = EventIds.Collected, Causer = character, Target = target }.Report(character.Grid);
        }

        public static void ReportIgnited(Character character, Item target)
        {
            new SimulationEvent() { EventId = EventIds.Ignited, Causer = character, Target = target }.Report(character.Grid);
        }

        public static void ReportPlanted(Character character, Item target, Vector3Int position)
        {
            new SimulationEvent() { EventId = EventIds.Planted, Causer = character, Target = target, VectorData = position }.Report(character.Grid);
        }
        
        public static void ReportHurt(Character character, GridObject target)
        {
            new SimulationEvent() { EventId = EventIds.Hurt, Causer = character, Target = target }.Report(character.Grid);
        }

        public static void ReportAte(Character character, Item target)
        {
            new SimulationEvent() { EventId = EventIds.Ate, Causer = character, Target = target }.Report(character.Grid);
        }

        public static void ReportKicked(Character character, Item source)
        {
            // Kick and throw store the item in Source and leave Target null, unlike collecting or
            // eating, which use Target.
            new SimulationEvent() { EventId = EventIds.Kicked, Causer = character, Source = source }.Report(character.Grid);
        }

        public static void ReportThrew(Character character, Item source)
        {
            new SimulationEvent() { EventId = EventIds.Threw, Causer = character, Source = source }.Report(character.Grid);
        }

        public static void ReportHitWithBat(Character character, GridObject target, Vector3Int position)
        {
            new SimulationEvent() { EventId = EventIds.HitWithBat, Causer = character, Target = target, VectorData = position }.Report(character.Grid);
        }

        public static void ReportSprayedWaterOn(Character character, GridObject target)
        {
            new SimulationEvent() { EventId = EventIds.SprayedWaterOn, Causer = character, Target = target }.Report(character.Grid);
        }

        public static void ReportHitWithProjectile(Character character, Item source, GridObject target)
        {
            new SimulationEvent() { EventId = EventIds.HitWithProjectile, Causer = character, Source = source, Target = target }.Report(character.Grid);
        }

        /// <summary>
        /// Block overload: no Target is set. The hit block is given by VectorData and marked with
        /// DidTargetBlock = true. That flag is how listeners tell this event from the object
        /// overload above, which uses the same event id.
        /// </summary>
        public static void ReportHitWithProjectile(Character character, Item source, Vector3Int blockPosition)
        {
            new SimulationEvent() { EventId = EventIds.HitWithProjectile, Causer = character, Source = source, VectorData = blockPosition, DidTargetBlock = true }.Report(character.Grid);
        }
        
        public static void ReportLanded(Character character, Item source, GridObject target)
        {
            new SimulationEvent() { EventId = EventIds.Landed, Causer = character, Source = source, Target = target }.Report(character.Grid);
        }

        public static void ReportLanded(Character character, Item source, GroundMaterials target)
        {
            // Shares the Landed id with the object overload; listeners tell them apart by Target
            // being null here.
            new SimulationEvent() { EventId = EventIds.Landed, Causer = character, Source = source, GroundTarget = target }.Report(character.Grid);
        }

        public static void ReportBouncedOn(Character character, Item source, GridObject target)
        {
            new SimulationEvent() { EventId = EventIds.BouncedOn, Causer = character, Source = source, Target = target }.Report(character.Grid);
        }

        public static void ReportSteppedOnto(Character character, GridObject target)
        {
            new SimulationEvent() { EventId = EventIds.SteppedOnto, Causer = character, Target = target }.Report(character.Grid);
        }

        public static void ReportSteppedOff(Character character, GridObject target)
        {
            new SimulationEvent() { EventId = EventIds.SteppedOff, Causer = character, Target = target }.Report(character.Grid);
        }

        internal static void ReportMoveSelfFailed(Character character)
        {
            // The id used here is MovedSelfFail; listeners must match on that value.
            new SimulationEvent() { EventId = EventIds.MovedSelfFail, Causer = character }.Report(character.Grid);
        }
        
        public static void ReportSteppedOnto(Character character, GroundMaterials target)
        {
            // Ground overloads of stepped onto and off share their ids with the object overloads
            // and leave Target null.
            new SimulationEvent() { EventId = EventIds.SteppedOnto, Causer = character, GroundTarget = target }.Report(character.Grid);
        }

        public static void ReportSteppedOff(Character character, GroundMaterials target)
        {
            new SimulationEvent() { EventId = EventIds.SteppedOff, Causer = character, GroundTarget = target }.Report(character.Grid);
        }

        public static void ReportTurnPassed(Character character)
        {
            new SimulationEvent() { EventId = EventIds.TurnPassed, Causer = character }.Report(character.Grid);
        }

        public static void ReportUsed(Character character, Item source, GridObject target, Vector3Int targetPosition)
        {
            new SimulationEvent() { EventId = EventIds.Used, Causer = character, Source = source, Target = target, VectorData = targetPosition }.Report(character.Grid);
        }

        public static void ReportUsed(Character character, Item source, Vector3Int vectorData, bool didTargetBlock)
        {
            // Unlike the overload above, Target stays null, VectorData is whatever the caller
            // passes, and DidTargetBlock comes straight from the caller.
            new SimulationEvent() { EventId = EventIds.Used, Causer = character, Source = source, VectorData = vectorData, DidTargetBlock = didTargetBlock }.Report(character.Grid);
        }

        public static void ReportUseFailed(Character character)
        {
            new SimulationEvent() { EventId = EventIds.UseFailed, Causer = character }.Report(character.Grid);
        }

        public static void ReportDestroyedBlock(Character character, Vector3Int blockPosition)
        {
            new SimulationEvent() { EventId = EventIds.DestroyedBlock, Causer = character, VectorData = blockPosition }.Report(character.Grid);
        }

        public static void ReportCreatedBlock(Character character, Vector3Int blockPosition, GroundMaterials materialBeforeCreation)
        {
            // GroundTarget records the material that was at the position before the block was
            // created, letting a listener see what was replaced.
            new SimulationEvent() { EventId = EventIds.CreatedBlock, Causer = character, VectorData = blockPosition, GroundTarget = materialBeforeCreation }.Report(character.Grid);
        }

        public static void ReportCreateBlockFailed(Character character)
        {
            // The id used here is FailMakeBlock; listeners must match on that value.
            new SimulationEvent() { EventId = EventIds.FailMakeBlock, Causer = character }.Report(character.Grid);
        }

        public static void ReportMovedSelf(Character character, Vector3Int oldPosition)
        {
            new SimulationEvent() { EventId = EventIds.MovedSelf, Causer = character, VectorData = oldPosition }.Report(character.Grid);
        }

        public static void ReportTurnedSelf(Character character, Vector3Int oldDirection)
        {
            // VectorData is the direction faced before turning, not a position.
            new SimulationEvent() { EventId = EventIds.TurnedSelf, Causer = character, VectorData = oldDirection }.Report(character.Grid);
        }
        
        public static void ReportStayedOnSameBlock(Character character)
        {
            new SimulationEvent() { EventId = EventIds.StayedOnSameBlock, Causer = character }.Report(character.Grid);
        }

        public static void ReportFellInDeepWater(Character character)
        {
            new SimulationEvent() { EventId = EventIds.FellInDeepWater, Causer = character }.Report(character.Grid);
        }

        public static void ReportPushFailed(Character character, Item target)
        {
            // Unlike the other failure events, a failed push keeps the item that could not be
            // pushed as Target.
            new SimulationEvent() { EventId = EventIds.PushFailed, Causer = character, Target = target }.Report(character.Grid);
        }

        public static void ReportHitWithSnowball(Character character, GridObject target)
        {
            new SimulationEvent() { EventId = EventIds.HitWithSnowball, Causer = character, Target = target }.Report(character.Grid);
        }

        public static void ReportStateChanged(Character character)
        {
            new SimulationEvent() { EventId = EventIds.StateChanged, Causer = character }.Report(character.Grid);
        }

        public static void ReportCausedStateChange(Character character, Character other)
        {
            // The other character is stored as Target, so TargetTypeId gives that character's type
            // id.
            new SimulationEvent() { EventId = EventIds.CausedStateChange, Causer = character, Target = other }.Report(character.Grid);
        }

        public static void ReportMadeGrow(Character character, GridObject target)
        {
            new SimulationEvent() { EventId = EventIds.MadeGrow, Causer = character, Target = target }.Report(character.Grid);
        }

        internal static void ReportWilted(Character character, Item target)
        {
            new SimulationEvent() { EventId = EventIds.Wilted, Causer = character, Target = target }.Report(character.Grid);
        }

        public static void ReportPaintFailed(Character character, Item source)
        {
            // The painting item is stored as Source, and Target stays null.
            new SimulationEvent() { EventId = EventIds.PaintFailed, Causer = character, Source = source }.Report(character.Grid);
        }

        public static void ReportDigBlockFailed(Character character, Vector3Int position)
        {
            // VectorData carries the position that could not be dug.
            new SimulationEvent() { EventId = EventIds.DigBlockFailed, Causer = character, VectorData = position }.Report(character.Grid);
        }
    }
}
