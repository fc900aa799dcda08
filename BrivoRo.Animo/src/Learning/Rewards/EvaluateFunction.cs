/*
 * Signature for a yes/no test of a character, event and target type.
 */
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Simulation.Events;

namespace BrivoRo.Animo.Learning.Rewards
{
    public delegate bool EvaluateFunction(Character character, SimulationEvent ev, TypeIds targetTypeId);
}
