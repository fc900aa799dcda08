/*
 * Reward for a paint use that placed new paint at a chosen height, checked against the created
 * paint's grid position through CheckTarget.
 */
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.PaintBrush
{
    public class PaintAtHeightReward : TargetedReward
    {
        /// <summary>
        /// Only heights above zero can be offered as targets; zero and negative heights are
        /// filtered out.
        /// </summary>
        public override bool TargetHeightsFilter(int h) => h > 0;

        public override RewardTargetTypes[] Targets { get; } =
        {
            RewardTargetTypes.Heights,
        };

        public PaintAtHeightReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character,
            Intent intentCausedByCharacter,
            RewardTarget target)
        {
            // A same-colour repaint counts as a success but creates no paint, so it never earns
            // this reward.
            if (intentCausedByCharacter is PaintIntent paintIntent
                && paintIntent.DidSucceed
                && paintIntent.CreatedPaint != null)
            {
                if (CheckTarget(paintIntent.Grid, paintIntent.CreatedPaint!.Position, target))
                    return true;
            }

            return false;
        }
    }
}
