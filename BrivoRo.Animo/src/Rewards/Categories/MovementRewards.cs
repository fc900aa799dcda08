/*
 * Defines the movement reward category: eleven rewards about how a character moved, where it
 * stands and which way it faces. MoveTowards, MoveAway, MoveUp and MoveDown react to an
 * OnMovedIntent whose Source is the character itself, comparing the origin transform saved on the
 * intent with the character's current cell or position. MoveFail reacts to a failed WalkIntent.
 * StepOn and StepOff test the grid at the end or start of a move. StandOn, StandingStill,
 * StandBeside and FaceTarget are judged after each step from the character's current state.
 */
namespace BrivoRo.Animo.Rewards.Categories
{
    using System;
    using Extensions;
    using Config;
    using Constants;
    using Intents;
    using Modifications;
    using Numerics;
    using Objects.Character;

    [RegisterRewards]
    public class MovementRewards : RewardCategory
    {
        public const string name = "MovementRewards";
        public static readonly MoveTowardsReward MoveTowards = new MoveTowardsReward(name, nameof(MoveTowards));
        public static readonly MoveAwayReward MoveAway = new MoveAwayReward(name, nameof(MoveAway));
        public static readonly MoveUpReward MoveUp = new MoveUpReward(name, nameof(MoveUp));
        public static readonly MoveDownReward MoveDown = new MoveDownReward(name, nameof(MoveDown));
        public static readonly MoveFailReward MoveFail = new MoveFailReward(name, nameof(MoveFail));

        public static readonly StepOnReward StepOn = new StepOnReward(name, nameof(StepOn));
        public static readonly StepOffReward StepOff = new StepOffReward(name, nameof(StepOff));
        public static readonly StandOnReward StandOn = new StandOnReward(name, nameof(StandOn));
        public static readonly StandingStillReward StandingStill = new StandingStillReward(name, nameof(StandingStill));

        public static readonly StandBesideReward StandBeside = new StandBesideReward(name, nameof(StandBeside));

        public static readonly FaceTargetReward FaceTarget = new FaceTargetReward(name, nameof(FaceTarget));

        public override TypeIds? AssociatedObject => null;

        public override string CategoryId => name;

        protected override Reward[] SupportedRewards { get; } = new Reward[]
        {
            MoveTowards, MoveAway, MoveUp, MoveDown, StepOn, StepOff, StandOn, StandingStill, StandBeside, FaceTarget, MoveFail,
        };
    }

