/*
 * A bat held by a character that strikes whatever stands directly in front of the user.
 * GetUseIntentHeld builds an intent for the tile ahead and the tile beyond it. StartUsing then
 * smacks each object on the first tile, records the ones that accept the hit in HitObjects, and
 * stores where the user stood and faced. Reset clears that record, and a conflicting use still
 * swings after the competing sources are queued for recalculation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Items
{
    public class BatItem : Item
    {
        public const int StunDuration = 10;
        /// <summary>
        /// Stays null until StartUsing runs, then holds the user's position at the moment of the
        /// swing.
        /// </summary>
        public Vector3Int? UserPosition;
        public Vector3Int UserDirection;
        /// <summary>
        /// Objects that accepted a smack; StartUsing adds to it and only Reset empties it.
        /// </summary>
        public List<GridObject> HitObjects = new List<GridObject>();

        public override void Reset()
        {
            base.Reset();
            UserPosition = null;
            UserDirection = Vector3Int.Forward;
            HitObjects.Clear();
        }

        public override CharacterIntent GetUseIntentHeld(Character user)
        {
            // The target is one step in the facing direction; e.g. a user at (2,0,5) facing
            // (1,0,0) targets (3,0,5).
            var target = user.Direction + user.Position;
            var priority = Info.BasePriority + Constants.IntentPriority.High;
            var intent = Intent.GetCharacterIntent(user, priority, target);
            // The held-use target is read from the intent's first position before the farther tile
            // is appended, so it refers to the near tile, not the far one.
            intent.HeldItemUseTarget = intent.Positions[0];
            // Also adds the tile two steps ahead, e.g. (4,0,5) in the example above, although
            // StartUsing strikes only Positions[0].
            intent.Positions.Add(target + user.Direction);

            return intent;
        }

        public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate,
            out bool willContinueUsing)
        {
            base.StartUsing(user, intent, toRecalculate, out willContinueUsing);

            var position = intent.Positions[0];
            using (var pooled = PooledList<GridObject>.Acquire())
            {
                Grid.GetObjectsAt(position, pooled.List);

                foreach (var obj in pooled.List)
                {
                    // Objects that fail the Y-delta check with a tolerance of 1 are skipped; the
                    // check uses the bat's own Position, not the user's.
                    if (!MathHelpers.IsValidYDelta(obj.Position, Position, 1))
                    {
                        continue;
                    }

                    // OnSmack decides whether the object takes the hit; only objects that return
                    // true are recorded and reported.
                    var hit = obj.OnSmack(this, user);
                    if (!hit)
                    {
                        continue;
                    }

                    HitObjects.Add(obj);
                    user.HitWithBat(obj, position);
                    user.UsedItem(this, obj);
                }

                // The empty-swing notice fires only when no object was present at all; if objects
                // were there but none accepted the hit, UsedItem is not called.
                if (pooled.List.Count == 0)
                {
                    user.UsedItem(this, null);
                }

                UserPosition = user.Position;
                UserDirection = user.Direction;
            }
        }

        public override void HandleConflictUse(Character user, CharacterIntent intent, IEnumerable<Intent> conflicts,
            List<GridObject> toRecalculate, out bool willContinueUsing)
        {
            // Every conflicting intent's source is queued for recalculation, then the swing
            // proceeds as if it were uncontested.
            toRecalculate.AddRange(conflicts.Select(c => c.Source));
            StartUsing(user, intent, toRecalculate, out willContinueUsing);
        }
    }
}
