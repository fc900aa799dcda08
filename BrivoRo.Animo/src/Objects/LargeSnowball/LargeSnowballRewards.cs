/*
 * Judges pushes of a large snowball for rewards and groups those checks into a category. All three
 * push rewards accept only a PushIntent whose result is Push. Towards and Away take the target
 * object closest to the character and compare squared distances from the ball's cell and from the
 * cell one step back. Onto checks what shares the ball's new cell. The category holds the push
 * rewards together with a shared destroyed reward under the id "LargeSnowballRewards".
 */
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.LargeSnowball {
    public class PushLargeSnowballTowardsReward : TargetedReward {
        /// <summary>
        /// Targets can be object types or characters. The pushing character itself is excluded by
        /// CanUserTargetSelf.
        /// </summary>
        public override RewardTargetTypes[] Targets { get; } = new RewardTargetTypes[2]
        {
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.Characters
        };


        public override bool CanUserTargetSelf => false;

        public PushLargeSnowballTowardsReward(string categoryId, string rewardId)
            : base(categoryId, rewardId) {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject characterObject, Intent intentCausedByCharacter, RewardTarget target) {
            if (!(intentCausedByCharacter is PushIntent pushIntent) || pushIntent.Result != PushIntent.Results.Push) {
                return false;
            }
            // GetTargetGridObjectClosestToCharacter picks the matching object, and no match gives
            // false.
            GridObject targetGridObjectClosestToCharacter = GetTargetGridObjectClosestToCharacter(characterObject, target, pushIntent.Source);
            if (targetGridObjectClosestToCharacter == null) {
                return false;
            }
            // toTarget runs from the ball's current cell to the target and toTarget + push
            // direction from the cell one step back along the push, so this holds when the ball
            // now sits closer. E.g. target (5,0), ball (3,0), push (1,0): 9 > 4.
            Vec2Int toTarget = targetGridObjectClosestToCharacter.Cell - pushIntent.Source.Cell;
            int previousDistanceSq = (toTarget + pushIntent.PushDirection).SqrMagnitude;
            int currentDistanceSq = toTarget.SqrMagnitude;
            return previousDistanceSq > currentDistanceSq;
        }
    }
    public class PushLargeSnowballAwayReward : TargetedReward {
        /// <summary>
        /// Targets can be object types or ground targets. TargetObjectTypeFilter narrows the object
        /// types to non-occupiers.
        /// </summary>
        public override RewardTargetTypes[] Targets { get; } = new RewardTargetTypes[2]
        {
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.GroundTargets
        };


        /// <summary>
        /// Object types that occupy cells are excluded from target selection.
        /// </summary>
        public override bool TargetObjectTypeFilter(ObjectInfo obj) {
            return !obj.IsOccupier;
        }

        public PushLargeSnowballAwayReward(string categoryId, string rewardId)
            : base(categoryId, rewardId) {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject characterObject, Intent intentCausedByCharacter, RewardTarget target) {
            if (!(intentCausedByCharacter is PushIntent pushIntent) || pushIntent.Result != PushIntent.Results.Push) {
                return false;
            }
            GridObject targetGridObjectClosestToCharacter = GetTargetGridObjectClosestToCharacter(characterObject, target, pushIntent.Source);
            if (targetGridObjectClosestToCharacter == null) {
                return false;
            }
            // Mirror of PushTowards: true when the ball now sits farther than from one cell back,
            // e.g. target (1,0), ball (3,0), push (1,0): toTarget (-2,0), toTarget + push (-1,0),
            // 1 < 4. Equal distances count for neither.
            Vec2Int toTarget = targetGridObjectClosestToCharacter.Cell - pushIntent.Source.Cell;
            int previousDistanceSq = (toTarget + pushIntent.PushDirection).SqrMagnitude;
            int currentDistanceSq = toTarget.SqrMagnitude;
            return previousDistanceSq < currentDistanceSq;
        }
    }

    public class PushLargeSnowballOntoReward : TargetedReward {
        public override RewardTargetTypes[] Targets { get; } = new RewardTargetTypes[2]
        {
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.GroundTargets
        };


        /// <summary>
        /// Same filter as PushAway: only non-occupier types can be object targets, since the ball
        /// has to share their cell.
        /// </summary>
        public override bool TargetObjectTypeFilter(ObjectInfo obj) {
            return !obj.IsOccupier;
        }

        public PushLargeSnowballOntoReward(string categoryId, string rewardId)
            : base(categoryId, rewardId) {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject characterObject, Intent intentCausedByCharacter, RewardTarget target) {
            if (!(intentCausedByCharacter is PushIntent pushIntent) || pushIntent.Result != PushIntent.Results.Push) {
                return false;
            }
            // Only the two target types listed in Targets are handled. Any other type throws
            // ArgumentOutOfRangeException.
            switch (target.Type) {
                case RewardTargetTypes.ObjectType: {
                    using PooledList<GridObject> pooledCopy = characterObject.Grid.GetObjectsAt(pushIntent.Source.Cell).GetPooledCopy();
                    foreach (GridObject gridObject in pooledCopy.List) {
                        // Skips the ball itself, so only an object the ball came to rest on can
                        // match.
                        if (gridObject != pushIntent.Source && CheckTarget(gridObject, target)) {
                            return true;
                        }
                    }
                    return false;
                }
                case RewardTargetTypes.GroundTargets:
                    // Ground targets are checked against the grid at the ball's full position
                    // after the push.
                    return CheckTarget(characterObject.Grid, pushIntent.Source.Position, target);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }


    [RegisterRewards]
    public class LargeSnowballRewards : RewardCategory {
        public const string name = "LargeSnowballRewards";

        public static readonly PushLargeSnowballTowardsReward PushTowards = new PushLargeSnowballTowardsReward("LargeSnowballRewards", "PushTowards");

        public static readonly PushLargeSnowballAwayReward PushAway = new PushLargeSnowballAwayReward("LargeSnowballRewards", "PushAway");

        public static readonly PushLargeSnowballOntoReward PushOnto = new PushLargeSnowballOntoReward("LargeSnowballRewards", "PushOnto");

        /// <summary>
        /// Uses the shared ObjectDestroyedReward, parameterised with the LargeSnowball type id.
        /// </summary>
        public static readonly ObjectDestroyedReward Destroyed = new ObjectDestroyedReward("LargeSnowballRewards", "Destroyed", BrivoRo.Animo.Constants.TypeIds.LargeSnowball);

        public override BrivoRo.Animo.Constants.TypeIds? AssociatedObject => BrivoRo.Animo.Constants.TypeIds.LargeSnowball;

        public override string CategoryId => "LargeSnowballRewards";

        /// <summary>
        /// Lists the four static rewards. They are initialised before any instance exists, so the
        /// array never holds nulls.
        /// </summary>
        protected override Reward[] SupportedRewards { get; } = new Reward[4]
        {
            PushTowards,
            PushAway,
            PushOnto,
            Destroyed
        };

    }
}
