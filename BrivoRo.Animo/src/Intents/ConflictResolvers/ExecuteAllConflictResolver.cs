/*
 * Executes every intent in the given list, in list order, without cancelling or reordering any of
 * them.
 */
using System.Collections.Generic;

namespace BrivoRo.Animo.Intents.ConflictResolvers
{
    public static class ExecuteAllConflictResolver
    {
        public static void Resolve(List<Intent> originalIntents)
        {
            foreach (var intent in originalIntents)
            {
                intent.Execute();
            }
        }
    }
}
