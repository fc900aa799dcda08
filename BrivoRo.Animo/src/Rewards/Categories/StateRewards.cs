/*
 * Defines the state reward category with two rewards that both target a character state. Become is
 * judged as intents execute and matches only an OnCharacterStateChangedIntent whose NewState
 * equals the target state, so it fires on the change itself. Being is judged after each step and
 * holds for every step on which the character's current State equals the target.
 */
namespace BrivoRo.Animo.Rewards.Categories
{
    using Config;
    using Constants;
    using Intents;
    using Modifications;
    using Objects.Character;

    [RegisterRewards]
    public class StateRewards : RewardCategory
    {
        public const string name = "StateRewards";
        public static readonly BecomeReward Become = new BecomeReward(name, nameof(Become));
        public static readonly BeingReward Being = new BeingReward(name, nameof(Being));

        public override TypeIds? AssociatedObject => null;

        public override string CategoryId => name;

        protected override Reward[] SupportedRewards { get; } = new Reward[]
        {
            Become, Being
        };
    }

    public class BecomeReward : TargetedReward
    {
        /// <summary>
        /// States is the only target type, and CheckTarget throws for it, so both rewards compare
        /// StateTarget directly.
        /// </summary>
        public override RewardTargetTypes[] Targets { get; } = new[]
        {
            RewardTargetTypes.States,
        };

        public BecomeReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget target)
        {
            if (!(intentCausedByCharacter is OnCharacterStateChangedIntent intent))
                return false;
            return intent.NewState == target.StateTarget;
        }
    }

    public class BeingReward : TargetedReward
    {
        public override RewardTargetTypes[] Targets { get; } = new[]
        {
            RewardTargetTypes.States,
        };

        public BeingReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateAfterStep(CharacterObject character, RewardTarget target) =>
            character.State == target.StateTarget;
    }
}
