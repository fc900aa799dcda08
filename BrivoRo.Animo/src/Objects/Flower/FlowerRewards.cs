/*
 * Defines the reward checks for flower actions and groups them into one category. Each reward's
 * EvaluateOnIntentExecute gets the acting character, the intent that character caused and, for
 * targeted rewards, a target. It returns true only when the intent has the expected type and
 * outcome. The FlowerRewards category holds one shared static instance of each reward, all under
 * the id "FlowerRewards", and lists them in SupportedRewards.
 */
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.Flower {
    public class GiftFlowerReward : TargetedReward {
        /// <summary>
        /// Only characters can be targets, and CanUserTargetSelf below excludes the giver from
        /// them.
        /// </summary>
        public override RewardTargetTypes[] Targets { get; } = new RewardTargetTypes[1] { RewardTargetTypes.Characters };

        public GiftFlowerReward(string categoryId, string rewardId) : base(categoryId, rewardId) {
        }

        public override bool CanUserTargetSelf => false;

        /// <summary>
        /// Passes only for a successful GiftIntent whose source is a flower with an accepted
        /// result. CheckTarget then decides whether the receiver matches the chosen target.
        /// </summary>
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target) {
            if (!(intentCausedByCharacter is GiftIntent giftIntent)) {
                return false;
            }
            // The unsigned cast folds two comparisons into one: only results whose underlying
            // value is 1 or 2 get through. A value of 0 wraps to uint.MaxValue and a value of 3
            // gives 2, so both are rejected.
            if ((uint)(giftIntent.Result - 1) > 1u) {
                return false;
            }
            if (giftIntent.Source.TypeId != Constants.TypeIds.Flower) {
                return false;
            }
            if (!giftIntent.DidSucceed) {
                return false;
            }
            return CheckTarget(giftIntent.Receiver, target);
        }
    }

    public class MakeFlowerSeedReward : Reward {
        public MakeFlowerSeedReward(string categoryId, string rewardId) : base(categoryId, rewardId) {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target) {
            // Any other intent, including null, makes the `as` cast yield null, and `?? false`
            // turns that into false.
            return (intentCausedByCharacter as MakeFlowerSeedIntent)?.DidSucceed ?? false;
        }
    }

    public class WiltFlowerReward : Reward {


        public WiltFlowerReward(string categoryId, string rewardId) : base(categoryId, rewardId) {
        }

        /// <summary>
        /// True only for a TransformObjectIntent whose source is a FlowerObject and whose target
        /// type is WiltedFlower, which is the intent FlowerObject.GetWiltIntent builds.
        /// </summary>
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target) {
            TransformObjectIntent transformObjectIntent = intentCausedByCharacter as TransformObjectIntent;
            Constants.TypeIds? targetType = transformObjectIntent?.TargetType;
            if (transformObjectIntent != null && intentCausedByCharacter.Source is FlowerObject) {
                return targetType == Constants.TypeIds.WiltedFlower;
            }
            return false;
        }
    }

    [RegisterRewards]
    public class FlowerRewards : RewardCategory {
        public const string name = "FlowerRewards";

        public static readonly GiftFlowerReward Gift = new GiftFlowerReward("FlowerRewards", "Gift");

        public static readonly MakeFlowerSeedReward MakeFlowerSeed = new MakeFlowerSeedReward("FlowerRewards", "Make");

        public static readonly WiltFlowerReward Wilt = new WiltFlowerReward("FlowerRewards", "Wilt");

        /// <summary>
        /// Uses the shared ObjectDestroyedReward, parameterised with the Flower type id.
        /// </summary>
        public static readonly ObjectDestroyedReward DestroyFlower = new ObjectDestroyedReward("FlowerRewards", "Destroy", Constants.TypeIds.Flower);

        public override Constants.TypeIds? AssociatedObject => Constants.TypeIds.Flower;

        public override string CategoryId => "FlowerRewards";

        /// <summary>
        /// The static fields above are set before any instance exists, so this array never holds
        /// nulls.
        /// </summary>
        protected override Reward[] SupportedRewards { get; } = new Reward[4] { Gift, MakeFlowerSeed, Wilt, DestroyFlower };

    }
}
