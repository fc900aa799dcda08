/*
 * Describes a group of grid objects as a fixed list of boolean properties. The delegate given to
 * the constructor fills _items on every Prepare. Each inner OrBoolObservation is handed Count and
 * one predicate that tests _items at an index. The held variant has 13 properties and the other
 * adds five more, for 18, and their order sets where each value lands in the buffer.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Observations.Primitives;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Observations
{
    class ItemObservation : CompositeObservation
    {
        private readonly Action<Character, List<GridObject>> _itemGetter;
        private readonly List<AffinityData> _affinitySlots;

        public override Observation[] InnerObservations { get; }

        /// <summary>
        /// Uses the delegate's method name as the label, for example HeldItem or ItemAtCell.
        /// </summary>
        public ItemObservation(Observation parent, bool isHeld, Action<Character, List<GridObject>> itemGetter, List<AffinityData> affinitySlots)
            : this(parent, isHeld, itemGetter.Method.Name, itemGetter, affinitySlots) { }
        public ItemObservation(Observation parent, bool isHeld, string label, Action<Character, List<GridObject>> itemGetter, List<AffinityData> affinitySlots)
            : base(parent, label)
        {
            _itemGetter = itemGetter;
            _affinitySlots = affinitySlots;

            // The pooled list is released at the end of the using block, so the observations are
            // copied into an array before it ends.
            using (var innerObservations = PooledList<Observation>.Acquire())
            {
                innerObservations.List.Add(new OrBoolObservation(this, Count, HasAffinity));
                innerObservations.List.Add(new OrBoolObservation(this, Count, CanBeDestroyed));
                innerObservations.List.Add(new OrBoolObservation(this, Count, CanUseOnGrid));
                innerObservations.List.Add(new OrBoolObservation(this, Count, MakesStuff));
                innerObservations.List.Add(new OrBoolObservation(this, Count, DroppedWhenUsed));
                innerObservations.List.Add(new OrBoolObservation(this, Count, TreeLike));
                innerObservations.List.Add(new OrBoolObservation(this, Count, FlowerLike));
                innerObservations.List.Add(new OrBoolObservation(this, Count, MovesStuff));
                innerObservations.List.Add(new OrBoolObservation(this, Count, DoesDamage));
                innerObservations.List.Add(new OrBoolObservation(this, Count, MakesFire));
                // The holdable, NPC, character, collectible and fire flags are added only when
                // isHeld is false. This moves the last three properties from positions 10 to 12 up
                // to 15 to 17.
                if (!isHeld)
                {
                    innerObservations.List.Add(new OrBoolObservation(this, Count, IsHoldable));
                    innerObservations.List.Add(new OrBoolObservation(this, Count, IsNPC));
                    innerObservations.List.Add(new OrBoolObservation(this, Count, IsCharacter));
                    innerObservations.List.Add(new OrBoolObservation(this, Count, IsCollectible));
                    innerObservations.List.Add(new OrBoolObservation(this, Count, IsFire));
                }
                innerObservations.List.Add(new OrBoolObservation(this, Count, IsPaintColourRed));
                innerObservations.List.Add(new OrBoolObservation(this, Count, IsPaint));
                innerObservations.List.Add(new OrBoolObservation(this, Count, IsFood));
                InnerObservations = innerObservations.List.ToArray();
            }
        }

        /// <summary>
        /// Refilled by Prepare before each perception. The predicates below index into it, so they
        /// only give meaningful results for indexes below Count once Prepare has run.
        /// </summary>
        private readonly List<GridObject> _items = new List<GridObject>();

        public bool HasAffinity(int i) => HasAffinityFor(_affinitySlots, _items[i]);
        /// <summary>
        /// Fire is excluded here even when its info marks it as destructible.
        /// </summary>
        public bool CanBeDestroyed(int i) => _items[i].Info.IsDestructible && !IsFire(i);
        public bool IsHoldable(int i) => _items[i].Info.IsGrabbable;
        public bool DroppedWhenUsed(int i) => _items[i].Info.IsDroppedWhenUsed; //Shovel, BlockMaker, etc 
        public bool CanUseOnGrid(int i) => _items[i].Info.IsUsableOnGrid; //Mushroom, PlantedSeed, Shovel
        /// <summary>
        /// True for any item with at least one entry in CreatesItems, and also for any
        /// BlockMakerItem instance whatever its CreatesItems holds.
        /// </summary>
        public bool MakesStuff(int i) => (_items[i].Info.CreatesItems.Length > 0) || _items[i] is BlockMakerItem; //AppleTree, Clover, Factory, ReverseFactory
        /// <summary> Is it a type of NPC (non-player-character)? </summary>
        public bool IsNPC(int i) => _items[i].Info.ItemType == ItemTypes.NPC;
        /// <summary> Is this similar to a tree? </summary>
        public bool TreeLike(int i) => _items[i].TypeId == TypeIds.Apple ||
                                     _items[i].TypeId == TypeIds.AppleTree ||
                                     _items[i].TypeId == TypeIds.Sprout ||
                                     _items[i].TypeId == TypeIds.Tree;
        /// <summary> Is this similar to a flower? </summary>
        public bool FlowerLike(int i) => _items[i].TypeId == TypeIds.FlowerSeed ||
                                       _items[i].TypeId == TypeIds.PlantedFlowerSeed ||
                                       _items[i].TypeId == TypeIds.Flower ||
                                       _items[i].TypeId == TypeIds.Sprout ||
                                       _items[i].TypeId == TypeIds.WiltedFlower;
        /// <summary>
        /// True when Fire is among the types the item creates, or when the item itself is a Flute
        /// or a Torch.
        /// </summary>
        public bool MakesFire(int i) => (Array.IndexOf(_items[i].Info.CreatesItems, TypeIds.Fire) >= 0 || _items[i].TypeId == TypeIds.Flute) || _items[i].TypeId == TypeIds.Torch;//Planted FlowerSeed, Torch, Flute
        public bool MovesStuff(int i) => _items[i].TypeId == TypeIds.BlockMaker ||
                                      _items[i].TypeId == TypeIds.Bat ||
                                      _items[i].TypeId == TypeIds.Shovel;
        public bool DoesDamage(int i) => _items[i].TypeId == TypeIds.Bat ||
                                         _items[i].TypeId == TypeIds.SmallSnowball ||
                                         _items[i].TypeId == TypeIds.Axe ||
                                         _items[i].TypeId == TypeIds.FireGun;
        public bool IsCharacter(int i) => _items[i].TypeId == TypeIds.Character || _items[i].TypeId == TypeIds.FakeAgent;
        public bool IsCollectible(int i) => _items[i].TypeId == TypeIds.Crystal;
        public bool IsFire(int i) => _items[i].TypeId == TypeIds.Fire;
        public bool IsPaint(int i) => _items[i] is PaintItem;
        public bool IsPaintColourRed(int i) => _items[i].TypeId == TypeIds.PaintRed || _items[i].TypeId == TypeIds.PaintBrushRed;
        /// <summary>
        /// Categories overlap, so one item can set several flags. An Apple is both food and
        /// tree-like, a FlowerSeed is food and flower-like, a Sprout is tree-like and flower-like,
        /// and a Bat both moves stuff and does damage.
        /// </summary>
        public bool IsFood(int i) => _items[i].TypeId == TypeIds.Apple || _items[i].TypeId == TypeIds.FlowerSeed;

        public override void Prepare(Character character)
        {
            // Cleared first because the getter only appends; without this, items from the previous
            // perception would remain.
            _items.Clear();
            _itemGetter.Invoke(character, _items);
        }

        /// <summary>
        /// Returns true at the first slot that matches. An Item slot matches on TypeId, a Character
        /// slot needs the object to be a Character with the same CharacterId, and None or any other
        /// kind is skipped. A null list, a null item or an empty list gives false.
        /// </summary>
        public static bool HasAffinityFor(List<AffinityData> affinitySlots, GridObject item)
        {
            if (affinitySlots == null) return false;
            if (item == null) return false;
            foreach (AffinityData affinitySlot in affinitySlots)
            {
                switch (affinitySlot.AffinityType)
                {
                    case AffinityType.Item:
                        if (item.TypeId != affinitySlot.ItemType) continue;
                        break;
                    case AffinityType.Character:
                        var character = item as Character;
                        if (character == null || character.CharacterId != affinitySlot.CharacterId) continue;
                        break;
                    default:
                        continue;
                }

                return true;
            }
            return false;
        }
        /// <summary>
        /// The item count each OrBoolObservation is given, read after Prepare has filled _items.
        /// </summary>
        private int Count() => _items.Count;
    }
}
