/*
 * A reward category tied to the Torch type, offering rewards for lighting a torch, putting one out
 * and destroying one. The light and put-out rewards are judged on each executed intent caused by
 * the character. They pay only when that intent is the matching torch intent and its flag says the
 * change happened.
 */
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.Torch
{
   [RegisterRewards]
   public class TorchRewards : RewardCategory
   {
      public const string name = nameof(TorchRewards);
      public override TypeIds? AssociatedObject => TypeIds.Torch;

      public override string CategoryId => name;
      /// <summary>
      /// Holds the same static reward instances that the fields below expose.
      /// </summary>
      protected override Reward[] SupportedRewards { get; } = { Lit, PutOut, ObjectDestroyed };

      public static LightTorchReward Lit =
        new LightTorchReward(nameof(TorchRewards), nameof(Lit));

      public static PutOutTorchReward PutOut =
        new PutOutTorchReward(nameof(TorchRewards), nameof(PutOut));

      public static ObjectDestroyedReward ObjectDestroyed =
        new ObjectDestroyedReward(nameof(TorchRewards), "Destroyed", TypeIds.Torch);
   }

   public class LightTorchReward : Reward
   {
      public LightTorchReward(string categoryId, string rewardId) : base(categoryId, rewardId)
      {
      }
      public override bool EvaluateOnIntentExecute(CharacterObject characterObject, Intent intentCausedByCharacter, RewardTarget? target)
      {
         // Any other intent type, or a light intent whose WasLit is false, gives no reward.
         return intentCausedByCharacter is OnLightTorchIntent tintent && tintent.WasLit;
      }
   }

   public class PutOutTorchReward : Reward
   {
      public PutOutTorchReward(string categoryId, string rewardId) : base(categoryId, rewardId)
      {
      }

      public override bool EvaluateOnIntentExecute(CharacterObject characterObject, Intent intentCausedByCharacter, RewardTarget? target)
      {
         // Any other intent type, or an extinguish intent whose WasExtinguished is false, gives no
         // reward.
         return intentCausedByCharacter is OnExtinguishTorchIntent tintent && tintent.WasExtinguished;
      }
   }
}
