/*
 * Reward for placing new paint next to a chosen target. CheckBesideTarget decides what counts as
 * beside, starting from the cell the new paint occupies.
 */
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.PaintBrush
{
    public class PaintBesideReward : TargetedReward
    {
        /// <summary>
        /// The painting character cannot be chosen as the target.
        /// </summary>
        public override bool CanUserTargetSelf => false;

        public override RewardTargetTypes[] Targets { get; } =
        {
            RewardTargetTypes.Anything,
            RewardTargetTypes.Characters,
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.GroundTargets,
        };

        public PaintBesideReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character,
            Intent intentCausedByCharacter,
            RewardTarget target)
        {
            // A same-colour repaint creates no paint, so it cannot satisfy this reward even though
            // DidSucceed is true.
            if (intentCausedByCharacter is PaintIntent paintIntent
                && paintIntent.DidSucceed
                && paintIntent.CreatedPaint != null)
            {
                return CheckBesideTarget(intentCausedByCharacter.Grid,
                    paintIntent.CreatedPaint!.Cell,
                    target
                );
            }

            return false;
        }
    }
}
