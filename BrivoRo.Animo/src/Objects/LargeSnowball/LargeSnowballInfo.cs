/*
 * Describes three object types (large snowball, indestructible prop and flower) as ObjectInfo
 * records marked [Register]. Each record gives a type id, the runtime class, the types it creates
 * or turns into, grid flags, a burn limit, water behaviour, a use priority and a factory that
 * returns a new object. CanReceiveEffect is an exhaustive switch that throws
 * InvalidOperationException for any Effects value it does not list, so adding an effect means
 * updating every switch here.
 */
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects;

namespace BrivoRo.Animo.Objects.LargeSnowball {
    [Register]
    public record LargeSnowballInfo : ObjectInfo {
        public override BrivoRo.Animo.Constants.TypeIds TypeId => BrivoRo.Animo.Constants.TypeIds.LargeSnowball;

        public override Type Type => typeof(LargeSnowballObject);

        /// <summary>
        /// Returns null rather than an empty array, as IndestructiblePropInfo also does for both of
        /// its lists.
        /// </summary>
        public override BrivoRo.Animo.Constants.TypeIds[] CreatesObjects => null;

        /// <summary>
        /// SnowPal is the object LargeSnowballObject.TryMove places when two large snowballs meet.
        /// </summary>
        public override BrivoRo.Animo.Constants.TypeIds[] TransformsInto { get; } = new BrivoRo.Animo.Constants.TypeIds[1] { BrivoRo.Animo.Constants.TypeIds.SnowPal };

        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;

        public override bool IsOccupier => true;

        public override bool IsUsableOnGrid => true;

        public override bool IsDestructible => true;

        public override int MaximumBurnAmount => 2;

        public override bool IsDestroyedInDeepWater => true;

        public override bool IsDestroyedInShallowWater => true;

        public override float UsePriority => 3f;

        /// <summary>
        /// Accepts slash, burn, splash, push and smack. Feed, projectile hits, bounces and
        /// ricochets are refused.
        /// </summary>
        public override bool CanReceiveEffect(BrivoRo.Animo.Constants.Effects effect) {
            return effect switch {
                BrivoRo.Animo.Constants.Effects.Slash => true, 
                BrivoRo.Animo.Constants.Effects.Burn => true, 
                BrivoRo.Animo.Constants.Effects.Feed => false, 
                BrivoRo.Animo.Constants.Effects.Splash => true, 
                BrivoRo.Animo.Constants.Effects.Push => true, 
                BrivoRo.Animo.Constants.Effects.HitByProjectile => false, 
                BrivoRo.Animo.Constants.Effects.Bounced => false, 
                BrivoRo.Animo.Constants.Effects.Ricocheted => false, 
                BrivoRo.Animo.Constants.Effects.Smack => true, 
                _ => throw new InvalidOperationException(), 
            };
        }

        /// <summary>
        /// Each call returns a new, separate LargeSnowballObject.
        /// </summary>
        public override GridObject CreateObject() {
            return new LargeSnowballObject();
        }

        /// <summary>
        /// Lets two large snowballs share a cell, which is the meeting that
        /// LargeSnowballObject.TryMove detects. Every other type falls back to the base rule.
        /// </summary>
        public override bool CanOverlap(BrivoRo.Animo.Constants.TypeIds b) {
            if (b != BrivoRo.Animo.Constants.TypeIds.LargeSnowball) {
                return base.CanOverlap(b);
            }
            return true;
        }
    }
}
namespace BrivoRo.Animo.Objects.IndestructibleProp {
    [Register]
    public record IndestructiblePropInfo : ObjectInfo {
        public override BrivoRo.Animo.Constants.TypeIds TypeId => BrivoRo.Animo.Constants.TypeIds.IndestructibleProp;

        public override Type Type => typeof(IndestructiblePropObject);

        public override BrivoRo.Animo.Constants.TypeIds[] CreatesObjects => null;

        public override BrivoRo.Animo.Constants.TypeIds[] TransformsInto => null;

        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;

        public override bool IsOccupier => true;