    #region Reward Callbacks
    // Character moved in a way that reduced the distance to the target
    public class MoveTowardsReward : TargetedReward
    {
        /// <summary>
        /// Only target types that GetTargetGridObjectClosestToCharacter can resolve are offered; it
        /// throws ArgumentOutOfRangeException for every other type.
        /// </summary>
        public override RewardTargetTypes[] Targets { get; } =
        {
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.Characters,
        };
        public MoveTowardsReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        /// <summary>
        /// Self-targeting is disabled; in the closest-character search the moving character is also
        /// passed as the one to ignore.
        /// </summary>
        public override bool CanUserTargetSelf => false;

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget target)
        {
            // Spawning onto the grid or removal from it is not a move between two cells, so such
            // OnMovedIntents are rejected, as are intents that are not moves.
            if (!(intentCausedByCharacter is OnMovedIntent moveIntent) ||
                moveIntent.WasAddedToGrid || moveIntent.WasRemovedFromGrid)
                return false;

            // Intents caused by other objects' moves are ignored; only the character's own move
            // counts.
            if (character != moveIntent.Source)
                return false;

            // The closest target is searched from the character's cell after the move, and both
            // distances below are measured to that one object.
            var closestTarget = GetTargetGridObjectClosestToCharacter(character, target);
            if (closestTarget == null)
                return false;
            
            // Distances are squared magnitudes of cell differences, which keep their order without
            // a square root: target (5,0), origin (2,0) and end (3,0) give 9 and 4, so the
            // character moved closer.
            var originPosition = closestTarget.Cell - moveIntent.OriginTransform.Value.Cell;
            var endPosition = closestTarget.Cell - moveIntent.Source.Cell;
            var originDist = originPosition.SqrMagnitude;
            var endDist = endPosition.SqrMagnitude;

            var didMoveCloserToObject = originDist > endDist; // false if further or same distance
            return didMoveCloserToObject;
        }
    }

    // Character moved in a way that increased the distance to the target
    public class MoveAwayReward : TargetedReward
    {
        public override RewardTargetTypes[] Targets { get; } =
        {
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.Characters,
        };

        public MoveAwayReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }
        
        public override bool CanUserTargetSelf => false;

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget target)
        {
            // Same guards and closest-target lookup as MoveTowardsReward; only the final
            // comparison is reversed.
            var moveIntent = intentCausedByCharacter as OnMovedIntent;
            if (moveIntent == null || moveIntent.WasAddedToGrid || moveIntent.WasRemovedFromGrid)
                return false;

            if (character != moveIntent.Source)
                return false;

            var closestTarget = GetTargetGridObjectClosestToCharacter(character, target);
            if (closestTarget == null)
                return false;
            
            var originPosition = closestTarget.Cell - moveIntent.OriginTransform.Value.Cell;
            var endPosition = closestTarget.Cell - moveIntent.Source.Cell;
            var originDist = originPosition.SqrMagnitude;
            var endDist = endPosition.SqrMagnitude;

            // With target (5,0), origin (3,0) and end (2,0) the squared distances are 4 and 9, and
            // 4 < 9 rewards moving away; equal distances give false.
            var didMoveCloserToObject = originDist < endDist; // false if closer or same distance
            return didMoveCloserToObject;
        }
    }

    // Character moved up
    // the grid position must be change
    // the height must increase
    public class MoveUpReward : Reward
    {
        public MoveUpReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget? target)
        {
            if (!(intentCausedByCharacter is OnMovedIntent moveIntent) ||
                moveIntent.WasAddedToGrid || moveIntent.WasRemovedFromGrid)
                return false;

            if (character != moveIntent.Source)
                return false;

            // Compares only the vertical Position component before and after the move; a move that
            // keeps the same height gives false, and horizontal distance is not checked.
            var originY = moveIntent.OriginTransform.Value.Position.Y;
            var endY = moveIntent.Source.Position.Y;
            var didMoveUp = originY < endY;
            return didMoveUp;
        }
    }

    // Character moves down
    // the grid position must be change
    // the height must decrease
    public class MoveDownReward : Reward
    {
        public MoveDownReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget? target)
        {
            if (!(intentCausedByCharacter is OnMovedIntent moveIntent) ||
                moveIntent.WasAddedToGrid || moveIntent.WasRemovedFromGrid)
                return false;

            if (character != moveIntent.Source)
                return false;

            // Mirror of MoveUpReward: origin Y 3 and end Y 1 make 3 > 1 true; equal heights give
            // false.
            var originY = moveIntent.OriginTransform.Value.Position.Y;
            var endY = moveIntent.Source.Position.Y;
            var didMoveDown = originY > endY;
            return didMoveDown;
        }
    }

    // Character's move didn't complete successfully.
    public class MoveFailReward : Reward
    {
        public MoveFailReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget? target)
        {
            // Reacts to WalkIntent rather than OnMovedIntent, and is true only when its MoveResult
            // is Fail.
            if (!(intentCausedByCharacter is WalkIntent moveIntent))
                return false;

            return moveIntent.MoveResult == MoveResults.Fail;
        }
    }

    // Character moved onto an object
    public class StepOnReward : TargetedReward
    {
        public override bool TargetObjectTypeFilter(ObjectInfo obj) => !obj.IsOccupier;

        /// <summary>
        /// Nothing rewards stepping onto a position with no object; GroundTargets tests the ground
        /// material of the column, whatever the height.
        /// </summary>
        public override RewardTargetTypes[] Targets { get; } = new[]
        {
            RewardTargetTypes.Anything, RewardTargetTypes.ObjectType, RewardTargetTypes.GroundTargets,
            RewardTargetTypes.Nothing
        };

        public StepOnReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget target)
        {
            // Only removal is excluded, so being added to the grid counts as stepping on at the
            // new position, which is the one checked below.
            if (!(intentCausedByCharacter is OnMovedIntent moveIntent) || moveIntent.WasRemovedFromGrid)
                return false;

            if (character != moveIntent.Source)
                return false;

            return CheckTarget(character.Grid, character.Position, target);
        }
    }

    // Character moved off an object
    public class StepOffReward : TargetedReward
    {
        public override bool TargetObjectTypeFilter(ObjectInfo obj) => !obj.IsOccupier;

        public override RewardTargetTypes[] Targets { get; } = new[]
        {
            RewardTargetTypes.Anything, RewardTargetTypes.ObjectType, RewardTargetTypes.GroundTargets,
            RewardTargetTypes.Nothing
        };

        public StepOffReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget target)
        {
            // Only being added is excluded, so removal from the grid still counts as stepping off
            // the origin position.
            if (!(intentCausedByCharacter is OnMovedIntent moveIntent) || moveIntent.WasAddedToGrid)
                return false;

            if (character != moveIntent.Source)
                return false;

            // Tests the grid at the origin position read from the intent, so the object the
            // character left is the one matched.
            return CheckTarget(character.Grid, moveIntent.OriginTransform.Value.Position, target);
        }
    }

    // Character is on an object
    public class StandOnReward : TargetedReward
    {
        /// <summary>
        /// Crystal is rejected in addition to occupiers, so it cannot be chosen as a StandOn target
        /// type.
        /// </summary>
        public override bool TargetObjectTypeFilter(ObjectInfo obj) =>
            !obj.IsOccupier && obj.TypeId != TypeIds.Crystal;

        public override RewardTargetTypes[] Targets { get; } = new[]
        {
            RewardTargetTypes.Anything, RewardTargetTypes.ObjectType, RewardTargetTypes.GroundTargets,
            RewardTargetTypes.Nothing
        };

        public StandOnReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        /// <summary>
        /// Checked after each step at the character's current position, so it holds on every turn
        /// the character stays on the target.
        /// </summary>
        public override bool EvaluateAfterStep(CharacterObject character, RewardTarget target) =>
            CheckTarget(character.Grid, character.Position, target);
    }

    // Character remains where he is
    public class StandingStillReward : Reward
    {
        public StandingStillReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        /// <summary>
        /// True when no OnMovedIntent fired for the character this turn; an empty intent list also
        /// gives true, since TrueForAll holds vacuously.
        /// </summary>
        public override bool EvaluateAfterStep(CharacterObject character, RewardTarget? target) =>
            character.IntentsFiredThisTurn.TrueForAll(intent => !(intent is OnMovedIntent));
    }

    // Character is next to something
    public class StandBesideReward : TargetedReward
    {
        /// <summary>
        /// GroundTargets and Nothing are judged on adjacent cells by CheckBesideTarget, not on the
        /// character's own cell.
        /// </summary>
        public override RewardTargetTypes[] Targets { get; } = new[]
        {
            RewardTargetTypes.Anything, RewardTargetTypes.ObjectType, RewardTargetTypes.Characters,
            RewardTargetTypes.GroundTargets, RewardTargetTypes.Nothing
        };

        public StandBesideReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool CanUserTargetSelf => false;

        /// <summary>
        /// Uses the 2D cell; each neighbour is converted with ToSurface before the target check,
        /// and the first match ends the search.
        /// </summary>
        public override bool EvaluateAfterStep(CharacterObject character, RewardTarget target) =>
            CheckBesideTarget(character.Grid, character.Cell, target);
    }
    #endregion

    // Character is facing something
    public class FaceTargetReward : TargetedReward
    {
        public override RewardTargetTypes[] Targets { get; } = new[]
        {
            RewardTargetTypes.ObjectType, RewardTargetTypes.Characters,
        };

        public FaceTargetReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool CanUserTargetSelf => false;

        public override bool EvaluateAfterStep(CharacterObject character, RewardTarget target)
        {
            // Finds the nearest matching object or character from the character's cell; when none
            // is found nothing can be faced.
            var gridObject = GetTargetGridObjectClosestToCharacter(character, target);
            if (gridObject == null)
                return false;
            var dirToTarget = (System.Numerics.Vector2)(gridObject.Cell - character.Cell);
            // The dot of the facing direction and the unit offset is above zero only for targets
            // within 90 degrees of facing: facing (1,0) with offset (2,3) normalizes to about
            // (0.55,0.83) and gives 0.55, true; offset (0,3) gives 0, false. A target on the
            // character's own cell gives a zero offset, which Normalize turns into NaN, and NaN >
            // 0 is false.
            return System.Numerics.Vector2.Dot((System.Numerics.Vector2)(Vec2Int)character.Direction, System.Numerics.Vector2.Normalize(dirToTarget)) > 0f;
        }
    }
}
