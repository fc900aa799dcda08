/*
 * Describes a grid object that occupies its cell, accepts no effects, is not destroyed by burning
 * or by deep or shallow water, and lets four creature types overlap it. These overrides act as
 * fixed properties of the type, and CreateObject builds the matching NpcObstacleObject.
 */
#nullable enable
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.NpcObstacle
{
    /// <summary>
    /// Obstacle that blocks other objects but lets certain creatures pass.
    /// </summary>
    [Register] public record NpcObstacleInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.NPCObstacle;
        public override Type Type => typeof(NpcObstacleObject);
        public override TypeIds[]? CreatesObjects => null;

        public override TypeIds[]? TransformsInto => null;
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
        public override bool IsOccupier => true;

        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => false;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => false;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 3f;

        /// <summary>
        /// Every listed effect is refused, and any Effects value without an arm here makes the
        /// switch expression throw a SwitchExpressionException instead of returning.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect) => effect switch
        {
            Effects.Slash => false,
            Effects.Burn => false,
            Effects.Push => false,
            Effects.Splash => false,
            Effects.Feed => false,
            Effects.HitByProjectile => false,
            Effects.Bounced => false,
            Effects.Ricocheted => false,
            Effects.Smack => false,
        };

        public override GridObject CreateObject() => new NpcObstacleObject();

        /// <summary>
        /// The four listed creature types may overlap this obstacle; every other type falls back
        /// to the base rule.
        /// </summary>
        public override bool CanOverlap(TypeIds b)
        {
            var result = false;
            switch (b)
            {
                case TypeIds.FakeAgent:
                case TypeIds.Salamander:
                case TypeIds.Dog:
                case TypeIds.SnowPal:
                    result = true;
                    break;
            }

            // The || short-circuits, so the base rule is consulted only for types outside the four
            // listed cases; for example, Dog returns true without calling base.CanOverlap.
            return result || base.CanOverlap(b);
        }
    }
}