        /// <summary>
        /// The prop cannot be used, destroyed or burned, and it rejects every listed effect. Even
        /// so, deep water still destroys it.
        /// </summary>
        public override bool IsUsableOnGrid => false;

        public override bool IsDestructible => false;

        public override int MaximumBurnAmount => 0;

        public override bool IsDestroyedInDeepWater => true;

        public override bool IsDestroyedInShallowWater => false;

        public override float UsePriority => 3f;

        /// <summary>
        /// Returns false for every listed effect. Unlisted values still throw, as in the other
        /// records.
        /// </summary>
        public override bool CanReceiveEffect(BrivoRo.Animo.Constants.Effects effect) {
            return effect switch {
                BrivoRo.Animo.Constants.Effects.Slash => false, 
                BrivoRo.Animo.Constants.Effects.Burn => false, 
                BrivoRo.Animo.Constants.Effects.Feed => false, 
                BrivoRo.Animo.Constants.Effects.Splash => false, 
                BrivoRo.Animo.Constants.Effects.Push => false, 
                BrivoRo.Animo.Constants.Effects.HitByProjectile => false, 
                BrivoRo.Animo.Constants.Effects.Bounced => false, 
                BrivoRo.Animo.Constants.Effects.Ricocheted => false, 
                BrivoRo.Animo.Constants.Effects.Smack => false, 
                _ => throw new InvalidOperationException(), 
            };
        }

        public override GridObject CreateObject() {
            return new IndestructiblePropObject();
        }
    }
}
namespace BrivoRo.Animo.Objects.Flower {
    [Register]
    public record FlowerInfo : ObjectInfo {
        public override BrivoRo.Animo.Constants.TypeIds TypeId => BrivoRo.Animo.Constants.TypeIds.Flower;

        public override Type Type => typeof(FlowerObject);

        /// <summary>
        /// A flower creates seeds and transforms into a wilted flower. The wilted type matches the
        /// TransformObjectIntent that FlowerObject raises when its countdown runs out.
        /// </summary>
        public override BrivoRo.Animo.Constants.TypeIds[] CreatesObjects { get; } = new BrivoRo.Animo.Constants.TypeIds[1] { BrivoRo.Animo.Constants.TypeIds.FlowerSeed };


        public override BrivoRo.Animo.Constants.TypeIds[] TransformsInto { get; } = new BrivoRo.Animo.Constants.TypeIds[1] { BrivoRo.Animo.Constants.TypeIds.WiltedFlower };


        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;

        /// <summary>
        /// Unlike the other two records, a flower is not an occupier.
        /// </summary>
        public override bool IsOccupier => false;

        public override bool IsUsableOnGrid => false;

        public override bool IsDestructible => true;

        public override int MaximumBurnAmount => 2;

        public override bool IsDestroyedInDeepWater => true;

        public override bool IsDestroyedInShallowWater => false;

        public override float UsePriority => 3f;

        /// <summary>
        /// The flower accepts projectile hits, which the large snowball refuses. Splash is the
        /// effect FlowerObject.OnEffect handles itself to reset wilting.
        /// </summary>
        public override bool CanReceiveEffect(BrivoRo.Animo.Constants.Effects effect) {
            return effect switch {
                BrivoRo.Animo.Constants.Effects.Slash => true, 
                BrivoRo.Animo.Constants.Effects.Burn => true, 
                BrivoRo.Animo.Constants.Effects.Feed => false, 
                BrivoRo.Animo.Constants.Effects.Splash => true, 
                BrivoRo.Animo.Constants.Effects.Push => true, 
                BrivoRo.Animo.Constants.Effects.HitByProjectile => true, 
                BrivoRo.Animo.Constants.Effects.Bounced => false, 
                BrivoRo.Animo.Constants.Effects.Ricocheted => false, 
                BrivoRo.Animo.Constants.Effects.Smack => true, 
                _ => throw new InvalidOperationException(), 
            };
        }

        public override GridObject CreateObject() {
            return new FlowerObject();
        }
    }
}
