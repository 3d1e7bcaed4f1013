using Xunit;

// The game keeps its state in statics (engine scene, GUI manager, GameCore, session), as the engine's one process does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
