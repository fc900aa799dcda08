/*
 * Float priority constants for grid objects, plus a comparison that orders two objects by
 * Info.UsePriority so lower values sort first.
 */
namespace BrivoRo.Animo.Constants
{
    public static class UsePriorities 
    {
        public const float Character = 1;
        public const float NPC = 2;
        public const float Inanimate = 3;
        public const float Medium = 4;

        public const float Resolution = 100;

        public static int Comparer(GridObject x, GridObject y)
        {
            return x.Info.UsePriority.CompareTo(y.Info.UsePriority);
        }
    }
}
