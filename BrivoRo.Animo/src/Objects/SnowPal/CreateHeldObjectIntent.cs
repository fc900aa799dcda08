/*
 * An intent that makes a new object of the type in TypeId and has the source actor grab it.
 * Validation rejects None and any type the registry does not mark as grabbable. Execution builds
 * the object from the registry info and passes it to Source.Grab, which may add child intents.
 * Recycling clears TypeId so a pooled instance keeps no old type.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.SnowPal
{
    public class CreateHeldObjectIntent : Intent
    {
        public override float Priority => 400f;

        public TypeIds TypeId;

        /// <summary>
        /// Source is read as an Actor; the cast throws if the base Source is any other object.
        /// </summary>
        public new Actor Source => (Actor)base.Source;

        protected override void OnValidate()
        {
            base.OnValidate();

            if (TypeId == TypeIds.None) throw new Exception("Attempting to create `none` held object");
            if (!Config.ObjectRegistry.GetInfo(TypeId).IsGrabbable) throw new Exception("Attempting to create `non-holdable` held object");
        }

        protected override void OnRecycle()
        {
            base.OnRecycle();

            // None is the value OnValidate rejects, so a recycled intent must get TypeId set again
            // before it validates.
            TypeId = TypeIds.None;
        }

        /// <summary>
        /// Only the grabbing actor's own cell is reported as affected.
        /// </summary>
        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
          => outAffectedCells.Add(Source.Cell);

        protected override void OnExecute(List<Intent> outChildIntents)
        {
            var obj = (HoldableObject)Config.ObjectRegistry.GetInfo(TypeId).CreateObject();
            if (obj == null) throw new Exception("Holdable object is misconfigured");

            Source.Grab(obj, outChildIntents);
        }
    }
}
