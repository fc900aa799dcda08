/*
 * Tests that feed reward occurrences and episode ends into AgentCheckpointAccumulator, turn them
 * into CheckpointData, apply that data to AgentData, and round-trip all of it through Serializer.
 * Rules() defines two reward rules, and an occurrence's first argument is that rule's index in the
 * list. FirstCheckpoint records a fixed sequence that the tests check against worked totals and
 * means. The accumulator keeps the unfinished episode between checkpoints, so the order of
 * AddReward, OnEpisodeEnded and OnCheckpointCreated decides which episode each reward falls in.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Learning.Observations;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using Xunit;
using static BrivoRo.Animo.Data.CheckpointData;

namespace BrivoRo.Animo.Tests
{
    /// <summary>
    /// What an agent earned, gathered into checkpoints and agent data, and saved.
    /// </summary>
    public class TrainingDataTests
    {
        /// <summary>
        /// Plus10 for planting an apple beside character 2; Minus1 for a hug from character 3.
        /// </summary>
        private static List<NewReward> Rules() => new List<NewReward>
        {
            new NewReward
            {
                // Index 0 in every checkpoint built from this list. The hug rule below is index 1.
                RewardAmount = RewardAmounts.Plus10,
                Source = RewardSource.Item(TypeIds.Apple),
                Interaction = TypeIds.Apple.GetInteraction(AppleInteractions.PlantBeside),
                Target = RewardTarget.Character(2),
            },
            new NewReward
            {
                RewardAmount = RewardAmounts.Minus1,
                Source = RewardSource.Character(3),
                Interaction = TypeIds.Character.GetInteraction(CharacterInteractions.Hug),
            },
        };

        /// <summary>
        /// Two finished episodes (10 + 10 - 1, then -1) and one unfinished one with a Plus10.
        /// </summary>
        private static CheckpointData FirstCheckpoint(AgentCheckpointAccumulator accumulator)
        {
            // The first argument picks the rule index and the second is the step number, as
            // RewardOccurrences later reports.
            accumulator.AddReward(0, 1);
            accumulator.AddReward(0, 2);
            accumulator.AddReward(1, 3);
            // Episode 0 closes after 10 steps with rule 0 twice and rule 1 once: 10 + 10 - 1 = 19.
            accumulator.OnEpisodeEnded(10);
            accumulator.AddReward(1, 1);
            // Episode 1 closes after 5 steps with a single hug, for a total of -1.
            accumulator.OnEpisodeEnded(5);
            // This reward falls in an episode that is still open, so it is not in this checkpoint
            // and carries over to the next one.
            accumulator.AddReward(0, 4);
            // The accumulator is left holding the open episode, which the tests later close to
            // build a second checkpoint.
            return accumulator.OnCheckpointCreated(1000, 7, "session", Rules());
        }

        [Fact]
        public void CheckpointCountsEpisodesOccurrencesAndMeans()
        {
            var accumulator = new AgentCheckpointAccumulator();
            var checkpoint = FirstCheckpoint(accumulator);

            // The checkpoint id pairs 7 with 1000 from the OnCheckpointCreated call.
            Assert.Equal(new CheckpointId(7, 1000), checkpoint.Id);
            Assert.Equal(2, checkpoint.EpisodeCount);
            Assert.Equal(new[] { 10, 5 }, new[] { checkpoint.Episodes[0].StepCount, checkpoint.Episodes[1].StepCount });
            Assert.Equal(19f, checkpoint.Episodes[0].TotalReward);
            Assert.Equal(-1f, checkpoint.Episodes[1].TotalReward);
            Assert.Equal(new[] { 2, 1 }, checkpoint.Episodes[0].OccurrencesByIndex);
            // Totals across both episodes: rule 0 twice in episode 0, and rule 1 once in each
            // episode.
            Assert.Equal(new[] { 2, 2 }, checkpoint.OccurrencesByIndex);
            // The mean over episodes is (19 + -1) / 2 = 9.
            Assert.Equal(9f, checkpoint.MeanReward);
            Assert.Equal(9f, checkpoint.GetMeanReward(MeanTypes.All));
            // Positive rewards per episode are 20 and 0, giving a mean of 10. Negative rewards are
            // -1 and -1, giving a mean of -1.
            Assert.Equal(10f, checkpoint.GetMeanReward(MeanTypes.Positive));
            Assert.Equal(-1f, checkpoint.GetMeanReward(MeanTypes.Negative));
            // Two rule-0 occurrences over two episodes gives a mean of 1. Two hugs over two
            // episodes at -1 each gives a mean rule-1 reward of -1.
            Assert.Equal(1f, checkpoint.MeanOccurrencesByIndex(0));
            Assert.Equal(-1f, checkpoint.MeanRewardByIndex(1));

            // This closes the episode that holds the step-4 reward, so the next checkpoint
            // contains only that episode.
            accumulator.OnEpisodeEnded(7);
            var next = accumulator.OnCheckpointCreated(2000, 7, "session", Rules());
            Assert.Equal(1, next.EpisodeCount);
            // Episode numbers start again at 0 in each checkpoint.
            Assert.Equal(0, next.RewardOccurrences[0].Episode);
            Assert.Equal(4, next.RewardOccurrences[0].Step);
            Assert.Equal(new[] { 1, 0 }, next.OccurrencesByIndex);
            Assert.Equal(10f, next.MeanReward);

            // With no episodes, every mean comes out as 0.
            var empty = new AgentCheckpointAccumulator().OnCheckpointCreated(3000, 7, "session", Rules());
            Assert.Equal(0, empty.EpisodeCount);
            Assert.Equal(0f, empty.GetMeanReward());
            Assert.Equal(0f, empty.MeanOccurrencesByIndex(0));
        }

        [Fact]
        public void OccurrenceOfAnUnknownRewardGivesNoCheckpoint()
        {
            var accumulator = new AgentCheckpointAccumulator();
            // Index 5 matches neither of the two rules, so no checkpoint is produced at all.
            accumulator.AddReward(5, 1);
            accumulator.OnEpisodeEnded(3);

            Assert.Null(accumulator.OnCheckpointCreated(1000, 7, "session", Rules()));
        }

        [Fact]
        public void AgentDataGivesPointsToSourcesAndTargetsThenFillsItsSlots()
        {
            var accumulator = new AgentCheckpointAccumulator();
            // Slot 0 takes whichever item type earns points, and slot 1 is tied to character 2.
            var agent = new AgentData
            {
                Id = 7,
                AffinitySlots = new List<AffinityData>
                {
                    new AffinityData { AffinityType = AffinityType.Item },
                    new AffinityData { AffinityType = AffinityType.Character, CharacterId = 2 },
                },
            };

            // After the first checkpoint, the apple source and character 2 (the rule-0 target)
            // have 10 points each, and character 3 (the hug source) has 1.
            agent.AddAndSelectCheckpoint(FirstCheckpoint(accumulator));
            Assert.Equal(10, agent.ItemPoints[TypeIds.Apple]);
            Assert.Equal(10, agent.CharacterPoints[2]);
            Assert.Equal(1, agent.CharacterPoints[3]);
            Assert.Equal(TypeIds.Apple, agent.AffinitySlots[0].ItemType);
            Assert.Equal(2, agent.AffinitySlots[1].CharacterId);

            accumulator.OnEpisodeEnded(7);
            // Rule 0 occurred once in this checkpoint and rule 1 did not, so the apple and
            // character 2 go from 10 to 11 while character 3 stays at 1.
            agent.AddAndSelectCheckpoint(accumulator.OnCheckpointCreated(2000, 7, "session", Rules()));
            Assert.Equal(new CheckpointId(7, 2000), agent.SelectedCheckpointId);
            Assert.Equal(11, agent.ItemPoints[TypeIds.Apple]);
            Assert.Equal(11, agent.CharacterPoints[2]);
            Assert.Equal(1, agent.CharacterPoints[3]);
            Assert.Null(agent.GetAffinityData(2));
        }

        [Fact]
        public void CheckpointAndAgentDataReadBackFromJson()
        {
            var accumulator = new AgentCheckpointAccumulator();
            var checkpoint = FirstCheckpoint(accumulator);
            // The 2D vision mask and the filled slot give the JSON nested and list data to carry.
            var agent = new AgentData { Id = 7, VisionMask = new[,] { { 0, 1 }, { 2, 0 } } };
            agent.AffinitySlots.Add(new AffinityData { AffinityType = AffinityType.Item });
            agent.CurrentRewards = Rules();
            agent.AddAndSelectCheckpoint(checkpoint);

            var checkpointJson = Serializer.ToJson(checkpoint);
            var loadedCheckpoint = Serializer.FromJson<CheckpointData>(checkpointJson);
            Assert.Equal(checkpoint.Id, loadedCheckpoint.Id);
            Assert.Equal("session", loadedCheckpoint.TrainingSessionId);
            // Rules() builds new objects on every call, so this comparison relies on the reward
            // rules comparing equal by value.
            Assert.Equal(Rules(), loadedCheckpoint.RewardFunctions);
            Assert.True(loadedCheckpoint.RewardFunctions[0].IsValid);
            // Serializing the loaded copy must produce the same text, which shows that loading
            // neither drops nor adds any field.
            Assert.Equal(checkpointJson, Serializer.ToJson(loadedCheckpoint));

            var agentJson = Serializer.ToJson(agent);
            var loadedAgent = Serializer.FromJson<AgentData>(agentJson);
            Assert.Equal(agent.ItemPoints, loadedAgent.ItemPoints);
            Assert.Equal(agent.AffinitySlots, loadedAgent.AffinitySlots);
            Assert.Equal(agent.CurrentRewards, loadedAgent.CurrentRewards);
            Assert.Equal(agentJson, Serializer.ToJson(loadedAgent));
        }

        [Fact]
        public void RewardFunctionDataNamesItsReward()
        {
            // Built from the GotCloser reward alone, the data takes a scale of 5 and a signature
            // with a "_None" suffix.
            var data = new RewardFunctionData(Reward.GetReward(RewardIds.GotCloser));

            Assert.Same(Reward.GetReward(RewardIds.GotCloser), data.Reward);
            Assert.Equal(5f, data.Scale);
            Assert.Equal("GotCloser_None", data.Signature);

            // Made with an explicit reward id, item type and scale, the data must come back from
            // JSON equal to a newly built one.
            var loaded = Serializer.FromJson<RewardFunctionData>(Serializer.ToJson(new RewardFunctionData(RewardIds.Held, TypeIds.Axe, 2f)));
            Assert.Equal(new RewardFunctionData(RewardIds.Held, TypeIds.Axe, 2f), loaded);
        }
    }
}
