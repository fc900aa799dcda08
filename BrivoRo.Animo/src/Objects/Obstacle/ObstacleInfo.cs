/*
 * Registered configuration for the obstacle type. It is an occupying object that cannot be
 * destroyed or burned and is not removed by deep or shallow water. It accepts none of the listed
 * effects and can overlap no type. CreateObject returns a new ObstacleObject on each call.
 */
#nullable enable
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.Obstacle
{
    [Register] public record ObstacleInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Obstacle;
        public override Type Type => typeof(ObstacleObject);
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
        /// Every listed effect maps to false. An Effects value with no arm here makes the switch
        /// expression throw SwitchExpressionException at runtime, so a newly added effect needs an
        /// arm.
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

        public override GridObject CreateObject() => new ObstacleObject();

        /// <summary>
        /// Returns false for every type id, including another obstacle.
        /// </summary>
        public override bool CanOverlap(TypeIds b) => false;
    }
}
