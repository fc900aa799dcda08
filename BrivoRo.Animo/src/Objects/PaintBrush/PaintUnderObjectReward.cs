/*
 * Reward for painting a cell that holds a chosen object, a character, anything, or nothing at all.
 * It is judged from the objects the paint intent collected at the front cell.
 */
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.PaintBrush
{
    public class PaintUnderObjectReward : TargetedReward
    {
        /// <summary>
        /// Paint types are excluded, so an ObjectType target is never red or blue paint.
        /// </summary>
        public override bool TargetObjectTypeFilter(ObjectInfo obj)
        {
            switch (obj.TypeId)
            {
                case TypeIds.RedPaint:
                case TypeIds.BluePaint:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The painting character cannot be the target.
        /// </summary>
        public override bool CanUserTargetSelf => false;

        public override RewardTargetTypes[] Targets { get; } =
        {
            RewardTargetTypes.Anything,
            RewardTargetTypes.Characters,
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.Nothing,
        };

        public PaintUnderObjectReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character,
            Intent intentCausedByCharacter,
            RewardTarget target)
        {
            // Only objects collected on the painted cell are checked; a same-colour repaint
            // collects none. New paint on a cell that held no object matches a Nothing target.
            if (intentCausedByCharacter is PaintIntent paintIntent && paintIntent.DidSucceed)
            {
                foreach (var objOnCell in paintIntent.ObjectsOnPaintedCell)
                    if (CheckTarget(objOnCell, target))
                        return true;

                // Reached only when no collected object matched; for any target type other than
                // Nothing the result is false. Example: blue paint placed on an empty cell leaves
                // CreatedPaint set and zero objects collected, so a Nothing target is met.
                if (target.Type == RewardTargetTypes.Nothing)
                    return paintIntent.CreatedPaint != null && paintIntent.ObjectsOnPaintedCell.Count == 0;
            }

            return false;
        }
    }
}
