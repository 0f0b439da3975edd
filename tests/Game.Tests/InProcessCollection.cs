using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The test classes that run the game in this process (Village, EngineHost, the game's statics):
    /// they share the engine stand-in and the game's static state, so they run one at a time.
    /// The classes that only start the player as a subprocess run in parallel beside them.
    /// </summary>
    [CollectionDefinition(Name)]
    public class InProcessCollection
    {
        public const string Name = "InProcess";
    }
}
