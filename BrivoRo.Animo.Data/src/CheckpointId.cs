/*
 * Value key for a checkpoint made of agent id and timestamp. Equality and hashing use both fields,
 * so it works as a dictionary key, and ToString gives agentId_timestamp.
 */
using System;

namespace BrivoRo.Animo.Data
{
    public readonly struct CheckpointId : IEquatable<CheckpointId>
    {
        public readonly int AgentId;
        
        public readonly long Timestamp;
        
        public CheckpointId(int agentId, long timestamp)
        {
            AgentId = agentId;

            Timestamp = timestamp;
        }
        
        public bool Equals(CheckpointId other) => 
            AgentId == other.AgentId && 
            Timestamp == other.Timestamp;

        public override bool Equals(object obj) => obj is CheckpointId id && Equals(id);

        public override int GetHashCode()
        {
            // unchecked lets the multiply wrap on overflow instead of throwing in a checked build.
            unchecked
            {
                return (AgentId * 397) ^ Timestamp.GetHashCode();
            }
        }

        public static bool operator ==(CheckpointId left, CheckpointId right) => left.Equals(right);

        public static bool operator !=(CheckpointId left, CheckpointId right) => !left.Equals(right);

        public override string ToString()
        {
            return $"{AgentId}_{Timestamp}";
        }
    }
}
