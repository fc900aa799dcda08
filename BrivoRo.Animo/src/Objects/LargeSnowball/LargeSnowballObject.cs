/*
 * Runtime behaviour of several grid objects. A large snowball is pushed by whoever uses it, and
 * two snowballs moving into the same cell merge into a SnowPal. The indestructible prop refuses
 * floor-height changes that carry no height, and the flute adds nothing to GridObject. A flower
 * counts steps down toward wilting, resets on splash, and while held turns a use into making a
 * seed, giving a gift or tapping another character.
 */
#nullable enable
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.SnowPal;

namespace BrivoRo.Animo.Objects.LargeSnowball {
    public class LargeSnowballObject : GridObject {
        /// <summary>
        /// Using the snowball on the grid leases a LargeSnowballPushIntent on behalf of the user.
        /// </summary>
        protected override UseIntent OnGridUse(CharacterObject user) => LeaseIntent<LargeSnowballPushIntent>(user);
        /// <summary>
        /// If the target cell already holds another large snowball, both balls are destroyed and a
        /// SnowPal is placed at the other ball's cell. The method returns true even though this
        /// ball never moves there.
        /// </summary>
        public override bool TryMove(GridTransform target, List<Intent> outIntents, BrivoRo.Animo.Constants.GroundMaterials? originGroundMaterial = null) {
            GridObject objectAt = base.Grid.GetObjectAt(target.Cell, BrivoRo.Animo.Constants.TypeIds.LargeSnowball);
            if (objectAt == null || objectAt == this) {
                return base.TryMove(target, outIntents, originGroundMaterial);
            }
            objectAt.Destroy(outIntents);
            BrivoRo.Animo.Numerics.Vec2Int cell = objectAt.Transform.Cell;
            // Saves the grid before this ball's own Destroy call, and the SnowPal is added to this
            // saved grid.
            VoxelGrid voxelGrid = base.Grid;
            Destroy(outIntents);
            SnowPalObject snowPalObject = new SnowPalObject();
            snowPalObject.WasCreatedBySnowballsThisTurn = true;
            // placeNextToIfOccupied lets the SnowPal go to a neighbouring cell when the merge cell
            // is taken.
            snowPalObject.TryAddToGrid(voxelGrid, cell, placeNextToIfOccupied: true, outIntents);
            return true;
        }
    }
    public class LargeSnowballPushIntent : UseIntent {
        public override float Priority => 7.25f;
        /// <summary>
        /// Reads PushIntent with the null-forgiving operator, so it is only meaningful after
        /// OnExecute has set the child intent. After OnRecycle the property is null again.
        /// </summary>
        public override bool DidSucceed => PushIntent!.Result == BrivoRo.Animo.Intents.PushIntent.Results.Push;
        public BrivoRo.Animo.Intents.PushIntent? PushIntent { get; private set; }
        protected override void OnRecycle() {
            base.OnRecycle();
            // Clears the child so a pooled intent that is reused does not report an earlier push.
            PushIntent = null;
        }
        protected override void OnCalculateAffectedCells(List<BrivoRo.Animo.Numerics.Vec2Int> outAffectedCells) {
            // Marks the user's cell and the snowball's cell as affected.
            outAffectedCells.Add(User.Cell);
            outAffectedCells.Add(Source.Cell);
        }
        protected override void OnExecute(List<Intent> outChildIntents) {
            PushIntent = Intent.LeaseFromPool<BrivoRo.Animo.Intents.PushIntent>(Grid, Source);
            // The push runs from the user toward the ball. For example, a user at (2,3) and a ball
            // at (3,3) give a difference of (1,0) before ToUnitDirection.
            PushIntent.PushDirection = (Source.Cell - User.Cell).ToUnitDirection();
            outChildIntents.Add(PushIntent);
        }
    }
}
namespace BrivoRo.Animo.Objects.IndestructibleProp {
    public class IndestructiblePropObject : GridObject {
        /// <summary>
        /// A null height keeps the current position and refuses the change. A real height is judged
        /// by the base rule.
        /// </summary>
        public override bool CanChangeFloorHeight(BrivoRo.Animo.Numerics.Vec2Int cellPosition, int? newFloorHeight, out BrivoRo.Animo.Numerics.Vec3Int newPosition) {
            if (!newFloorHeight.HasValue) {
                newPosition = base.Position;
                return false;
            }
            return base.CanChangeFloorHeight(cellPosition, newFloorHeight, out newPosition);
        }
    }
}
namespace BrivoRo.Animo.Objects.Flute {
    public class FluteObject : GridObject {
    }
}
namespace BrivoRo.Animo.Objects.Flower {
    public class FlowerObject : HoldableObject {
        public const int MaxWiltDelay = 50;
        [JsonProperty]
        public int StepsBeforeFlowerWilts = 50;
        /// <summary>
        /// The countdown is scaled to 0..1. For example, 25 steps gives 0.5, a negative count after
        /// wilting clamps to 0, and a count above 50 clamps to 1.
        /// </summary>
        public float NormalizedWiltDelay => BrivoRo.Animo.Tools.MathHelpers.Clamp((float)StepsBeforeFlowerWilts / 50f, 0f, 1f);
        /// <summary>
        /// The observation pairs 1 or 0 for whether the flower is held with the normalized wilt
        /// delay.
        /// </summary>
        public override (float, float) StateObservation => (base.IsBeingHeld ? 1 : 0, NormalizedWiltDelay);
        /// <summary>
        /// No main intent while steps remain. Once the count reaches 0 or less, each call leases a
        /// fresh wilt intent.
        /// </summary>
        protected override Intent? OnCalculateMainIntent() {
            if (StepsBeforeFlowerWilts > 0) {
                return null;
            }
            return GetWiltIntent();
        }
        protected override void OnPrepareForStep() {
            base.OnPrepareForStep();
            // Decrements once per step preparation with no lower bound, so the count goes negative
            // after wilting until splash resets it.
            StepsBeforeFlowerWilts--;
        }
        private BrivoRo.Animo.Intents.TransformObjectIntent GetWiltIntent() {
            BrivoRo.Animo.Intents.TransformObjectIntent intent = LeaseIntent<BrivoRo.Animo.Intents.TransformObjectIntent>();
            intent.TargetType = BrivoRo.Animo.Constants.TypeIds.WiltedFlower;
            return intent;
        }
        public override void OnOverlapEnded(List<Intent> outIntents, GridObject overlappingObject) {
            base.OnOverlapEnded(outIntents, overlappingObject);
            // While the flower is on the grid, it wilts when an occupier stops overlapping it and
            // that occupier's position now differs from the flower's.
            if (base.IsOnGrid && overlappingObject.Info.IsOccupier && overlappingObject.Position != base.Position) {
                outIntents.Add(GetWiltIntent());
            }
        }
        /// <summary>
        /// Looks at the cell in front of the flower. An empty cell makes a seed. A character face
        /// to face with the user receives a gift. Any other character gets a TapIntent leased from
        /// that character.
        /// </summary>
        public override UseIntent GetUseIntentHeld(Actor user) {
            BrivoRo.Animo.Numerics.Vec2Int frontCell = base.Transform.FrontCell;
            BrivoRo.Animo.Objects.Character.CharacterObject objectAt = VoxelGridExtensions.GetObjectAt<BrivoRo.Animo.Objects.Character.CharacterObject>(base.Grid, frontCell);
            if (objectAt == null) {
                return LeaseIntent<MakeFlowerSeedIntent>(user);
            }
            if (objectAt.AreFaceToFace(user)) {
                GiftIntent intent = LeaseIntent<GiftIntent>(user);
                HoldableObject heldObject = objectAt.HeldObject;
                // The gift is marked to fail when the receiver already holds a flower of the same
                // variant.
                if (heldObject != null && heldObject.TypeId == BrivoRo.Animo.Constants.TypeIds.Flower && heldObject.VariantId == VariantId) {
                    intent.WillFail = true;
                }
                return intent;
            }
            return objectAt.LeaseIntent<TapIntent>(user);
        }
        public override bool OnEffect(BrivoRo.Animo.Constants.Effects effect, GridObject source, List<Intent> outIntents) {
            if (effect == BrivoRo.Animo.Constants.Effects.Splash) {
                // A splash refills the countdown to the full 50 steps and reports the effect as
                // handled, which skips the base handling.
                StepsBeforeFlowerWilts = 50;
                return true;
            }
            return base.OnEffect(effect, source, outIntents);
        }
    }
}
