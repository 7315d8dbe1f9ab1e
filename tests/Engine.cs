using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One collection: the engine stand-in is static, so tests run one at a time.
[CollectionDefinition("engine")]
public class EngineCollection { }
