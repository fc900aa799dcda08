/*
 * An intent with priority -4 that reports only the source's cell as affected and does nothing when
 * executed.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.SnowPal
{
   public class OnSnowPalHurtIntent : Intent
   {
      public override float Priority => -4f;

      protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
       => outAffectedCells.Add(Source.Cell);

      protected override void OnExecute(List<Intent> outChildIntents)
      {

      }
   }

}
