/*
 * Registered configuration for the red paint brush. It is a non-occupying, destructible item that
 * creates red paint, and CreateObject returns a new RedPaintBrushObject.
 */
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.PaintBrush
{
    [Register] public record RedPaintBrushInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.RedPaintBrush;
        public override System.Type Type => typeof(RedPaintBrushObject);
        public override TypeIds[] CreatesObjects => new[] {TypeIds.RedPaint};

        public override TypeIds[] TransformsInto => null;
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
        public override bool IsOccupier => false;

        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        /// <summary>
        /// MaximumBurnAmount is 2. Deep water destroys the brush; shallow water does not.
        /// </summary>
        public override int MaximumBurnAmount => 2;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 3f;

        /// <summary>
        /// Only Slash, Burn and Push are accepted. An Effects value missing from these arms makes
        /// the switch expression throw SwitchExpressionException at runtime.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect) => effect switch
        {
            Effects.Splash => false,
            Effects.Slash => true,
            Effects.Burn => true,
            Effects.Push => true,
            Effects.Feed => false,
            Effects.HitByProjectile => false,
            Effects.Bounced => false,
            Effects.Ricocheted => false,
            Effects.Smack => false,
        };

        public override GridObject CreateObject() => new RedPaintBrushObject();
    }
}
