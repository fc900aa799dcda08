namespace BrivoRo.Animo.Rewards.Categories
{
    using Modifications;
    using Constants;
    using JetBrains.Annotations;
    using Tools;

    /// <summary>
    /// A named group of rewards, optionally tied to one object type that must be able to appear on
    /// the grid.
    /// </summary>
    public abstract class RewardCategory
    {
        public abstract string CategoryId { get; }

        /// <summary>
        /// All the types of rewards can be assigned.
        /// </summary>
        protected abstract Reward[] SupportedRewards { get; }

        /// <summary>
        /// All the types of rewards can be assigned.
        /// </summary>
        public ReadOnlyArray<Reward> Rewards => SupportedRewards;

        /// <summary>
        /// Gets the type of simulation object this category was developed for.
        /// </summary>
        public abstract TypeIds? AssociatedObject { get; }

        /// <summary>
        /// Categories with no associated object apply to every grid.
        /// </summary>
        public virtual bool AppliesToGrid(VoxelGrid grid) =>
            !AssociatedObject.HasValue || GridContainsObject(grid, AssociatedObject.Value);

        /// <summary>
        /// Linear search by RewardId; null or unknown ids give null.
        /// </summary>
        [CanBeNull]
        public Reward Get(string rewardId)
        {
            if (rewardId == null)
                return null;
            
            foreach (var reward in Rewards)
            {
                if (reward.RewardId == rewardId)
                {
                    return reward;
                }
            }
            return null;
        }

        public bool Supports(Reward value)
        {
            foreach (var supported in Rewards)
            {
                // Equals is used so a reward type overriding equality still matches.
                if (Equals(supported, value)) return true;
            }

            return false;
        }
        
        /// <summary>
        /// An object counts as present if it is on the grid or if any grid object can create it or
        /// turn into it.
        /// </summary>
        public static bool GridContainsObject(VoxelGrid grid, TypeIds objectType)
        {
            // Admins can add own objects to the Grid
            // Has mechanic of convert object that will touch the AssociatedObject
            foreach (var obj in grid.Objects)
            {
                if (obj.TypeId == objectType)
                    return true;
                
                if(obj.Info.DoesCreate(objectType))
                    return true;
                
                if(obj.Info.DoesTransformInto(objectType))
                    return true;
            }

            return false;
        }
    }
}
