/*
 * A fire that runs every turn. Its intent covers its own cell and the adjacent XZ cells. Executing
 * it advances a spread timer, updates intensity and sends OnBurn to everything sharing its cell,
 * and the fire destroys itself once intensity reaches zero. Spreading places new fires on adjacent
 * cells that hold a burnable item; intensity is held at the maximum while such an item shares the
 * fire's cell and otherwise drops by one per execution. Splashing puts the fire out, and slashing
 * is refused.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Items
{
    public class FireItem : Item
    {
        /// <summary>
        /// Spreading happens on the execution after the timer reaches this value, then the timer
        /// restarts at 0, so it occurs on every 31st execution.
        /// </summary>
        public const int SpreadInterval = 30;
        public const int MaximumIntensity = 2;

        /// <summary>
        /// Starts at 10, above MaximumIntensity. With no burnable item present the fire dies on its
        /// 10th execution; fuel resets it to 2, after which the fire lasts two more executions once
        /// the fuel is gone.
        /// </summary>
        [JsonProperty]
        public int Intensity = 10;

        [JsonProperty]
        public int SpreadTimer;

        protected override Intent AutonomousIntent()
        {
            // The adjacent cells are added to the intent so that UpdateSpread can read them back
            // from intent.Positions.
            var intent = Intent.GetIntent(this, Info.BasePriority + Constants.IntentPriority.Extreme2, Position);
            foreach (var direction in Numerics.Vector3Int.AdjacentDirectionsXZ)
                intent.Positions.Add(Position + direction);

            return intent;
        }

        public override void ExecuteIntent(Intent intent, List<GridObject> toRecalculate)
        {
            // Does nothing once the fire is off the grid or already destroyed.
            if (!IsOnGrid || IsDestroyed) return;

            // Intensity reads the burnable item before OnBurn is sent, so the fuel check sees the
            // cell as it was before this turn's burning.
            UpdateSpread(intent);
            UpdateIntensity();
            UpdateItemBurn();

            if (Intensity <= 0) Destroy();
        }

        public override void HandleConflict(IEnumerable<Intent> conflicts, Intent intent, List<GridObject> toRecalculate)
        {
            ExecuteIntent(intent, toRecalculate);
        }

        private void UpdateIntensity()
        {
            // Only items whose Info.CanBurn is true count as fuel.
            var item = Grid.GetObjectAt<Item>(Position, true, it => it.Info.CanBurn);
            if (item != null)
            {
                Intensity = MaximumIntensity;
            }
            else
            {
                Intensity--;
            }
        }

        private void UpdateSpread(Intent intent)
        {
            // Create fire items around
            if (SpreadTimer < SpreadInterval)
            {
                SpreadTimer++;
            }
            else
            {
                SpreadTimer = 0;
                foreach (var intentPosition in intent.Positions)
                {
                    // The fire's own cell is skipped; only neighbours are candidates for
                    // spreading.
                    if (intentPosition == Position)
                    {
                        continue;
                    }

                    var item = Grid.GetObjectAt<Item>(intentPosition, true, it => it.Info.CanBurn);
                    if (item == null)
                    {
                        continue;
                    }

                    // The placement result is not checked, so a failed placement simply produces
                    // no new fire.
                    Grid.PlaceOn(new FireItem(), intentPosition);
                }
            }
        }

        private void UpdateItemBurn()
        {
            using (var pooled = PooledList<GridObject>.Acquire())
            {
                Grid.GetObjectsAt(Position, pooled.List, true);
                foreach (var gridObject in pooled.List)
                {
                    // Notify burned blocks.
                    gridObject.OnBurn(this, null);
                }
            }
        }

        public override bool OnSplashed(GridObject source, Character causer)
        {
            Intensity = 0;

            // The position is saved before Destroy so the causer is told where the fire was.
            var prevPosition = Position;

            Destroy();

            causer.DestroyedObject(this, prevPosition);

            return true;
        }

        public override bool OnSlashed(GridObject source, Character causer)
        {
            // Returning false leaves the fire unchanged and reports that the slash did not affect
            // it.
            return false;
        }
    }
}
