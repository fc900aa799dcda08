/*
 * Reward for any paint use that did not succeed: blocked by height, not placeable, or rejected by
 * the grid. A same-colour repaint counts as a success, so it does not earn this reward.
 */
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.PaintBrush
{
    public class PaintFailReward : Reward
    {
        public PaintFailReward(string categoryId, string rewardId) :
            base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character,
            Intent intentCausedByCharacter,
            RewardTarget? target)
        {
            return intentCausedByCharacter is PaintIntent paintIntent && !paintIntent.DidSucceed;
        }
    }
}
