/*
 * Randomly perturbs a grid by changing floor heights, character positions and other object
 * positions. Each cell or object is chosen with probability Chance and shifted by up to Amount.
 * Every change is routed through the runner's stray intents and flushed right away, one cell or
 * object at a time, and all rolls come from grid.Random in loop order.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Tools
{
    public struct Wiggle
    {
        public float Chance;
        public int Amount;

        public Wiggle(float chance, int amount)
        {
            Chance = chance;
            Amount = amount;
        }
        
        public void WiggleBlocks(VoxelGrid grid)
        {
            // Refuses to start while stray intents are pending, so the flushes here never carry
            // intents left by other code.
            if (grid.SimulationRunner.HasStrayIntents) throw new InvalidOperationException("Cannot Wiggle when there are Stray Intents");
            using var pooledIntents = PooledList<Intent>.Acquire(out var intentList);
        
            for (var x = 0; x < grid.Size.X; x++)
            for (var z = 0; z < grid.Size.Z; z++)
            {
                var nextDouble = grid.Random.NextDouble();
                // NextDouble is in [0, 1), so Chance 0.25 passes about a quarter of cells and
                // Chance 1 or more passes all of them.
                if (nextDouble > Chance) continue;
                
                // The upper bound is exclusive, so Amount 2 gives an offset from -2 to 2.
                var randomHeight = grid.Random.Next(-Amount, Amount + 1);

                var coord = new Vec2Int(x, z);
                // A cell with no floor starts from -1, so an offset of +1 gives height 0. An
                // offset of -1 on a floor at 0 gives -1, which is sent as null.
                var position = grid.HasFloorAt(coord) ? grid.GetSurfaceHeight(coord) : -1;
            
                var newHeight = position + randomHeight ;
                intentList.Clear();
                
                grid.TrySetFloorHeightAt(coord, newHeight >= 0 ? newHeight : (int?)null, grid.SimulationRunner.StrayIntents);
                grid.SimulationRunner.FlushStrayIntents();
            } 
        }

        public void WiggleCharacters(VoxelGrid grid)
        {
            if (grid.SimulationRunner.HasStrayIntents) throw new InvalidOperationException("Cannot Wiggle when there are Stray Intents");
            using var pooledVecList = PooledList<Vec2Int>.Acquire(out var movableTiles);
            
            using var pooledObjList = PooledList<CharacterObject>.Acquire(out var characters);
            // Iterates over a copy, so moves made in the loop do not touch the enumeration of
            // grid.Characters.
            foreach (var character in grid.Characters) characters.Add(character);
            
            foreach (var character in characters)
            {
                // Skipped characters consume no roll, since this check comes before NextDouble.
                if (!character.IsOnGrid || character.WasDestroyedOrTransformed) continue;
                
                var nextDouble = grid.Random.NextDouble();
                if (nextDouble > Chance) continue;
                
                movableTiles.Clear();
                // Scans the square of side 2·Amount+1 around the character's X and Z, including
                // its own cell; Amount 1 checks 9 cells.
                for (var x = character.Position.X - Amount; x <= character.Position.X + Amount; x++)
                for (var y = character.Position.Z - Amount; y <= character.Position.Z + Amount; y++)
                {
                    var coord = new Vec2Int(x, y);
                    if (!grid.CanPlace(TypeIds.Character, new Vec2Int(x, y)))
                        continue;
                    
                    var material = grid.GetGroundMaterialAt(coord);
                    if (material == GroundMaterials.DeepWater)
                        continue;
                    
                    movableTiles.Add(new Vec2Int(x, y));
                }

                var nextCoord = movableTiles.Pick();
                // With no placeable cell, the character stays where it is.
                if (!nextCoord.HasValue) continue;

                character.TryMove(nextCoord.Value, grid.SimulationRunner.StrayIntents);
                grid.SimulationRunner.FlushStrayIntents();
            }
        }

        public void WiggleObjects(VoxelGrid grid)
        {
            if (grid.SimulationRunner.HasStrayIntents) throw new InvalidOperationException("Cannot Wiggle when there are Stray Intents");
            using var pooledVecList = PooledList<Vec2Int>.Acquire();
            
            // A snapshot of the object list, disposed at the end of the method to return it to the
            // pool.
            using var pooledObjList = grid.Objects.GetPooledCopy();
            foreach (var obj in pooledObjList.List)
            {
                if (!obj.IsOnGrid) continue;
                // Characters are moved by WiggleCharacters instead.
                if (obj.TypeId == TypeIds.Character) continue;
                
                var nextDouble = grid.Random.NextDouble();
                if (nextDouble > Chance) continue;
                
                pooledVecList.List.Clear();
                for (var x = obj.Position.X - Amount; x <= obj.Position.X + Amount; x++)
                for (var y = obj.Position.Z - Amount; y <= obj.Position.Z + Amount; y++)
                {
                    var coord = new Vec2Int(x, y);
                    if (!grid.CanPlace(obj.TypeId, new Vec2Int(x, y)))
                        continue;
                    
                    var material = grid.GetGroundMaterialAt(coord);
                    // Unlike characters, objects avoid only the water kinds that their info marks
                    // as destroying them.
                    if (material == GroundMaterials.DeepWater && obj.Info.IsDestroyedInDeepWater)
                        continue;
                    if (material == GroundMaterials.ShallowWater && obj.Info.IsDestroyedInShallowWater)
                        continue;
                    
                    pooledVecList.List.Add(new Vec2Int(x, y));
                }

                var nextCoord = pooledVecList.List.Pick();
                if (!nextCoord.HasValue) continue;

                obj.TryMove(nextCoord.Value, grid.SimulationRunner.StrayIntents);
                grid.SimulationRunner.FlushStrayIntents();
            }
        }
    }
}
