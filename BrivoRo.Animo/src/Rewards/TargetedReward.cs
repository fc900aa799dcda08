/*
 * Base for rewards that need a configured target, with shared helpers that match a target against
 * a grid position, a single object, or the nearest object or character. The sealed overrides take
 * the nullable target from Reward, unwrap it and forward to non-nullable virtual overloads, which
 * subclasses override and which return false otherwise. The position and object checks switch on
 * the target type and throw for types they cannot judge, leaving States and Fail to each subclass.
 * The character search sorts with one comparer kept on the instance.
 */
namespace BrivoRo.Animo.Rewards
{
    using System;
    using Newtonsoft.Json;
    using JetBrains.Annotations;
    using Constants;
    using Extensions;
    using Intents;
    using Modifications;
    using Numerics;
    using Objects.Character;
    using Tools;

    public abstract class TargetedReward : Reward
    {
        /// <summary>
        /// GetTargetGridObjectClosestToCharacter reads its own parameter of the same name, which
        /// defaults to 50, not this constant, so changing one leaves the other unchanged.
        /// </summary>
        public const float MaxClosestSearchDistance = 50f;
        public sealed override bool HasTarget => true;

        public abstract RewardTargetTypes[] Targets { get; }
        public virtual bool CanUserTargetSelf => true;

        public virtual bool TargetObjectTypeFilter([NotNull] ObjectInfo obj) => true;
        public virtual bool TargetGroundMaterialFilter(GroundMaterials groundMat) => true;
        public virtual bool TargetHeightsFilter(int height) => true;

        /// <summary>
        /// One comparer per reward instance; its Position is overwritten before every sort in
        /// GetTargetGridObjectClosestToCharacter.
        /// </summary>
        private readonly DistanceToPositionComparer _comparer = new DistanceToPositionComparer();

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetedReward" /> class.
        /// </summary>
        /// <param name="categoryId">The reward category identifier.</param>
        /// <param name="rewardId">The reward identifier.</param>
        protected TargetedReward(string categoryId, string rewardId) : base(
            categoryId, rewardId)
        {
        }

        /// <summary>
        /// Both overloads return false by default, so a subclass overrides only the timing it uses:
        /// after a step or as an intent executes.
        /// </summary>
        public virtual bool EvaluateAfterStep(CharacterObject character, RewardTarget target) => false;

        /// <summary>
        /// Evaluates if this reward is met after a step.
        /// </summary>
        /// <param name="character">The instance of character.</param>
        /// <param name="target">The target to compare.</param>
        public sealed override bool EvaluateAfterStep(CharacterObject character, [CanBeNull] RewardTarget? target) =>
            EvaluateAfterStep(character, target.Value);

        public virtual bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget target) => false;

