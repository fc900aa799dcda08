/*
 * Keeps one configuration record per grid object kind and answers lookups between enum ids,
 * runtime classes and those records. AllObjectInfos lists, for each TypeIds value, its class, its
 * physical and usage flags, and the interactions it offers with their target kinds and filters.
 * IntrinsicInteractions holds movement, action and state interactions grouped by category rather
 * than by object kind. During static initialization four dictionaries are built from
 * AllObjectInfos, and the extension methods at the end read only those dictionaries, never the
 * array itself. Because C# runs static field initializers in textual order, the array must stay
 * declared above the dictionaries built from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Objects.NPCs;
using BrivoRo.Animo.Objects.Resolutions;
using static BrivoRo.Animo.Learning.Rewards.InteractionTargets;

namespace BrivoRo.Animo.Objects.Items
{
    /// <summary>
    /// The class is static because the methods below are extension methods on TypeIds, TypeIds? and
    /// Type, and C# allows those only in a non-generic static class. All of its state is static
    /// readonly and is filled once by the type initializer, in declaration order. If any
    /// initializer throws, for example when ToDictionary meets a duplicate key, the exception
    /// surfaces as TypeInitializationException on the first access. Every later access to any
    /// member of the class then fails the same way, so a bad entry breaks all lookups rather than
    /// only the one for that object.
    /// </summary>
    public static class ObjectInfos
    {
        /// <summary>
        /// Inside namespace BrivoRo.Animo.Objects.Items, a bare "Items" would resolve to that
        /// namespace rather than to the target imported by the using static directive. This member
        /// takes precedence in name lookup, so "Items" in the target lists below means
        /// InteractionTargets.Items. Removing it breaks every interaction that names Items as a
        /// target.
        /// </summary>
        private const InteractionTargets Items = InteractionTargets.Items;

        /// <summary>
        /// Each Interactions holder is typed by one enum of interaction keys, so keys from
        /// different enums never mix in one holder. After the key, an Interaction takes target
        /// kinds from InteractionTargets or an explicit TypeIds array, with optional filters set in
        /// its initializer. Ball's three ItemFilter predicates are disjoint on the entries here:
        /// Tree, an occupier, satisfies only HitTarget's; Fire, a non-occupier Medium, only
        /// LandOn's; Apple, a non-occupier Item, only BounceOn's. HeightFilter height &gt; 0
        /// rejects zero and negatives, so MakeBlockAtHeight and PaintAtHeight accept height 1 but
        /// not 0, while DigBlockAtHeight has no such filter.
        /// </summary>
        public static readonly ObjectInfo[] AllObjectInfos =
        {
            // Items
            new ObjectInfo
            {
                // TypeId and Type are the keys of the four lookup dictionaries, so every TypeIds
                // value and every class may appear in at most one entry. A second use makes
                // ToDictionary throw ArgumentException while the class initializes. Entry order
                // does not affect lookups. TurnsInto and CreatesItems only name other ids, and
                // each id named in them here has its own entry, so GetInfo on such an id finds a
                // record. Following TurnsInto from Apple gives Sprout, Tree, AppleTree and back to
                // Tree. From FlowerSeed it gives PlantedFlowerSeed, Flower, WiltedFlower and back
                // to Flower, so these links form cycles rather than ending.
                TypeId = TypeIds.Character,
                Type = typeof(Character),
                IsGrabbable = false,
                IsOccupier = true,
                IsUsableOnGrid = true,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.Agent,
                IsDestructible = false,
                IsDestroyedInDeepWater = false,
                CanBurn = true,
                MaximumBurnAmount = 10,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<CharacterInteractions>
                {
                    new Interaction<CharacterInteractions>(CharacterInteractions.Hug),
                    new Interaction<CharacterInteractions>(CharacterInteractions.CauseOtherAnimoToBecome, States),
                }
            },

            new ObjectInfo
            {
                TypeId = TypeIds.Apple,
                Type = typeof(AppleItem),
                IsGrabbable = true,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = true,
                IsLightweight = true,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                CanBurn = true,
                IsDestroyedInDeepWater = false,
                MaximumBurnAmount = 2,
                IsDroppedWhenUsed = true,
                CanBePushed = true,
                Interactions = new InteractionHolder<AppleInteractions>
                {
                    new Interaction<AppleInteractions>(AppleInteractions.Destroy),
                    new Interaction<AppleInteractions>(AppleInteractions.PlantBeside, Anything, Items, Characters),
                    new Interaction<AppleInteractions>(AppleInteractions.PlantOn, Anything, GroundTargets),
                },
                TurnsInto = new[] { TypeIds.Sprout, },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.AppleTree,
                Type = typeof(AppleTreeItem),
                IsGrabbable = false,
                IsOccupier = true,
                IsUsableOnGrid = true,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = true,
                MaximumBurnAmount = 10,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<AppleTreeInteractions>
                {
                    new Interaction<AppleTreeInteractions>(AppleTreeInteractions.Shake),
                    new Interaction<AppleTreeInteractions>(AppleTreeInteractions.Destroy),
                },
                TurnsInto = new[] { TypeIds.Tree, },
                CreatesItems = new[] { TypeIds.Apple, },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.Ball,
                Type = typeof(BallItem),
                IsGrabbable = true,
                IsOccupier = false,
                IsUsableOnGrid= true,
                IsUsableWhileHeld= true,
                IsLightweight = true,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = false,
                CanBurn = true,
                MaximumBurnAmount = 2,
                IsDroppedWhenUsed = true,
                CanBePushed = true,
                Interactions = new InteractionHolder<BallInteractions>
                {
                    new Interaction<BallInteractions>(BallInteractions.Kick),
                    new Interaction<BallInteractions>(BallInteractions.Throw),
                    new Interaction<BallInteractions>(BallInteractions.HitTarget, Anything, Items, Block, Characters) { ItemFilter = static it => it.IsOccupier },
                    new Interaction<BallInteractions>(BallInteractions.LandOn, Anything, Items, GroundTargets) { ItemFilter = static it => it.ItemType == ItemTypes.Medium },
                    new Interaction<BallInteractions>(BallInteractions.BounceOn, Anything, Items) { ItemFilter = static it => !it.IsOccupier && it.ItemType != ItemTypes.Medium },
                    new Interaction<BallInteractions>(BallInteractions.Destroy),
                },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.Crystal,
                Type = typeof(CrystalItem),
                IsGrabbable = false,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = false,
                IsLightweight = true,
                ItemType = ItemTypes.Item,
                IsDestructible = false,
                IsDestroyedInDeepWater = false,
                CanBurn = false,
                MaximumBurnAmount = 0,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<CrystalInteractions>
                {
                    new Interaction<CrystalInteractions>(CrystalInteractions.Collect),
                },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.Obstacle,
                Type = typeof(ObstacleItem),
                IsGrabbable = false,
                IsOccupier = true,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.Item,
                IsDestructible = false,
                CanBurn = false,
                IsDestroyedInDeepWater = false,
                MaximumBurnAmount = 0,
                IsDroppedWhenUsed = false,
                CanBePushed = false,
            },

            new ObjectInfo
            {
                TypeId = TypeIds.NPCObstacle,
                Type = typeof(NPCObstacleItem),
                IsGrabbable = false,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.Item,
                IsDestructible = false,
                CanBurn = false,
                IsDestroyedInDeepWater = false,
                MaximumBurnAmount = 0,
                IsDroppedWhenUsed = false,
                CanBePushed = false,
            },

            new ObjectInfo
            {
                TypeId = TypeIds.Flower,
                Type = typeof(FlowerItem),
                IsGrabbable = true,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = false,
                IsLightweight = true,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = true,
                MaximumBurnAmount = 2,
                IsDroppedWhenUsed = true,
                CanBePushed = true,
                Interactions = new InteractionHolder<FlowerInteractions>
                {
                    new Interaction<FlowerInteractions>(FlowerInteractions.Gift, Characters),
                    new Interaction<FlowerInteractions>(FlowerInteractions.Wilt),
                    new Interaction<FlowerInteractions>(FlowerInteractions.Destroy),
                },
                CreatesItems = new[] { TypeIds.FlowerSeed, },
                TurnsInto = new[] { TypeIds.WiltedFlower, },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.FlowerSeed,
                Type = typeof(FlowerSeedItem),
                IsGrabbable = true,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = true,
                IsLightweight = true,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = false,
                CanBurn = true,
                MaximumBurnAmount = 1,
                IsDroppedWhenUsed = true,
                CanBePushed = true,
                Interactions = new InteractionHolder<FlowerSeedInteractions>
                {
                    new Interaction<FlowerSeedInteractions>(FlowerSeedInteractions.PlantOn, Anything, GroundTargets),
                    new Interaction<FlowerSeedInteractions>(FlowerSeedInteractions.PlantBeside, Items, Characters),
                    new Interaction<FlowerSeedInteractions>(FlowerSeedInteractions.Destroy),
                },
                TurnsInto = new[] { TypeIds.PlantedFlowerSeed, },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.PlantedFlowerSeed,
                Type = typeof(PlantedFlowerSeedItem),
                IsGrabbable = false,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = true,
                MaximumBurnAmount = 2,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<PlantedFlowerSeedInteractions>
                {
                    new Interaction<PlantedFlowerSeedInteractions>(PlantedFlowerSeedInteractions.MakeGrow),
                    new Interaction<PlantedFlowerSeedInteractions>(PlantedFlowerSeedInteractions.Destroy),
                },
                TurnsInto = new[] { TypeIds.Flower, },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.Sprout,
                Type = typeof(SproutItem),
                IsGrabbable = false,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = true,
                MaximumBurnAmount = 2,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<SproutInteractions>
                {
                    new Interaction<SproutInteractions>(SproutInteractions.MakeGrow),
                    new Interaction<SproutInteractions>(SproutInteractions.Destroy),
                },
                TurnsInto = new[] { TypeIds.Tree, },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.Torch,
                Type = typeof(TorchItem),
                IsGrabbable = false,
                IsOccupier = true,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = false,
                IsLightweight =  false,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = true,
                MaximumBurnAmount = 10,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<TorchInteractions>
                {
                    new Interaction<TorchInteractions>(TorchInteractions.Lit),
                    new Interaction<TorchInteractions>(TorchInteractions.PutOut),
                    new Interaction<TorchInteractions>(TorchInteractions.Destroy),
                },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.Tree,
                Type = typeof(TreeItem),
                IsGrabbable = false,
                IsOccupier = true,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = true,
                MaximumBurnAmount = 2,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<TreeInteractions>
                {
                    new Interaction<TreeInteractions>(TreeInteractions.MakeGrow),
                    new Interaction<TreeInteractions>(TreeInteractions.Destroy),
                },
                TurnsInto = new[] { TypeIds.AppleTree, },
            },

            // Snow Pal Creation
            new ObjectInfo
            {
                TypeId = TypeIds.LargeSnowball,
                Type = typeof(LargeSnowballItem),
                IsGrabbable = false,
                IsOccupier = true,
                IsUsableOnGrid = true,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                IsDestroyedInShallowWater = true,
                CanBurn = true,
                MaximumBurnAmount = 1,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<LargeSnowballInteractions>
                {
                    new Interaction<LargeSnowballInteractions>(LargeSnowballInteractions.PushAway, Items, Characters),
                    new Interaction<LargeSnowballInteractions>(LargeSnowballInteractions.PushTowards, Items, Characters),
                    new Interaction<LargeSnowballInteractions>(LargeSnowballInteractions.PushOnto, new[] { TypeIds.LargeSnowball, TypeIds.Fire, }, GroundTargets),
                    new Interaction<LargeSnowballInteractions>(LargeSnowballInteractions.Destroy),
                },
                TurnsInto = new[] { TypeIds.SnowPal, },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.SmallSnowball,
                Type = typeof(SmallSnowballItem),
                IsGrabbable = true,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = true,
                IsLightweight = true,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                IsDestroyedInShallowWater = true,
                CanBurn = true,
                MaximumBurnAmount = 1,
                IsDroppedWhenUsed = true,
                CanBePushed = true,
                Interactions = new InteractionHolder<SmallSnowballInteractions>
                {
                    new Interaction<SmallSnowballInteractions>(SmallSnowballInteractions.HitTarget, Anything, Block, Items, Characters, Nothing),
                    new Interaction<SmallSnowballInteractions>(SmallSnowballInteractions.Throw),
                    new Interaction<SmallSnowballInteractions>(SmallSnowballInteractions.Destroy),
                },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.SnowballHeap,
                Type = typeof(SnowballHeapItem),
                IsGrabbable = false,
                IsOccupier = true,
                IsUsableOnGrid = true,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                IsDestroyedInShallowWater = true,
                CanBurn = true,
                MaximumBurnAmount = 1,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<SnowballHeapInteractions>
                {
                    new Interaction<SnowballHeapInteractions>(SnowballHeapInteractions.GetSnowball),
                    new Interaction<SnowballHeapInteractions>(SnowballHeapInteractions.Destroy),
                },
                CreatesItems = new[] { TypeIds.SmallSnowball, },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.DestructibleObj,
                Type = typeof(DestructibleItem),
                IsGrabbable = false,
                IsOccupier = true,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = true,
                MaximumBurnAmount = 2,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<DestructibleItemInteractions>
                {
                    new Interaction<DestructibleItemInteractions>(DestructibleItemInteractions.Destroy),
                },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.WiltedFlower,
                Type = typeof(WiltedFlowerItem),
                IsGrabbable = true,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = false,
                IsLightweight = true,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = true,
                MaximumBurnAmount = 2,
                IsDroppedWhenUsed = true,
                CanBePushed = true,
                Interactions = new InteractionHolder<WiltedFlowerInteractions>
                {
                    new Interaction<WiltedFlowerInteractions>(WiltedFlowerInteractions.Destroy),
                },
                TurnsInto = new[] { TypeIds.Flower, },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.Dog,
                Type = typeof(DogItem),
                IsGrabbable = false,
                IsOccupier = true,
                IsUsableOnGrid = true,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.NPC,
                IsDestructible = false,
                IsDestroyedInDeepWater = false,
                CanBurn = true,
                MaximumBurnAmount = 10,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<DogInteractions>
                {
                    new Interaction<DogInteractions>(DogInteractions.Pet),
                    new Interaction<DogInteractions>(DogInteractions.Destroy),
                },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.SnowPal,
                Type = typeof(SnowPalItem),
                IsGrabbable = false,
                IsOccupier = true,
                IsUsableOnGrid = true,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.NPC,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                IsDestroyedInShallowWater = true,
                CanBurn = true,
                MaximumBurnAmount = 1,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<SnowPalInteractions>
                {
                    new Interaction<SnowPalInteractions>(SnowPalInteractions.Damage),
                    new Interaction<SnowPalInteractions>(SnowPalInteractions.Make),
                    new Interaction<SnowPalInteractions>(SnowPalInteractions.Destroy),
                },
                CreatesItems = new[] { TypeIds.SmallSnowball, },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.Salamander,
                Type = typeof(SalamanderItem),
                IsGrabbable = false,
                IsOccupier = true,
                IsUsableOnGrid = true,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.NPC,
                IsDestructible = false,
                IsDestroyedInDeepWater = true,
                CanBurn = false,
                MaximumBurnAmount = 0,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<SalamanderInteractions>
                {
                    new Interaction<SalamanderInteractions>(SalamanderInteractions.Feed),
                    new Interaction<SalamanderInteractions>(SalamanderInteractions.Destroy),
                },
                CreatesItems = new[] { TypeIds.Fire, },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.FakeAgent,
                Type = typeof(FakeAgentItem),
                IsGrabbable = false,
                IsOccupier = true,
                IsUsableOnGrid = true,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.Item,
                IsDestructible =  true,
                IsDestroyedInDeepWater = false,
                CanBurn = false,
                MaximumBurnAmount = 0,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<FakeAgentInteractions>
                {
                    new Interaction<FakeAgentInteractions>(FakeAgentInteractions.Hug),
                    new Interaction<FakeAgentInteractions>(FakeAgentInteractions.Destroy),
                },
            },

            // Tools
            new ObjectInfo
            {
                TypeId = TypeIds.Axe,
                Type = typeof(AxeItem),
                IsGrabbable = true,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = true,
                IsLightweight = true,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = true,
                MaximumBurnAmount = 2,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<AxeInteractions>
                {
                    new Interaction<AxeInteractions>(AxeInteractions.ChopTarget, Anything, Items, Block, Characters) { GroundMaterialFilter = static it => !it.IsWater() },
                    new Interaction<AxeInteractions>(AxeInteractions.SwingMiss),
                    new Interaction<AxeInteractions>(AxeInteractions.Destroy),
                },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.Bat,
                Type = typeof(BatItem),
                IsGrabbable = true,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = true,
                IsLightweight = true,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = true,
                MaximumBurnAmount = 3,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<BatInteractions>
                {
                    new Interaction<BatInteractions>(BatInteractions.HitTarget, Anything, Items, Characters),
                    new Interaction<BatInteractions>(BatInteractions.HitTargetOnto, GroundTargets, Items) { ItemFilter = static it => it.ItemType == ItemTypes.Medium },
                    new Interaction<BatInteractions>(BatInteractions.SwingMiss),
                    new Interaction<BatInteractions>(BatInteractions.Destroy),
                },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.BlockMaker,
                Type = typeof(BlockMakerItem),
                IsGrabbable = true,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = true,
                IsLightweight = true,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = false,
                MaximumBurnAmount = 0,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<BlockMakerInteractions>
                {
                    new Interaction<BlockMakerInteractions>(BlockMakerInteractions.MakeBlock),
                    new Interaction<BlockMakerInteractions>(BlockMakerInteractions.MakeBlockUnder, Anything, Characters, Items, Nothing) { CanUserTargetSelf = false},
                    new Interaction<BlockMakerInteractions>(BlockMakerInteractions.MakeBlockAtHeight, Heights, GroundTargets) { HeightFilter = static height => height > 0 },
                    new Interaction<BlockMakerInteractions>(BlockMakerInteractions.MakeBlockBeside, Anything, Characters, Items, GroundTargets) { CanUserTargetSelf = false},
                    new Interaction<BlockMakerInteractions>(BlockMakerInteractions.MakeBlockFail),
                    new Interaction<BlockMakerInteractions>(BlockMakerInteractions.Destroy),
                },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.Flute,
                Type = typeof(FluteItem),
                IsGrabbable = true,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = true,
                IsLightweight = false,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = false,
                MaximumBurnAmount = 0,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<FluteInteractions>
                {
                    new Interaction<FluteInteractions>(FluteInteractions.Play),
                    new Interaction<FluteInteractions>(FluteInteractions.Destroy),
                },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.FireGun,
                Type = typeof(FireGunItem),
                IsGrabbable = true,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = true,
                IsLightweight = true,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = false,
                MaximumBurnAmount = 0,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<FireGunInteractions>
                {
                    new Interaction<FireGunInteractions>(FireGunInteractions.SprayTarget, Anything, Items, Characters, Nothing),
                    new Interaction<FireGunInteractions>(FireGunInteractions.Destroy),
                },
                CreatesItems = new[] { TypeIds.Fire, },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.WaterGun,
                Type = typeof(WaterGunItem),
                IsGrabbable = true,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = true,
                IsLightweight = true,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = false,
                MaximumBurnAmount = 2,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<WaterGunInteractions>
                {
                    new Interaction<WaterGunInteractions>(WaterGunInteractions.SprayTarget, Items, Characters, Nothing),
                    new Interaction<WaterGunInteractions>(WaterGunInteractions.Destroy),
                },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.Shovel,
                Type = typeof(ShovelItem),
                IsGrabbable = true,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = true,
                IsLightweight = true,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = true,
                MaximumBurnAmount = 2,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<ShovelInteractions>
                {
                    new Interaction<ShovelInteractions>(ShovelInteractions.DigBlock),
                    new Interaction<ShovelInteractions>(ShovelInteractions.DigBlockUnder, Anything, Characters, Items, Nothing) { CanUserTargetSelf = false},
                    new Interaction<ShovelInteractions>(ShovelInteractions.DigBlockAtHeight, Heights),
                    new Interaction<ShovelInteractions>(ShovelInteractions.DigBlockBeside, Anything, Characters, Items, GroundTargets) { CanUserTargetSelf = false},
                    new Interaction<ShovelInteractions>(ShovelInteractions.DigBlockFail),
                    new Interaction<ShovelInteractions>(ShovelInteractions.Destroy),
                },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.PaintBrushRed,
                Type = typeof(PaintBrushRedItem),
                IsGrabbable = true,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = true,
                IsLightweight = true,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = true,
                MaximumBurnAmount = 2,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<PaintBrushInteractions>
                {
                    new Interaction<PaintBrushInteractions>(PaintBrushInteractions.PaintOnCell, new[] { TypeIds.PaintRed, TypeIds.PaintBlue, }, Block),
                    new Interaction<PaintBrushInteractions>(PaintBrushInteractions.PaintUnderTarget, Anything, Characters, Items, Nothing) { ItemFilter = static it => it.TypeId is not (TypeIds.PaintBlue or TypeIds.PaintRed), CanUserTargetSelf = false },
                    new Interaction<PaintBrushInteractions>(PaintBrushInteractions.PaintAtHeight, Heights) { HeightFilter = static height => height > 0 },
                    new Interaction<PaintBrushInteractions>(PaintBrushInteractions.PaintBeside, Anything, Characters, Items, GroundTargets) { CanUserTargetSelf = false },
                    new Interaction<PaintBrushInteractions>(PaintBrushInteractions.PaintFailed),
                    new Interaction<PaintBrushInteractions>(PaintBrushInteractions.Destroy),
                },
                CreatesItems = new[] { TypeIds.PaintRed, },
            },
            new ObjectInfo
            {
                TypeId = TypeIds.PaintBrushBlue,
                Type = typeof(PaintBrushBlueItem),
                IsGrabbable = true,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = true,
                IsLightweight = true,
                ItemType = ItemTypes.Item,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                CanBurn = true,
                MaximumBurnAmount = 2,
                IsDroppedWhenUsed = false,
                CanBePushed = true,
                Interactions = new InteractionHolder<PaintBrushInteractions>
                {
                    new Interaction<PaintBrushInteractions>(PaintBrushInteractions.PaintOnCell, new[] { TypeIds.PaintRed, TypeIds.PaintBlue, }, Block),
                    new Interaction<PaintBrushInteractions>(PaintBrushInteractions.PaintUnderTarget, Anything, Characters, Items, Nothing) { ItemFilter = static it => it.TypeId is not (TypeIds.PaintBlue or TypeIds.PaintRed), CanUserTargetSelf = false },
                    new Interaction<PaintBrushInteractions>(PaintBrushInteractions.PaintAtHeight, Heights) { HeightFilter = static height => height > 0 },
                    new Interaction<PaintBrushInteractions>(PaintBrushInteractions.PaintBeside, Anything, Characters, Items, GroundTargets) { CanUserTargetSelf = false },
                    new Interaction<PaintBrushInteractions>(PaintBrushInteractions.PaintFailed),
                    new Interaction<PaintBrushInteractions>(PaintBrushInteractions.Destroy),
                },
                CreatesItems = new[] { TypeIds.PaintBlue, },
            },


            // Medium Items
            new ObjectInfo
            {
                TypeId = TypeIds.Fire,
                Type = typeof(FireItem),
                IsGrabbable = false,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.Medium,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                IsDestroyedInShallowWater = true,
                CanBurn =  false,
                MaximumBurnAmount = 0,
                IsDroppedWhenUsed = false,
                CanBePushed = false,
                Interactions = new InteractionHolder<FireInteractions>
                {
                    new Interaction<FireInteractions>(FireInteractions.Extinguish),
                },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.PaintBlue,
                Type = typeof(PaintBlueItem),
                IsGrabbable = false,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.Medium,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                IsDestroyedInShallowWater = true,
                CanBurn = false,
                MaximumBurnAmount = 0,
                IsDroppedWhenUsed = false,
                CanBePushed = false,
                Interactions = new InteractionHolder<PaintInteractions>
                {
                    new Interaction<PaintInteractions>(PaintInteractions.Clean),
                },
            },

            new ObjectInfo
            {
                TypeId = TypeIds.PaintRed,
                Type = typeof(PaintRedItem),
                IsGrabbable = false,
                IsOccupier = false,
                IsUsableOnGrid = false,
                IsUsableWhileHeld = false,
                IsLightweight = false,
                ItemType = ItemTypes.Medium,
                IsDestructible = true,
                IsDestroyedInDeepWater = true,
                IsDestroyedInShallowWater = true,
                CanBurn = false,
                MaximumBurnAmount = 0,
                IsDroppedWhenUsed = false,
                CanBePushed = false,
                Interactions = new InteractionHolder<PaintInteractions>
                {
                    new Interaction<PaintInteractions>(PaintInteractions.Clean),
                },
            },

            // Resolutions
            new ObjectInfo
            {
                // Off the grid, it only needs its id so that it can be saved and found.
                TypeId = TypeIds.BounceResolution,
                Type = typeof(BounceResolution),
            },
        };

        /// <summary>
        /// Interactions here belong to no single object kind and are reached by category, not
        /// through GetInfo or GetInteraction. Values are stored as the non-generic
        /// InteractionHolder, so holders keyed by three different enums fit in one dictionary. The
        /// item filters gate on entry flags. Hold, Pickup and Drop need IsGrabbable, so Ball passes
        /// and Obstacle does not. Destroy needs IsDestructible, so Crystal and Obstacle fail while
        /// Tree passes. StepOn and StepOff need a non-occupier, and StandingOn also excludes
        /// Crystal, which is a non-occupier and would otherwise pass. The dictionary reference is
        /// readonly, but its contents can still be changed.
        /// </summary>
        public static readonly Dictionary<IntrinsicCategories, InteractionHolder> IntrinsicInteractions = new()
        {
            {
                IntrinsicCategories.Movement,
                new InteractionHolder<MovementInteractions>
                {
                    new Interaction<MovementInteractions>(MovementInteractions.MoveTowards, Items, Characters),
                    new Interaction<MovementInteractions>(MovementInteractions.MoveAway, Items, Characters),
                    new Interaction<MovementInteractions>(MovementInteractions.MoveUp),
                    new Interaction<MovementInteractions>(MovementInteractions.MoveDown),
                    new Interaction<MovementInteractions>(MovementInteractions.StepOn, Items, GroundTargets) { ItemFilter = static it => !it.IsOccupier },
                    new Interaction<MovementInteractions>(MovementInteractions.StepOff, Items, GroundTargets) { ItemFilter = static it => !it.IsOccupier },
                    new Interaction<MovementInteractions>(MovementInteractions.StandingOn, Items, GroundTargets) { ItemFilter = static it => !it.IsOccupier && it.TypeId != TypeIds.Crystal },
                    new Interaction<MovementInteractions>(MovementInteractions.StandingStill),
                    new Interaction<MovementInteractions>(MovementInteractions.BeingCloseTo, Items, Characters, GroundTargets),
                    new Interaction<MovementInteractions>(MovementInteractions.Facing, Items, Characters),
                    new Interaction<MovementInteractions>(MovementInteractions.MoveFail),
                }
            },

            {
                IntrinsicCategories.Actions,
                new InteractionHolder<ActionInteractions>
                {
                    new Interaction<ActionInteractions>(ActionInteractions.Hold, Anything, Items, Nothing) { ItemFilter = static it => it.IsGrabbable },
                    new Interaction<ActionInteractions>(ActionInteractions.Pickup, Anything, Items) { ItemFilter = static it => it.IsGrabbable },
                    new Interaction<ActionInteractions>(ActionInteractions.Drop, Anything, Items) { ItemFilter = static it => it.IsGrabbable },
                    new Interaction<ActionInteractions>(ActionInteractions.Destroy, Anything, Items, Block) { ItemFilter = static it => it.IsDestructible },
                    new Interaction<ActionInteractions>(ActionInteractions.Talk),
                    new Interaction<ActionInteractions>(ActionInteractions.PickupFail),
                    new Interaction<ActionInteractions>(ActionInteractions.DropFail),
                    new Interaction<ActionInteractions>(ActionInteractions.UseFail),
                }
            },

            {
                IntrinsicCategories.State,
                new InteractionHolder<StateInteractions>
                {
                    new Interaction<StateInteractions>(StateInteractions.BecomeState, States),
                    new Interaction<StateInteractions>(StateInteractions.BeState, States),
                }
            },
        };

        /// <summary>
        /// Maps each id to its record for GetInfo and GetInteraction. Since initializers run in
        /// textual order, AllObjectInfos is already filled when this line runs; placed above the
        /// array, ToDictionary would receive null and throw ArgumentNullException. ObjectInfo is a
        /// reference type, as GetInfo can return null for it, so the map holds the same record
        /// objects as the array. It is built only once, though. Replacing an array element, or
        /// changing an entry's TypeId, after initialization leaves this map holding the old key and
        /// record.
        /// </summary>
        private static readonly Dictionary<TypeIds, ObjectInfo> InfosById = AllObjectInfos.ToDictionary(static it => it.TypeId);
        /// <summary>
        /// Maps each runtime class to its record for GetInfo(Type). Every entry, including the bare
        /// BounceResolution one, sets Type, which matters because ToDictionary throws on a null
        /// key. Lookups compare Type objects exactly, so a class derived from a listed one but not
        /// listed itself is not found. The red and blue paint brushes share one interaction enum,
        /// and the two paints share another, but each entry uses its own class, so none of them
        /// collide here.
        /// </summary>
        private static readonly Dictionary<Type, ObjectInfo> InfosByType = AllObjectInfos.ToDictionary(static it => it.Type);
        /// <summary>
        /// Maps a class straight to its id for ToTypeId, giving the same answer as the TypeId of
        /// the record in InfosByType without reading the record first. It is built from the same
        /// entries with the same keys as InfosByType, so the two maps always agree on which classes
        /// are listed. A class that InfosByType lacks is missing here too, and ToTypeId then throws
        /// rather than returning a default id.
        /// </summary>
        private static readonly Dictionary<Type, TypeIds> IdsByType = AllObjectInfos.ToDictionary(static it => it.Type, static it => it.TypeId);
        /// <summary>
        /// Reverse of IdsByType, used by ToType. Because both ids and classes are unique across
        /// entries, the two maps are exact inverses over the listed objects: IdsByType turns
        /// typeof(BallItem) into TypeIds.Ball, and this map turns TypeIds.Ball back into
        /// typeof(BallItem). Ids with no entry, such as None, are absent, which is why ToType
        /// returns null for them.
        /// </summary>
        private static readonly Dictionary<TypeIds, Type> TypesById = AllObjectInfos.ToDictionary(static it => it.TypeId, static it => it.Type);

        /// <summary>
        /// This is the non-nullable overload. C# lets an extension receiver convert only by
        /// identity, reference or boxing, so a plain TypeIds value cannot bind to the TypeIds?
        /// overload on its own. The explicit cast lifts the value and forwards it, so both
        /// overloads share one lookup path. The unmanaged and Enum constraints limit T to enum
        /// types such as BallInteractions. For example,
        /// TypeIds.Ball.GetInteraction(BallInteractions.Kick) finds the Ball record and asks its
        /// holder for Kick.
        /// </summary>
        public static Interaction GetInteraction<T>(this TypeIds typeId, T key) where T : unmanaged, Enum
            => ((TypeIds?)typeId).GetInteraction(key);

        /// <summary>
        /// Returns null when typeId is null or has no entry, since GetInfo then returns null and
        /// the null-conditional operator skips the rest of the chain. That operator guards only the
        /// record itself. For a record that is found, Interactions is read and Get is called
        /// directly, so the result for a key of another enum, or a key missing from the holder, is
        /// decided by Get. T is inferred from key, so the caller chooses the enum by the key it
        /// passes.
        /// </summary>
        public static Interaction GetInteraction<T>(this TypeIds? typeId, T key) where T : unmanaged, Enum
            => typeId.GetInfo()?.Interactions.Get(key);

        /// <summary>
        /// Lifts a plain TypeIds value to nullable for the same reason as the GetInteraction
        /// overload above. It then shares the nullable path, so an id with no entry, such as None,
        /// yields null rather than throwing.
        /// </summary>
        public static ObjectInfo GetInfo(this TypeIds typeId)
            => ((TypeIds?)typeId).GetInfo();

        /// <summary>
        /// The null test comes first because Value throws on a null TypeIds?. TryGetValue then
        /// turns an id missing from InfosById into null instead of a KeyNotFoundException. Callers
        /// therefore test the result for null instead of catching exceptions. For example,
        /// TypeIds.Salamander returns the record whose CreatesItems names Fire, and TypeIds.None
        /// returns null.
        /// </summary>
        public static ObjectInfo GetInfo(this TypeIds? typeId)
            => typeId != null && InfosById.TryGetValue(typeId.Value, out var info)
                ? info
                : null;

        /// <summary>
        /// Class-based lookup with the same null contract as the id overloads: a null type or an
        /// unlisted class gives null. The null test has to come before TryGetValue, which throws
        /// ArgumentNullException on a null key. For example, typeof(FireItem) returns the Fire
        /// record with ItemType Medium, while typeof(object) returns null.
        /// </summary>
        public static ObjectInfo GetInfo(this Type type)
            => type != null && InfosByType.TryGetValue(type, out var info)
                ? info
                : null;

        /// <summary>
        /// Unlike GetInfo(Type), this reports an unlisted class by throwing NotSupportedException
        /// rather than by returning null. A null type maps to TypeIds.None, which no entry uses, so
        /// ToType on that result gives null again and null round-trips to null. For example,
        /// typeof(DogItem) gives TypeIds.Dog, while typeof(string) throws with "String" at the end
        /// of the message.
        /// </summary>
        public static TypeIds ToTypeId(this Type type)
        {
            // Tested before the dictionary because TryGetValue throws ArgumentNullException on a
            // null key, and that exception would surface instead of the None result.
            if (type is null)
            {
                // None has no entry in AllObjectInfos, so passing this result to GetInfo,
                // GetInteraction or ToType gives null rather than a record or class.
                return TypeIds.None;
            }

            // The throw expression in the false branch means an unlisted class never yields a
            // default or guessed id. The message uses type.Name, which leaves out the namespace,
            // so two classes with the same short name in different namespaces produce the same
            // text.
            return IdsByType.TryGetValue(type, out var typeId)
                ? typeId
                : throw new NotSupportedException("Cannot use ToTypeId method on non-GridObject type: " + type.Name);
        }

        /// <summary>
        /// Inverse of ToTypeId for listed ids: TypeIds.Sprout gives typeof(SproutItem). Null, or an
        /// id with no entry such as None, gives null instead of throwing, unlike ToTypeId. Only a
        /// TypeIds? overload exists, and an extension receiver cannot take the implicit nullable
        /// conversion. A plain TypeIds value must therefore be cast to TypeIds? before calling this
        /// method, as the GetInfo and GetInteraction overloads do internally.
        /// </summary>
        public static Type ToType(this TypeIds? typeId)
            => typeId != null && TypesById.TryGetValue(typeId.Value, out var type)
                ? type
                : null;
    }
}
