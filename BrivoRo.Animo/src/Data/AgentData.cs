/*
 * Stores one agent's setup: its sensor configurations, its current reward functions and its chosen
 * checkpoint, which is kept as a timestamp and rebuilt into a CheckpointId that JSON skips.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Learning.Sensors;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Data
{
    public class AgentData
    {
        public int Id { get; set; }

        // List of sensor configs
        public List<SensorConfig> SensorConfigs;

        public long SelectedCheckpointTimestamp { get; set; }

        // List of reward functions
        public List<RewardFunction> CurrentRewards { get; set; } = new List<RewardFunction>();
        [JsonIgnore]
        public CheckpointId SelectedCheckpointId => new CheckpointId(Id, SelectedCheckpointTimestamp);

        // Create sensors
        public Sensor[] ConstructSensors()
        {
            // SensorConfigs has no initializer, so it must be assigned first; each config yields
            // one sensor, in the same order.
            Sensor[] result = new Sensor[SensorConfigs.Count];
            
            for (int i = 0; i < SensorConfigs.Count; i++)
                result[i] = SensorRegistry.Instance.CreateSensor(SensorConfigs[i]);
            
            return result;
        }

        // Select a checkpoint
        public void AddAndSelectCheckpoint(CheckpointData cp)
        {
            // Only the timestamp is kept, and SelectedCheckpointId pairs it with this agent's Id
            // rather than with cp.AgentId.
            SelectedCheckpointTimestamp = cp.Timestamp;
        }

        // Helper method to get the Compass sensor config
        public SensorConfig GetCompassSensorConfig(int index)
        {
            // Returns the first CompassSensor config whose CompassIndex option reads as an int
            // equal to index, or null if none does.
            foreach (var config in SensorConfigs)
            {
                if (config.SensorId == "CompassSensor" && 
                        config.TryGetIntOption("CompassIndex", out var existingCompassIndex) && 
                        existingCompassIndex == index)
                {
                    return config;
                }
            }
            return null;
        }
    }
}
