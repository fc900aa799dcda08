/*
 * Base class for paint brush objects, plus the intent they issue when used while held. Using a
 * held brush leases a PaintIntent. That intent reports the front cell and the user's cell as
 * affected, and on execution tries to place the brush's paint type on the surface ahead. It
 * records the outcome in CreatedPaint, FailedDueToExistingSameColorPaint and ObjectsOnPaintedCell,
 * and the reward classes read these afterwards.
 */
#nullable enable
using System.Collections.Generic;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Paint;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.PaintBrush
{
    public abstract class PaintBrushObject : HoldableObject
    {
        public bool DidCreatePaint;

        public abstract TypeIds GetPaintTypeId();

        public override UseIntent GetUseIntentHeld(Actor user)
            => LeaseIntent<PaintIntent>(user);
    }

    public class PaintIntent : HeldUseIntent
    {
        public new PaintBrushObject Source => (PaintBrushObject) base.Source;
        public override float Priority => 3.5f;
        /// <summary>
        /// Counts as success when paint was placed and also when the cell already held this brush's
        /// colour. Every other early exit in OnHeldUseExecute leaves both unset and so reads as a
        /// failure.
        /// </summary>
        public override bool DidSucceed => CreatedPaint != null || FailedDueToExistingSameColorPaint;
        public PaintObject? CreatedPaint { get; private set; }
        public readonly List<GridObject> ObjectsOnPaintedCell = new List<GridObject>();
        public bool FailedDueToExistingSameColorPaint;
        public override GridObject? UseTarget => ObjectsOnPaintedCell.FirstByOrDefault(it => it.Info.UsePriority);

        /// <summary>
        /// Clears the per-use results so that a recycled instance does not report the paint or
        /// objects of an earlier use.
        /// </summary>
        protected override void OnRecycle()
        {
            base.OnRecycle();

            CreatedPaint = null;
            ObjectsOnPaintedCell.Clear();
            FailedDueToExistingSameColorPaint = false;
        }

        // We affect either the cell ahead of us, or where we are.
        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(User.Transform.FrontCell);
            outAffectedCells.Add(User.Cell);
        }

        protected override void OnHeldUseExecute(List<Intent> outChildIntents)
        {
            var aheadOfUser = GridUtils.ToSurface(User.Transform.FrontCell, Grid);
            // Stops with the intent failed when the surface ahead does not pass the IsValidYDelta
            // check, with a step of 1, against the user's position.
            if (!MathHelpers.IsValidYDelta(aheadOfUser, User.Position, 1))
                return;

            var ourPaint = Source.GetPaintTypeId();
            if (!Grid.CanPlace(ourPaint, aheadOfUser.XZ)) return;

            var paint = Grid.GetObjectAt<PaintObject>(User.Transform.FrontCell);
            // Only paint of this brush's own type stops here; paint of the other colour falls
            // through to the placement below.
            if (paint != null && paint.TypeId == ourPaint)
            {
                // Failure based on painting on top of existing cell
                FailedDueToExistingSameColorPaint = true;
                return;
            }

            using (var cellObjects = Grid.GetObjectsAt(User.Transform.FrontCell).GetPooledCopy())
            {
                foreach (var cp in cellObjects.List)
                {
                    // Objects that fail the one-unit height check against the user are not
                    // recorded as being on the painted cell.
                    if (!MathHelpers.IsValidYDelta(User.Position, cp.Position, 1))
                        continue;

                    ObjectsOnPaintedCell.Add(cp);
                }

                CreatedPaint = (PaintObject) ObjectRegistry.GetInfo(Source.GetPaintTypeId()).CreateObject();
                var success = CreatedPaint.TryAddToGrid(Grid,
                    aheadOfUser.XZ,
                    isDirectlyExecutedIntent: true,
                    outChildIntents: outChildIntents);
                if (success) return;

                // Clean up bad CreatedPaint
                CreatedPaint = null;
                // Resetting here makes DidSucceed read false, so rewards see no objects from a
                // placement the grid rejected.
                ObjectsOnPaintedCell.Clear();
            }
        }
    }
}
