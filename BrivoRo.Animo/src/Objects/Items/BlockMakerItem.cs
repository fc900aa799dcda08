/*
 * Lets a held item raise a block in front of the user. GetUseIntentHeld targets the tile one step
 * ahead. StartUsing rejects targets outside the grid or more than two levels above the user, adds
 * a block at the floor (or zero height) under the target, and reports each object that was at the
 * target, plus any change in the State of a character standing there. The position above the new
 * block is stored in CreatedBlock, which Reset clears.
 */
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Items
{
    public class BlockMakerItem : Item
    {
        /// <summary>
        /// The cell one level above the last block added, or null before any block has been added.
        /// </summary>
        public Vector3Int? CreatedBlock;

        public override void Reset()
        {
            base.Reset();
            CreatedBlock = null;
        }

        public override CharacterIntent GetUseIntentHeld(Character user)
        {
            var target = user.Direction + user.Position;
            var priority = Constants.IntentPriority.Normal + Info.BasePriority;
            var intent = Intent.GetCharacterIntent(user, priority, target);
            intent.HeldItemUseTarget = target;
            return intent;
        }

        public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate,
            out bool willContinueUsing)
        {
            base.StartUsing(user, intent, toRecalculate, out willContinueUsing);

            var position = intent.Positions[0];

            // Do not create blocks if the position is outside of the grid, or if the position is too high.
            if (!Grid.IsInRange(position) || position.Y - user.Position.Y > 2)
            {
                // Failure is reported to the user and nothing else changes; e.g. a user at Y=1
                // with a target at Y=4 (difference 3) ends here, while a target at Y=3 continues.
                user.CreateBlockFailed();
                return;
            }

            // The material, the character and its State are captured before the block is added so
            // they can be compared afterwards.
            var originalMaterial = Grid.GetGroundMaterialAt(position);
            var initialCharacter = Grid.GetObjectAt<Character>(position);
            var originalState = initialCharacter?.State;

            using (var pooledObjects = PooledList<GridObject>.Acquire())
            {
                // Objects are gathered at the target position, which can differ from the floor
                // position where the block is added.
                Grid.GetObjectsAt(position, pooledObjects.List);

                Vector3Int floorOrZeroPosition = Grid.GetFloorOrZeroHeightPosition(position);

                if (Grid.AddBlockAt(floorOrZeroPosition))
                {
                    user.CreatedBlock(floorOrZeroPosition, originalMaterial);
                    // After Y += 1 the position is the cell on top of the new block, e.g. a floor
                    // at (3,0,5) becomes (3,1,5); all later reports and CreatedBlock use this
                    // raised position.
                    floorOrZeroPosition.Y += 1;

                    foreach (var obj in pooledObjects.List)
                    {
                        user.UsedItem(this, obj, floorOrZeroPosition);
                        // Each object is checked after the block is added and UsedItem has been
                        // called, so any object already destroyed by then is also reported through
                        // DestroyedObject.
                        if (obj.IsDestroyed)
                        {
                            user.DestroyedObject(obj, floorOrZeroPosition);
                        }
                    }

                    // With no objects at the target, the use is reported against the raised
                    // position instead, with true as the last argument.
                    if (pooledObjects.List.Count < 1)
                    {
                        user.UsedItem(this, floorOrZeroPosition, true);
                    }

                    CreatedBlock = floorOrZeroPosition;

                    // A state change is reported only if a character stood at the target
                    // beforehand and its State now differs from the captured one.
                    if (initialCharacter != null && initialCharacter.State != originalState)
                    {
                        user.CausedStateChange(initialCharacter);
                    }
                }
                else
                {
                    // AddBlockAt returned false, so failure is reported and CreatedBlock keeps its
                    // previous value.
                    user.CreateBlockFailed();
                }
            }
        }
    }
}
