/*
 * Serializable pairing of a reward id, a target type and a scale. The Reward object itself is
 * resolved from the id rather than stored.
 */
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Objects;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Data
{
    public struct RewardFunctionData
    {
        public RewardIds FunctionId { get; set; }

        public TypeIds TargetTypeId { get; set; }

        public float Scale { get; set; }

        /// <summary>
        /// Scale is left out, so entries with the same id and target type share a signature even
        /// when their scales differ.
        /// </summary>
        public string Signature => $"{FunctionId}_{TargetTypeId}";

        /// <summary>
        /// The reward is looked up on every access, so it is not saved.
        /// </summary>
        [JsonIgnore]
        public Reward Reward => Reward.GetReward(FunctionId);

        public RewardFunctionData(RewardIds functionId, TypeIds targetTypeId, float scale)
        {
            FunctionId = functionId;
            
            TargetTypeId = targetTypeId;
            
            Scale = scale;
        }

        /// <summary>
        /// Leaves TargetTypeId at its default and uses the reward's DefaultScale when no scale is
        /// given.
        /// </summary>
        public RewardFunctionData(Reward reward, float? scale = null) : this()
        {
            FunctionId = reward.Id;

            Scale = scale ?? reward.DefaultScale;
        }
    }
}
