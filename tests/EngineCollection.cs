using Xunit;

// The engine stand-in is one world per process: tests that touch it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("Engine")]
public class EngineCollection
{
}
