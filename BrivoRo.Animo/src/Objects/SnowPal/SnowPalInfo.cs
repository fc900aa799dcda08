/*
 * Registry entry for the SnowPal type. It ties the type id to SnowPalObject and lists small
 * snowballs as the only object it creates, with no transformation target. It also marks the type
 * as an occupying actor that can be destroyed, burns up to 2, and is destroyed in deep or shallow
 * water. CanReceiveEffect decides, case by case, which effects apply.
 */
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Util;

namespace BrivoRo.Animo.Objects.SnowPal
{
    [Register]
    public record SnowPalInfo : ObjectInfo
    {
        /// <summary>
        /// One array instance is returned by every CreatesObjects read, so a change made through it
        /// is seen by all readers.
        /// </summary>
        private readonly TypeIds[] _canCreateObjects = new[] { TypeIds.SmallSnowball };

        public override TypeIds TypeId => TypeIds.SnowPal;
        public override Type Type => typeof(SnowPalObject);

        public override TypeIds[] CreatesObjects => _canCreateObjects;
        /// <summary>
        /// Null rather than an empty array, so readers must check for null.
        /// </summary>
        public override TypeIds[] TransformsInto => null;

        public override ObjectGroup ObjectGroup => ObjectGroup.Actors;

      public override bool IsOccupier => true;
      public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 2;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => true;

        public override float UsePriority => 2f;

        public override bool CanReceiveEffect(Effects effect)
        {
            switch(effect)
            {
                case Effects.Slash: return true;
                case Effects.Burn: return true;
                case Effects.Push: return true;
                case Effects.Splash: return true;
                case Effects.Feed: return false;
                case Effects.HitByProjectile: return true;
                case Effects.Bounced: return false;
                case Effects.Ricocheted: return false;
                case Effects.Smack: return true;
                // Any Effects value not listed above throws, so each new effect needs a case here.
                default: throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Each call returns a new SnowPalObject.
        /// </summary>
        public override GridObject CreateObject()
        {
        return new SnowPalObject();
        }
    }
}
