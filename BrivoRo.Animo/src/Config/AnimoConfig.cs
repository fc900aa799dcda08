/*
 * Holds shared settings behind one static Instance, including intent conflict resolvers keyed by
 * float.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Intents.ConflictResolvers;

namespace BrivoRo.Animo.Config
{
    public class AnimoConfig
    {
        public static AnimoConfig Instance = new AnimoConfig();

        public int MaxStepHeight = 1;
        
        public Dictionary<float, IntentConflictResolver> ConflictResolvers = new Dictionary<float, IntentConflictResolver>();

        private int AttackStunDuration = 10;

        public AnimoConfig()
        {
            // Each new instance registers ExecuteAllConflictResolver.Resolve under key -4.
            ConflictResolvers.Add(-4f, ExecuteAllConflictResolver.Resolve);
        }
    }
}
