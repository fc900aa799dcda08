/*
 * Reward category for the blue paint brush, registered by the attribute and tied to
 * TypeIds.BluePaintBrush. Its six rewards are static instances keyed by this category id and
 * exposed through SupportedRewards. The on-cell reward class belongs to this category; the other
 * reward classes are also used by the red category.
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
    public class BluePaintBrushRewards : RewardCategory
    {
        public const string name = "BluePaintBrushRewards";
        public override TypeIds? AssociatedObject => TypeIds.BluePaintBrush;
        public override string CategoryId => name;

        /// <summary>
        /// The static fields below are set when the class is first used, before any instance
        /// exists, so this instance initializer never reads them as null.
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

        public class PaintBlueOnCellReward : TargetedReward
        {
            /// <summary>
            /// Only red or blue paint can be chosen as an ObjectType target.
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

            public PaintBlueOnCellReward(string categoryId, string rewardId) : base(categoryId, rewardId)
            {
            }

            public override bool EvaluateOnIntentExecute(CharacterObject character,
                Intent intentCausedByCharacter,
                RewardTarget target)
            {
                if (intentCausedByCharacter is PaintIntent paintIntent
                    && paintIntent.DidSucceed
                    && paintIntent.Source.TypeId == TypeIds.BluePaintBrush
                )
                {
                    switch (target.Type)
                    {
                        case RewardTargetTypes.ObjectType:
                            // A same-colour repaint collects no objects, but it still returns true
                            // here whatever paint type the target names, RedPaint included.
                            if (paintIntent.FailedDueToExistingSameColorPaint) return true;

                            // Otherwise new paint was created, and the target is met when an
                            // object collected at the front cell has the target's type id.
                            foreach (var paintedCellObject in paintIntent.ObjectsOnPaintedCell)
                                if (paintedCellObject.TypeId == target.ObjectTypeTarget)
                                    return true;

                            return false;
                        // DidSucceed was already checked above, so a Block target always yields
                        // true here.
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
        /// nameof makes the id "PaintOnCell", so renaming this field changes the stored reward id.
        /// </summary>
        public static readonly PaintBlueOnCellReward PaintOnCell
            = new PaintBlueOnCellReward(name, nameof(PaintOnCell));

        /// <summary>
        /// This id is the literal "PaintUnder" and does not follow the field name.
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
            new ObjectDestroyedReward(name, "Destroyed", TypeIds.BluePaintBrush);
    }
}
