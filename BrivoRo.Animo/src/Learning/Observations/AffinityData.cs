/*
 * Holds one affinity slot as an affinity kind, an item type and a character id, with value
 * equality over all three fields, so two slots are equal only when every field matches and equal
 * slots give the same hash code.
 */
using System;
using BrivoRo.Animo.Objects;

namespace BrivoRo.Animo.Learning.Observations
{
    public struct AffinityData : IEquatable<AffinityData>
    {
        public AffinityType AffinityType { get; set; }
        public TypeIds ItemType { get; set; }
        public int CharacterId { get; set; }
        
        public bool Equals(AffinityData other) => AffinityType == other.AffinityType && ItemType == other.ItemType && CharacterId == other.CharacterId;
        public override bool Equals(object obj) => obj is AffinityData other && Equals(other);
        public static bool operator ==(AffinityData left, AffinityData right) => left.Equals(right);
        public static bool operator !=(AffinityData left, AffinityData right) => !left.Equals(right);
        public override int GetHashCode()
        {
            // unchecked lets the multiplication wrap instead of throwing. If the three fields cast
            // to 1, 2 and 3, this gives 1*397 = 397, then 397^2 = 399, then 399*397 = 158403, then
            // 158403^3 = 158400.
            unchecked
            {
                int hashCode = (int) AffinityType;
                hashCode = (hashCode * 397) ^ (int) ItemType;
                hashCode = (hashCode * 397) ^ CharacterId;
                return hashCode;
            }
        }
    }
}
