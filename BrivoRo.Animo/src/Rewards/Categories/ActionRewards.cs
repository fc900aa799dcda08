/*
 * Defines the action reward category and its six rewards, each a shared static instance built from
 * the category name and its own field name as ids. Hold is judged after each step from the
 * character's held object. Pickup, Drop, CharacterDestroyedSomething, Talk and Use are judged as
 * each intent executes: each tests the intent's type, then matches the object the intent carries
 * against the chosen target through the TargetedReward checks.
 */
using System;

namespace BrivoRo.Animo.Rewards.Categories
{
    using Config;
    using Constants;
    using Intents;
    using Modifications;
    using Numerics;
    using Objects.Character;
    using Objects.Shovel;

    [RegisterRewards]
    public class ActionRewards : RewardCategory
    {
        /// <summary>
        /// Serves as this category's CategoryId and as the categoryId given to every reward below,
        /// so each reward carries the id of the category that lists it.
        /// </summary>
        public const string name = "ActionRewards";
        public static readonly HoldReward Hold = new HoldReward(name, nameof(Hold));
        public static readonly PickupReward Pickup = new PickupReward(name, nameof(Pickup));
        public static readonly DropReward Drop = new DropReward(name, nameof(Drop));
        public static readonly CharacterDestroyedSomethingReward CharacterDestroyedSomething = new CharacterDestroyedSomethingReward(name, nameof(CharacterDestroyedSomething));
        public static readonly TalkReward Talk = new TalkReward(name, nameof(Talk));
        public static readonly UseReward Use = new UseReward(name, nameof(Use));

        /// <summary>
        /// A null associated object makes AppliesToGrid return true for every grid, because the
        /// base check only scans the grid when a type is set.
        /// </summary>
        public override TypeIds? AssociatedObject => null;

        public override string CategoryId => name;

        /// <summary>
        /// Holds the same instances as the static fields, so Get finds them by RewardId and
        /// Supports finds them by equality; a reward left out of this array is returned by neither.
        /// </summary>
        protected override Reward[] SupportedRewards { get; } = new Reward[]
        {
            Hold, Pickup, Drop, CharacterDestroyedSomething, Talk, Use
        };
    }
    
    // Character is holding an object
    public class HoldReward : TargetedReward
    {
        public override bool TargetObjectTypeFilter(ObjectInfo obj) => obj.IsGrabbable;

        /// <summary>
        /// Nothing is offered because an empty hand is a meaningful state: a null held object
        /// passes the Nothing check and fails Anything.
        /// </summary>
        public override RewardTargetTypes[] Targets { get; } = new[]
        {
            RewardTargetTypes.Anything, RewardTargetTypes.ObjectType, RewardTargetTypes.Nothing,
        };

        public HoldReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        /// <summary>
        /// Reads the held object once the step is over; HeldObject may be null, which fails
        /// Anything and passes Nothing.
        /// </summary>
        public override bool EvaluateAfterStep(CharacterObject character, RewardTarget target) =>
            CheckTarget(character.HeldObject, target);
    }

    // Character picks up object
    public class PickupReward : TargetedReward
    {
        public override bool TargetObjectTypeFilter(ObjectInfo obj) => obj.IsGrabbable;

        public override RewardTargetTypes[] Targets { get; } = new[]
        {
            RewardTargetTypes.Anything, RewardTargetTypes.ObjectType, RewardTargetTypes.Fail,
        };

