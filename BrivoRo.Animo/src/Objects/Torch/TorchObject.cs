/*
 * A grid object that keeps a reference to the fire overlapping it and counts as lit while it has
 * one. When a FireObject starts overlapping, the torch stores it and queues an OnLightTorchIntent
 * carrying that fire. When the stored fire stops overlapping, the torch clears it and queues an
 * OnExtinguishTorchIntent. A successful move drags the stored fire to the torch's new transform,
 * and Burn effects are refused.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Fire;

namespace BrivoRo.Animo.Objects.Torch
{
   public class TorchObject : GridObject
   {
      [JsonProperty]
      public FireObject Fire { get; private set; }

      /// <summary>
      /// A torch that is off the grid reports unlit even if Fire is still set.
      /// </summary>
      public bool IsLit => IsOnGrid && Fire != null;

      /// <summary>
      /// Observation is (1, 0) when lit and (0, 0) otherwise.
      /// </summary>
      public override (float Value1, float Value2) StateObservation => (IsLit ? 1 : 0, 0);

      public override bool OnEffect(Effects effect, GridObject source, List<Intent> outIntents)
      {
         if (effect == Effects.Burn)
         {
            // immune to burning
            return false;
         }

         return base.OnEffect(effect, source, outIntents);
      }

      public override bool TryMove(GridTransform target, List<Intent> outIntents, GroundMaterials? originGroundMaterial = null)
      {
         // Read before the base move, so the fire carried along is the one held beforehand even if
         // Fire changes during the move.
         var oldFire = Fire;
         var result = base.TryMove(target, outIntents, originGroundMaterial);

         // if this moves, and it has a fire, take it with
         if (result)
         {
            // The fire's move result is ignored, so the torch's move still counts as successful if
            // the fire cannot follow.
            oldFire?.TryMove(Transform, outIntents, originGroundMaterial);
         }

         return result;
      }

      public override void OnOverlapStarted(List<Intent> outIntents, GridObject overlappingObject)
      {
         base.OnOverlapStarted(outIntents, overlappingObject);

         // if it's fire, then mark it as such
         if (overlappingObject is FireObject fire)
         {
            // A torch holds at most one fire; a second overlapping fire throws.
            if (Fire != null)
            {
               throw new Exception("Second fire was placed on torch");
            }
            else if (Fire != fire)
            {
               Fire = fire;

               var intent = LeaseIntent<OnLightTorchIntent>();
               intent.Fire = fire;
               outIntents.Add(intent);
            }
         }
      }

      public override void OnOverlapEnded(List<Intent> outIntents, GridObject overlappingObject)
      {
         base.OnOverlapEnded(outIntents, overlappingObject);

         // if it's fire, then mark it as such
         if (overlappingObject is FireObject fire)
         {
            // A fire ending its overlap while none is stored throws.
            if (Fire == null)
            {
               throw new Exception("Fire was not set");
            }
            else if (Fire == fire)
            {
               // Only the stored fire clears the torch; a different fire ending its overlap
               // changes nothing and queues no intent.
               Fire = null;

               var intent = LeaseIntent<OnExtinguishTorchIntent>();
               outIntents.Add(intent);
            }
         }
      }
   }
}
