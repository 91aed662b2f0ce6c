using Xunit;

// The matches share one engine (its clock, scenes and singletons), so test classes run one at a
// time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
