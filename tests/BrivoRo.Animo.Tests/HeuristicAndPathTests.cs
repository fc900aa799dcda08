/*
 * Checks characters driven by heuristic behaviours and the path searches they rely on. The
 * behaviour tests place a character with a behaviour, add tools, targets and walls, then step the
 * grid until a goal is met. The path tests compare AStar's grid path with VoxelGridSearch's flat
 * search around walls, deep water and raised blocks.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.HeuristicAI;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Simulation;
using BrivoRo.Animo.Simulation.Events;
using Xunit;

namespace BrivoRo.Animo.Tests
{
    /// <summary>
    /// Characters that choose their own actions, and the path finding they rest on.
    /// </summary>
    public class HeuristicAndPathTests
    {
        /// <summary>
        /// Places a character at (x, z) with the given behaviour and ForceHeuristicBehaviour set;
        /// id defaults to 1, so a second character in the same grid is given another id.
        /// </summary>
        private static Character Heuristic(VoxelGrid grid, HeuristicBehaviours behaviour, int x, int z, int id = 1)
        {
            var character = grid.Place(new Character(id), x, z);
            character.HeuristicBehaviour = behaviour;
            character.ForceHeuristicBehaviour = true;
            return character;
        }

        /// <summary>
        /// Puts one obstacle at (x, z) for each z given; runs of z build walls along Z.
        /// </summary>
        private static void Wall(VoxelGrid grid, int x, params int[] zs)
        {
            foreach (var z in zs)
                grid.Place(new ObstacleItem(), x, z);
        }

        [Fact]
        public void StandStillWaitsAndMoveRandomlyOnlyTakesWalkableCells()
        {
            var grid = World.Flat();
            var still = grid.Place(new Character(1), 0, 0);
            still.HeuristicBehaviour = HeuristicBehaviours.StandStill;
            still.NextAction = null;
            var walker = Heuristic(grid, HeuristicBehaviours.MoveRandomly, 3, 0, 2);
            // The walls at x = 2 and x = 4 leave the walker a one-cell corridor at x = 3, so every
            // move it can make is along Z.
            Wall(grid, 2, 0, 1, 2, 3, 4, 5, 6);
            Wall(grid, 4, 0, 1, 2, 3, 4, 5, 6);

            var runner = new SimulationRunner(grid);
            runner.Simulate();
            Assert.Equal(new Vector3Int(3, 0, 1), walker.Position);
            for (var i = 0; i < 20; i++)
            {
                // NextAction is cleared before each step so the still character's action comes
                // from StandStill; it must end where it began, still facing Forward.
                still.NextAction = null;
                runner.Simulate();
                Assert.Equal(3, walker.Position.X);
                Assert.Equal(0, walker.Direction.X);
            }

            Assert.Equal(new Vector3Int(0, 0, 0), still.Position);
            Assert.Equal(Vector3Int.Forward, still.Direction);
        }

        [Fact]
        public void ChopperFetchesTheAxeAndChopsTheTree()
        {
            var grid = World.Flat(9);
            var chopper = Heuristic(grid, HeuristicBehaviours.ChopTreesWithAxe, 1, 1);
            var axe = grid.Place(new AxeItem(), 4, 2);
            var tree = grid.Place(new TreeItem(), 6, 7);

            grid.RunUntil(() => tree.IsDestroyed);
            Assert.Same(axe, chopper.HeldItem);
        }

        [Fact]
        public void ChopperWalksRoundAWallToTheTree()
        {
            var grid = World.Flat(10);
            Heuristic(grid, HeuristicBehaviours.ChopTreesWithAxe, 1, 2);
            // The axe shares the character's starting cell, and the wall at x = 4 spans z 0 to 6,
            // so the walk to the tree at (6,2) goes round the wall's end; RunUntil is given 60 for
            // that longer route.
            grid.Place(new AxeItem(), 1, 2);
            Wall(grid, 4, 0, 1, 2, 3, 4, 5, 6);
            var tree = grid.Place(new TreeItem(), 6, 2);

            grid.RunUntil(() => tree.IsDestroyed, 60);
        }

        [Fact]
        public void WatererRevivesTheWiltedFlower()
        {
            var grid = World.Flat(9);
            var waterer = Heuristic(grid, HeuristicBehaviours.WaterAllFlowers, 1, 1);
            var gun = grid.Place(new WaterGunItem(), 1, 4);
            var wilted = grid.Place(new WiltedFlowerItem(), 5, 6);

            grid.RunUntil(() => wilted.IsDestroyed);
            Assert.Same(gun, waterer.HeldItem);
            Assert.NotNull(grid.GetObjectAt<FlowerItem>(new Vector3Int(5, 0, 6)));
        }

        [Fact]
        public void BatterSmacksTheBall()
        {
            var grid = World.Flat(9);
            var batter = Heuristic(grid, HeuristicBehaviours.SmackBallsWithBat, 1, 1);
            grid.Place(new BatItem(), 3, 1);
            var ball = grid.Place(new BallItem(), 4, 5);
            var smacked = false;

            // The |= keeps smacked true once a HitWithBat on the ball has been seen, even if a
            // later step's pending events no longer hold it.
            grid.RunUntil(() => smacked |= grid.PendingEvents.Exists(e => e.Is(EventIds.HitWithBat) && e.Target == ball));
            Assert.IsType<BatItem>(batter.HeldItem);
        }

        [Fact]
        public void CrystalChopperChopsCrystalsAndAttacksACharacterThatComesClose()
        {
            var grid = World.Flat(9);
            var chopper = Heuristic(grid, HeuristicBehaviours.CrystalChopper, 1, 1);
            grid.Place(new AxeItem(), 1, 3);
            var crystal = grid.Place(new ObstacleItem { VariantId = 13 }, 5, 3);
            grid.Place(new ObstacleItem(), 1, 6);

            grid.RunUntil(() => grid.PendingEvents.Exists(e => e.Is(EventIds.Used) && e.Target == crystal));

            // The visitor stands one cell toward -Z from wherever the chopper ended, and must be
            // stunned within 10 steps.
            var visitor = grid.Place(new Character(2), chopper.Position.X, chopper.Position.Z - 1);
            grid.RunUntil(() => visitor.IsStunned, 10);
        }

        [Fact]
        public void WithoutAToolInSightTheCharacterWaits()
        {
            var grid = World.Flat(9);
            var chopper = Heuristic(grid, HeuristicBehaviours.ChopTreesWithAxe, 4, 4);
            grid.Place(new TreeItem(), 6, 6);

            // With a tree but no axe on the grid, DecideAction returns Wait, and a real step
            // leaves the character where it was.
            Assert.Equal(CharacterActions.Wait, HeuristicBehaviours.ChopTreesWithAxe.DecideAction(chopper));
            new SimulationRunner(grid).Simulate();
            Assert.Equal(new Vector3Int(4, 0, 4), chopper.Position);
            Assert.Equal(CharacterActions.Wait, chopper.ActionTaken);
        }

        [Fact]
        public void PathsGoAroundWallsWaterAndCliffs()
        {
            var grid = World.Flat();
            Wall(grid, 3, 0, 1, 2, 3, 4);
            // Water of height 2 at (3,5) counts as DeepWater, as the FindClosestGroundMaterial
            // check below shows, so with the wall over z 0 to 4 the only way past x = 3 is through
            // (3,6).
            grid.SetWaterHeight(new Vector3Int(3, 0, 5), 2);
            var path = new List<Vector3Int>();

            Assert.True(AStar.GetPathTo(grid, new Vector3Int(1, 0, 2), new Vector3Int(5, 0, 2), path));
            Assert.Equal(new Vector3Int(5, 0, 2), path[^1]);
            Assert.Contains(new Vector3Int(3, 0, 6), path);
            // AStar's list runs from the first step after the start up to the goal, so its first
            // entry is the step that GetNextStepTo returns.
            Assert.Equal(path[0], AStar.GetNextStepTo(grid, new Vector3Int(1, 0, 2), new Vector3Int(5, 0, 2)));

            var search = new VoxelGridSearch();
            // The predicate joins the height rule with a placement check for a character and a ban
            // on deep water, so the flat search can match the A* path's length.
            Func<Vector3Int, Vector3Int, bool> walkable = (from, to) => VoxelGridSearch.IsWalkable(from, to)
                && grid.CanPlace(TypeIds.Character, to) && grid.GetGroundMaterialAt(to) != GroundMaterials.DeepWater;
            search.Search(grid, new Vector2Int(1, 2), walkable);
            var flatPath = new List<Vector2Int>();
            search.GetPathTo(new Vector2Int(5, 2), flatPath);
            Assert.Equal(path.Count, flatPath.Count);
            Assert.Contains(new Vector2Int(3, 6), flatPath);

            // Two blocks make (3,6) two high, which closes the gap, and neither search reaches
            // (5,2) any more.
            grid.AddBlockAt(new Vector3Int(3, 0, 6));
            grid.AddBlockAt(new Vector3Int(3, 0, 6));
            Assert.False(AStar.GetPathTo(grid, new Vector3Int(1, 0, 2), new Vector3Int(5, 0, 2), path));
            search.Search(grid, new Vector2Int(1, 2), walkable);
            Assert.False(search.DidVisit(new Vector2Int(5, 2)));

            Assert.Equal(new Vector3Int(3, 0, 5), grid.FindClosestGroundMaterial(new Vector3Int(1, 0, 5), GroundMaterials.DeepWater));
            Assert.Null(grid.FindClosestGroundMaterial(new Vector3Int(1, 0, 5), GroundMaterials.ShallowWater));
        }

        [Fact]
        public void AStepOntoTheGoalIsTheStartAndASearchClimbsRoundACliff()
        {
            var grid = World.Flat(5);
            Assert.Equal(new Vector3Int(2, 0, 2), AStar.GetNextStepTo(grid, new Vector3Int(2, 0, 2), new Vector3Int(2, 0, 2)));

            // (1,2) is two up from the start (1,1), but one up from (2,2), which is reached by (2,1).
            grid.AddBlockAt(new Vector3Int(2, 0, 1));
            grid.AddBlockAt(new Vector3Int(2, 0, 2));
            grid.AddBlockAt(new Vector3Int(1, 0, 2));
            grid.AddBlockAt(new Vector3Int(1, 0, 2));
            var search = new VoxelGridSearch();
            search.Search(grid, new Vector2Int(1, 1), VoxelGridSearch.IsWalkable);
            var path = new List<Vector2Int>();
            search.GetPathTo(new Vector2Int(1, 2), path);
            // The flat path is listed from the goal back toward the start and leaves the start
            // out: (1,2), then (2,2), then (2,1).
            Assert.Equal(new[] { new Vector2Int(1, 2), new Vector2Int(2, 2), new Vector2Int(2, 1) }, path);
        }
    }
}