        public PickupReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget target)
        {
            // Pickup reacts only to GrabIntent; every other intent type yields false before the
            // target is looked at.
            if (!(intentCausedByCharacter is GrabIntent grabIntent))
                return false;

            // Fail cannot go through CheckTarget, which throws for it, so it is decided from the
            // grab result alone.
            if (target.Type == RewardTargetTypes.Fail)
                return grabIntent.Result == GrabIntent.Results.GrabFail;

            // Other targets are matched against the object the grab took; a grab that took nothing
            // fails the Anything target.
            return grabIntent != null && CheckTarget(grabIntent.GrabbedObject, target);
        }
    }

    // Character drops object
    public class DropReward : TargetedReward
    {
        public override bool TargetObjectTypeFilter(ObjectInfo obj) => obj.IsGrabbable;

        public override RewardTargetTypes[] Targets { get; } = new[]
        {
            RewardTargetTypes.Anything, RewardTargetTypes.ObjectType, RewardTargetTypes.Fail,
        };

        public DropReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget target)
        {
            // Drops arrive as the same GrabIntent type as pickups; the DropFail result and
            // DroppedObject separate them from grabs.
            if (!(intentCausedByCharacter is GrabIntent grabIntent))
                return false;

            if (target.Type == RewardTargetTypes.Fail)
                return grabIntent.Result == GrabIntent.Results.DropFail;

            return grabIntent != null && CheckTarget(grabIntent.DroppedObject, target);
        }
    }

    // Character gets back destroyed object to his slot. Used in Stomp or Bite
    public class CharacterDestroyedSomethingReward : TargetedReward
    {
        public override bool TargetObjectTypeFilter(ObjectInfo obj) => obj.IsDestructible;

        public override RewardTargetTypes[] Targets { get; } = new[]
        {
            RewardTargetTypes.Anything, RewardTargetTypes.ObjectType, RewardTargetTypes.Block,
        };

        public CharacterDestroyedSomethingReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        // after Stomp or Bite intent executed by character, this target has DestroyBlockIntent
        // other gridObjects possible have OnDestroyedIntent
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget target)
        {
            // A Block target succeeds only for a DestroyBlockIntent that succeeded; any other
            // intent falls through to the OnDestroyedIntent check below.
            if(target.Type == RewardTargetTypes.Block )
                if(intentCausedByCharacter is DestroyBlockIntent dbi && dbi.DidSucceed)
                    return true;

            // For object targets the Source of an OnDestroyedIntent is matched against the target;
            // any other intent leaves the cast null and gives false.
            var destroyedIntent = intentCausedByCharacter as OnDestroyedIntent;
            return destroyedIntent != null && CheckTarget(destroyedIntent.Source, target);
        }
    }

    /// <summary>
    /// Character has talked.
    /// </summary>
    public class TalkReward : Reward
    {
        public TalkReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        /// <summary>
        /// The target parameter is ignored; TalkReward derives from Reward rather than
        /// TargetedReward, so it is configured without a target.
        /// </summary>
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget? target)
        {
            // the character itself executed a WaitIntent
            return intentCausedByCharacter is WaitIntent intent && intent.Source == character;
        }
    }
    
    // Character used something; reward depends on what
    public class UseReward : TargetedReward
    {
        public override bool TargetObjectTypeFilter(ObjectInfo obj) => obj.IsGrabbable || obj.IsUsableOnGrid;

        /// <summary>
        /// Each listed type maps to a case of the evaluator's switch: Anything and ObjectType test
        /// for a UseIntent, the latter also comparing its Source's TypeId, and Fail tests for
        /// OnUseNothingIntent; any other target type throws ArgumentOutOfRangeException.
        /// </summary>
        public override RewardTargetTypes[] Targets { get; } = new[]
        {
            RewardTargetTypes.Anything, RewardTargetTypes.ObjectType, RewardTargetTypes.Fail
        };

        public UseReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        // any on use intent onUse, defined by object type target Onuse, regardless of result
        // any on use intent OnUseNothing
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target) =>
            target.Type switch
            {
                RewardTargetTypes.Anything => intentCausedByCharacter is UseIntent,
                RewardTargetTypes.ObjectType => intentCausedByCharacter is UseIntent source && source.Source.TypeId == target.ObjectTypeTarget,
                RewardTargetTypes.Fail => intentCausedByCharacter is OnUseNothingIntent,
                _ => throw new ArgumentOutOfRangeException()
            };
    }
}
