using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects
{
    /// <summary>
    /// Base for grid items that can be held, used, slashed and burned; while held, the item is off
    /// the grid and follows its holder.
    /// </summary>
    public abstract class Item : GridObject, IItem
    {
        /// <summary>
        /// Rises by one per burn and falls by one per reset while not on fire, never below zero.
        /// </summary>
        [JsonProperty]
        public int BurnAmount { get; private set; }

        [JsonProperty]
        [Reference]
        public Character BeingUsedBy { get; protected set; }

        [JsonProperty]
        [Reference]
        public GridObject Holder { get; protected set; }

        /// <summary>
        /// These three fields are per-turn state, cleared again in Reset.
        /// </summary>
        public bool DidStopUsing { get; set; }
        public Vector3Int? PushedPosition { get; set; }
        public Character WasUsedBy { get; protected set; }

        /// <inheritdoc cref="GridObject.Transform"/>
        public override GridTransform Transform
        {
            get
            {
                // An off-grid item with no holder keeps its own transform; a held item reports the
                // holder's, so its position tracks whoever carries it.
                if (IsOnGrid || Holder == null)
                {
                    return base.Transform;
                }
                return Holder.Transform;
            }
        }

        /// <inheritdoc cref="GridObject.CanBeOnGrid"/>
        public override bool CanBeOnGrid => true;

        /// <summary>
        /// Whether this item is on fire.
        /// </summary>
        public virtual bool IsOnFire
        {
            get
            {
                // Needs both a burnable item (or a fire item itself) and a fire item in the same
                // cell, so a held item is never on fire.
                return IsOnGrid && (Info.CanBurn || this is FireItem) && Grid.GetObjectAt<FireItem>(Position, true, null) != null;
            }
        }

        /// <summary>
        /// Whether this item was used.
        /// </summary>
        public bool WasUsed => WasUsedBy != null;

        public bool IsBeingUsed => BeingUsedBy != null;

        /// <summary>
        /// Whether this item is being stood upon by an agent.
        /// </summary>
        public bool IsStoodUpon
        {
            get
            {
                // A held item is off the grid, so nothing can stand on it.
                if (!IsOnGrid || IsBeingHeld)
                {
                    return false;
                }

                GridObject agent = Grid.GetObjectAt(Position, false, it => it is IAgent);
                // The agent search can return this item itself if it is an agent, which must not
                // count as standing on it.
                return agent != null && agent != this;
            }
        }
        public bool IsBeingHeld => Holder != null;

        /// <summary>
        /// Base reset is not called here; this clears only the item's own per-turn state.
        /// </summary>
        public override void Reset()
        {
            // Burn damage cools by one each turn the item is not burning, so burns accumulate only
            // across consecutive fires.
            if (!IsOnFire)
            {
                BurnAmount = Math.Max(0, BurnAmount - 1);
            }

            PushedPosition = null;
            WasUsedBy = null;
            DidStopUsing = false;
        }

        /// <summary>
        /// Starts using this item.
        /// </summary>
        /// <param name="user">Agent to use the item.</param>
        /// <param name="intent">Intent to use the item.</param>
        /// <param name="toRecalculate">List of objects to recalculate (added to).</param>
        /// <param name="willContinueUsing">Whether to continue using the item.</param>
        public virtual void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
        {
            // The default use is a one-shot: it records the user for this turn and never keeps the
            // item in use.
            WasUsedBy = user;
            BeingUsedBy = null;
            willContinueUsing = false;
        }

        /// <summary>
        /// Handles another intent which is using this item. (Only called if one of this item's use intents had been chosen.)
        /// </summary>
        /// <param name="user">Agent who is using the item.</param>
        /// <param name="intent">Intent to use the item.</param>
        /// <param name="conflicts">The item use intents which had been chosen.</param>
        /// <param name="toRecalculate">List of objects to recalculate (added to).</param>
        /// <param name="willContinueUsing">Whether to continue using the item.</param>
        public virtual void HandleConflictUse(Character user, CharacterIntent intent, IEnumerable<Intent> conflicts, List<GridObject> toRecalculate, out bool willContinueUsing)
        {
            willContinueUsing = false;
        }

        /// <summary>
        /// Gets whether this item can move while being used.
        /// </summary>
        /// <param name="positionOffset">The position's offset from the user.</param>
        /// <param name="positionTarget">The user's target position.</param>
        /// <returns>Whether this item can move to the position.</returns>
        public virtual bool CanMoveWhileUsing(Vector3Int positionOffset, Vector3Int positionTarget)
        {
            return false;
        }

        /// <summary>
        /// Gets whether this item can turn while being used.
        /// </summary>
        /// <param name="rotationOffset">The direction's offset from the user.</param>
        /// <param name="rotationTarget">The user's target direction.</param>
        /// <returns>Whether this item can rotate to the direction.</returns>
        public virtual bool CanTurnWhileUsing(Vector3Int rotationOffset, Vector3Int rotationTarget)
        {
            return false;
        }

        /// <summary>
        /// Called when this item is moved while being used.
        /// </summary>
        /// <param name="position">The user's new position.</param>
        public virtual void OnMoveWhileUsing(Vector3Int position)
        { }

        /// <summary>
        /// Called when this item is turned while being used.
        /// </summary>
        /// <param name="direction">The user's new direction.</param>
        public virtual void OnTurnWhileUsing(Vector3Int direction)
        { }

        /// <summary>
        /// Called when this item continues to be used.
        /// </summary>
        /// <param name="toRecalculate">List of objects to recalculate (added to).</param>
        public virtual void ContinueUsing(List<GridObject> toRecalculate)
        { }

        /// <summary>
        /// Tries to stop using this item.
        /// </summary>
        /// <param name="willForce">Whether to force stopping.</param>
        /// <returns>Whether the item stopped being used. (Returns false if item wasn't being used.)</returns>
        public virtual bool TryStopUsing(bool willForce)
        {
            // Returns false when not in use, so DidStopUsing is set only on a real stop.
            if (BeingUsedBy == null)
            {
                return false;
            }

            BeingUsedBy = null;
            DidStopUsing = true;
            return true;
        }

        /// <summary>
        /// Gets the intent for using this item while it's held.
        /// </summary>
        /// <param name="user">Agent using this item.</param>
        /// <returns>Intent for using this item.</returns>
        public virtual CharacterIntent GetUseIntentHeld(Character user)
        {
            return null;
        }

        /// <summary>
        /// Gets the intent for using this item while it's on the grid and an agent is adjacent to it.
        /// </summary>
        /// <param name="user">Agent using this item.</param>
        /// <returns>Intent for using this item.</returns>
        public virtual CharacterIntent GetUseIntentGrid(Character user)
        {
            return null;
        }

        /// <inheritdoc cref="GridObject.Destroy()"/>
        public override void Destroy()
        {
            base.Destroy();
            // The holder check on HeldItem avoids releasing some other item the agent has picked
            // up since.
            if (Holder is IAgent agent && agent.HeldItem == this)
            {
                // The false argument asks the agent for a release that does not place the item
                // back onto the grid.
                agent.ReleaseItem(false);
            }
        }

        /// <inheritdoc cref="GridObject.CalculateIntent()"/>
        public override Intent CalculateIntent()
        {
            return AutonomousIntent();
        }

        /// <inheritdoc cref="GridObject.HandleConflict(IEnumerable{Intent}, Intent, List{GridObject})"/>
        public override void HandleConflict(IEnumerable<Intent> conflicts, Intent intent, List<GridObject> toRecalculate)
        {
        }

        /// <inheritdoc cref="GridObject.ExecuteIntent(Intent, List{GridObject})"/>
        public override void ExecuteIntent(Intent intent, List<GridObject> toRecalculate)
        {
        }

        /// <summary>
        /// Gets this item's independent intent.
        /// </summary>
        /// <returns>Intent.</returns>
        protected virtual Intent AutonomousIntent()
        {
            /* Do nothing */
            return null;
        }

        protected virtual bool TryHold(IAgent newHolder)
        {
            // Non-grabbable items are refused before any grid change, so a failed hold leaves the
            // item where it was.
            if (!Info.IsGrabbable)
                return false;
            // The item leaves the grid before the holder is set, so Transform then resolves to the
            // holder.
            Grid.PlaceOff(this);
            Holder = (GridObject)newHolder;
            return true;
        }
        /// <inheritdoc cref="TryHold(IAgent)"/>
        bool IItem.TryHold(IAgent newHolder)
        {
            return TryHold(newHolder);
        }

        protected virtual bool TryRelease(bool placeOff)
        {
            if (Holder == null)
                return false;

            // The holder's position is read before any change, as the drop point.
            Vector3Int position = Holder.Position;
            // A destroyed item only drops its holder link and is never placed back.
            if (IsDestroyed)
            {
                Holder = null;
                return true;
            }
            if (placeOff)
            {
                Holder = null;
                Grid.PlaceOff(this);
                return true;
            }
            // Tries the holder's own cell first, then each horizontal neighbour in turn; the first
            // cell that accepts the item wins.
            bool success = Grid.PlaceOn(this, position, false) != PlacementResults.NotPlaced;
            if (!success)
            {
                foreach (Vector3Int offset in Vector3Int.AdjacentDirectionsXZ)
                {
                    Vector3Int target = offset + position;
                    success = Grid.PlaceOn(this, target, false) != PlacementResults.NotPlaced;
                    if (success)
                    {
                        break;
                    }
                }
            }
            // On failure the holder is kept, so the item stays held rather than lost.
            if (success)
                Holder = null;
            return success;
        }
        /// <inheritdoc cref="TryRelease(bool)"/>
        bool IItem.TryRelease(bool placeOff)
        {
            return TryRelease(placeOff);
        }

        /// <inheritdoc cref="GridObject.OnSlashed(GridObject, Character)"/>
        public override bool OnSlashed(GridObject source, Character causer)
        {
            // Items that are held or off the grid cannot be slashed.
            if (!IsOnGrid)
            {
                return false;
            }

            if (Info.IsDestructible)
            {
                // Position is captured before Destroy, which may clear it, so the causer is told
                // where the object was.
                Vector3Int position = Position;
                Destroy();
                causer?.DestroyedObject(this, position);
                return true;
            }

            return false;
        }

        /// <inheritdoc cref="GridObject.OnBurn(GridObject, Character)"/>
        public override bool OnBurn(GridObject source, Character causer)
        {
            if (!Info.CanBurn)
            {
                return false;
            }

            // Burning a burnable item always succeeds; it is destroyed once BurnAmount reaches
            // Info.MaximumBurnAmount, for example on the third burn when the maximum is 3.
            if (++BurnAmount >= Info.MaximumBurnAmount)
            {
                Destroy();
            }

            return true;
        }
    }
}