        /// <summary>
        /// The nullable target is unwrapped with Value, so a null target throws
        /// InvalidOperationException; callers must supply one, as HasTarget reports.
        /// </summary>
        public sealed override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget? target)
        {
            return EvaluateOnIntentExecute(character, intentCausedByCharacter, target.Value);
        }

        protected static bool CheckTarget(VoxelGrid grid, Vec3Int position, RewardTarget target)
        {
            // Anything, ObjectType, Characters and Nothing look for an object at height position.Y
            // in the XZ column; GroundTargets and Block read the column only, and Heights compares
            // position.Y alone.
            switch (target.Type)
            {
                case RewardTargetTypes.Anything:
                    return grid.GetObjectAt(position.XZ, y: position.Y) != null;
                case RewardTargetTypes.ObjectType:
                    return grid.GetObjectAt(position.XZ, target.ObjectTypeTarget, position.Y) != null;
                case RewardTargetTypes.GroundTargets:
                    return grid.GetGroundMaterialAt(position.XZ) == target.GroundTarget;
                case RewardTargetTypes.Characters:
                    var charAt = grid.GetObjectAt<CharacterObject>(position.XZ, y: position.Y);
                    return CheckTargetCharacter(charAt, target);
                case RewardTargetTypes.Block:
                    return grid.HasFloorAt(position.XZ);
                // States and Fail carry no grid information, so subclasses decide them from the
                // character's state or an intent's result.
                case RewardTargetTypes.States:
                    throw new Exception("Check for states manually");
                case RewardTargetTypes.Heights:
                    return position.Y == target.HeightTarget;
                case RewardTargetTypes.Nothing:
                    return grid.GetObjectAt(position.XZ, y: position.Y) == null;
                case RewardTargetTypes.Fail:
                    throw new Exception("Check for fails manually");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static bool CheckBesideTarget(VoxelGrid grid, Vec2Int cell, RewardTarget target)
        {
            // Returns on the first adjacent cell that matches, skipping cells outside the grid.
            foreach(var dir in Vec2Int.AdjacentDirections)
            {
                var adjCell = cell + dir;

                if (!grid.IsInRange(adjCell))
                    continue;

                // ToSurface with the grid supplies the 3D position that the position form of
                // CheckTarget needs.
                if (CheckTarget(grid, adjCell.ToSurface(grid), target))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Object form of the check, for objects taken from an intent or the held slot rather than
        /// a grid lookup; target types with no object meaning throw.
        /// </summary>
        protected static bool CheckTarget(GridObject obj, RewardTarget target)
        {
            switch (target.Type)
            {
                case RewardTargetTypes.Anything:
                    return obj != null;
                case RewardTargetTypes.ObjectType:
                    // Null-conditional access lets a null object reach the comparison without
                    // throwing.
                    return obj?.TypeId == target.ObjectTypeTarget;
                case RewardTargetTypes.GroundTargets:
                    throw new Exception("Checking object against non-object reward targets");
                case RewardTargetTypes.Characters:
                    return CheckTargetCharacter(obj, target);
                case RewardTargetTypes.Block:
                    throw new Exception("Checking object against non-object reward targets");
                case RewardTargetTypes.States:
                    throw new Exception("Check for states manually");
                case RewardTargetTypes.Heights:
                    throw new Exception("Checking object against non-object reward targets");
                case RewardTargetTypes.Nothing:
                    return obj == null;
                case RewardTargetTypes.Fail:
                    throw new Exception("Checking object against non-object reward targets");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        [CanBeNull]
        public GridObject GetTargetGridObjectClosestToCharacter(CharacterObject characterObject, RewardTarget rewardTarget, [CanBeNull] GridObject gridObjectToIgnore = null, float MaxClosestSearchDistance = 50f)
        {

            GridObject objectFound = null;

            switch (rewardTarget.Type)
            {
                case RewardTargetTypes.ObjectType:
                    // FindClosestAt searches from the character's cell within the given radius,
                    // skipping gridObjectToIgnore.
                    objectFound = characterObject.Grid.FindClosestAt(characterObject.Cell,
                        rewardTarget.ObjectTypeTarget, MaxClosestSearchDistance, gridObjectToIgnore);
                    break;
                case RewardTargetTypes.Characters:
                    // The pooled list is disposed when the using block ends, so no reference to it
                    // may outlive the block; the found character is kept in objectFound instead.
                    using (var sortedChars = characterObject.Grid.Characters.GetPooledCopy())
                    {
                        // Position must be set before Sort, because the comparer orders by
                        // distance to it; nearer characters are then examined first.
                        _comparer.Position = characterObject.Cell;
                        sortedChars.List.Sort(_comparer);
                        foreach (var character in sortedChars.List)
                        {
                            // Passing the searching character as the one to ignore keeps it from
                            // matching itself; the first character that passes the filter is the
                            // closest match.
                            var withFilter = FilterCharacterByTarget(character, rewardTarget, characterObject);
                            if (withFilter == null)
                                continue;
                            objectFound = withFilter;
                            break;
                        }
                    }

                    break;
                default:
                    // Only ObjectType and Characters can be resolved to an object; other target
                    // types throw.
                    throw new ArgumentOutOfRangeException();
            }

            return objectFound;
        }

        /// <summary>
        /// Boolean form of FilterCharacterByTarget, used by both CheckTarget forms.
        /// </summary>
        public static bool CheckTargetCharacter([CanBeNull] GridObject gridObject, RewardTarget target,
            [CanBeNull] CharacterObject characterObjectToIgnore = null) =>
            FilterCharacterByTarget(gridObject, target, characterObjectToIgnore) != null;

        /// <summary>
        /// Switches on the raw enum value: 0 accepts any character except the ignored one, 1
        /// throws, values above CharacterTargets.Generic need an exact CharacterId match, and every
        /// remaining value accepts only a character with a negative CharacterId. A null or
        /// non-character object returns null in every arm that does not throw.
        /// </summary>
        [CanBeNull]
        public static CharacterObject FilterCharacterByTarget([CanBeNull] GridObject gridObject, RewardTarget target,
            [CanBeNull] CharacterObject characterObjectToIgnore = null) => (int) target.CharacterTarget switch
        {
            //We want to find target by generic characters
            0 => gridObject is CharacterObject co && co != characterObjectToIgnore ? co : null,
            1 => throw new Exception("Could not filter apply character filter to gridObject"),
            _ when target.CharacterTarget >
                   CharacterTargets.Generic => // We want to find characters specificaly. Position filter does not work to find specific characters.
            gridObject is CharacterObject cs && cs != characterObjectToIgnore && cs.CharacterId == target.CharacterTarget ? cs : null,
            _ => // !!!Antipattern hack. ChracterId can be negative only when character is player controllable.
            gridObject is CharacterObject cp && cp.CharacterId < 0 && cp != characterObjectToIgnore ? cp : null,
        };
    }
}
