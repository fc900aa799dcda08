/*
 * Runs a scripted scene from start to finish: builds a default grid, places a character, an axe
 * and a tree at height 0, and gives the character one action per simulation step. After each step
 * it prints the character's position, facing, held item and that step's pending events. The grid
 * then goes through ToJson and FromJson, and the reloaded character is looked up by its id to show
 * that its held item and the item's holder link came back.
 */
using System;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Simulation;

namespace BrivoRo.Animo.Example
{
    /// <summary>
    /// A character walks onto an axe, picks it up, turns to a tree and chops it down; the world is
    /// then saved to JSON and loaded back.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var grid = VoxelGrid.CreateDefaultGrid(new Vector3Int(10, 4, 10));
            var character = new Character(1);
            var axe = new AxeItem();
            var tree = new TreeItem();
            // The axe is one cell past the character in +Z and the tree one cell in +X from the
            // axe, so Forward, Grab, TurnRight and Use reach both in that order.
            grid.PlaceOn(character, new Vector3Int(5, 0, 4), forceHeight: true);
            grid.PlaceOn(axe, new Vector3Int(5, 0, 5), forceHeight: true);
            grid.PlaceOn(tree, new Vector3Int(6, 0, 5), forceHeight: true);

            var runner = new SimulationRunner(grid);
            CharacterActions[] actions =
            {
                CharacterActions.Forward, CharacterActions.Grab, CharacterActions.TurnRight, CharacterActions.Use,
            };
            foreach (var action in actions)
            {
                character.NextAction = action;
                runner.Simulate();
                Console.WriteLine($"{action}: character at ({character.Position}) facing ({character.Direction}), holding {character.HeldItem?.TypeId.ToString() ?? "nothing"}");
                foreach (var simulationEvent in grid.PendingEvents)
                    Console.WriteLine($"    {simulationEvent.EventId} {simulationEvent.TargetTypeId}");
            }
            Console.WriteLine($"Tree destroyed: {tree.IsDestroyed}");

            var loaded = VoxelGrid.FromJson(grid.ToJson());
            var loadedCharacter = loaded.GetCharacter(1);
            Console.WriteLine($"Loaded: character at ({loadedCharacter.Position}) holds {loadedCharacter.HeldItem.TypeId}, whose holder is character {((Character)loadedCharacter.HeldItem.Holder).CharacterId}");
        }
    }
}
