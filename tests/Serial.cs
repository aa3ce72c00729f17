using Xunit;

// The engine stand-in is one static world: tests run one at a time and reset it between them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
