/*
 * Reward category for the red paint brush, registered by the attribute and tied to
 * TypeIds.RedPaintBrush. Its six rewards are static instances keyed by this category id and
 * exposed through SupportedRewards. The on-cell reward class belongs to this category; the others
 * are the same reward classes the blue category uses.
 */
#nullable enable
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Paint;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.PaintBrush
{
    [RegisterRewards]
    public class RedPaintBrushRewards : RewardCategory
    {
        public const string name = "RedPaintBrushRewards";
        public override TypeIds? AssociatedObject => TypeIds.RedPaintBrush;
        public override string CategoryId => name;

        /// <summary>
        /// The static fields below are set when the class is first used, before any instance
        /// exists, so none of these entries is null.
        /// </summary>
        protected override Reward[] SupportedRewards { get; } =
        {
            PaintOnCell,
            PaintUnderObject,
            PaintAtHeight,
            PaintBeside,
            PaintFail,
            ObjectDestroyed,
        };

        public class PaintRedOnCellReward : TargetedReward
        {
            /// <summary>
            /// Lets only red or blue paint be chosen as an ObjectType target.
            /// </summary>
            public override bool TargetObjectTypeFilter(ObjectInfo obj)
            {
                switch (obj.TypeId)
                {
                    case TypeIds.RedPaint:
                    case TypeIds.BluePaint:
                        return true;
                    default:
                        return false;
                }
            }

            public override RewardTargetTypes[] Targets { get; } =
            {
                RewardTargetTypes.Block,
                RewardTargetTypes.ObjectType,
            };

            public PaintRedOnCellReward(string categoryId, string rewardId) : base(categoryId, rewardId)
            {
            }

            public override bool EvaluateOnIntentExecute(CharacterObject character,
                Intent intentCausedByCharacter,
                RewardTarget target)
            {
                // Unlike the blue category's check, DidSucceed is not tested here, so a failed red
                // intent also reaches the switch.
                if (intentCausedByCharacter is PaintIntent paintIntent
                    && paintIntent.Source.TypeId == TypeIds.RedPaintBrush)
                {
                    switch (target.Type)
                    {
                        case RewardTargetTypes.ObjectType:
                            // A repaint onto existing red paint returns true for any ObjectType
                            // target.
                            if (paintIntent.FailedDueToExistingSameColorPaint) return true;

                            // A failed intent has an empty list, so it ends at false.
                            foreach (var paintedCellObject in paintIntent.ObjectsOnPaintedCell)
                                if (paintedCellObject.TypeId == target.ObjectTypeTarget)
                                    return true;

                            return false;
                        // For a Block target, a failed intent yields false, so the result here
                        // matches the blue version.
                        case RewardTargetTypes.Block:
                            // Only work with successful paint
                            return paintIntent.DidSucceed;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// nameof makes the id "PaintOnCell", so renaming the field changes the stored reward id.
        /// </summary>
        public static readonly PaintRedOnCellReward PaintOnCell
            = new PaintRedOnCellReward(name, nameof(PaintOnCell));

        /// <summary>
        /// The literals "PaintUnder" and "Destroyed" are also used in the blue category, which
        /// differs only by category id.
        /// </summary>
        public static readonly PaintUnderObjectReward PaintUnderObject
            = new PaintUnderObjectReward(name, "PaintUnder");

        public static readonly PaintAtHeightReward PaintAtHeight
            = new PaintAtHeightReward(name, nameof(PaintAtHeight));

        public static readonly PaintBesideReward PaintBeside
            = new PaintBesideReward(name, nameof(PaintBeside));

        public static readonly PaintFailReward PaintFail
            = new PaintFailReward(name, nameof(PaintFail));

        public static readonly ObjectDestroyedReward ObjectDestroyed =
            new ObjectDestroyedReward(name, "Destroyed", TypeIds.RedPaintBrush);
    }
}
