using Xunit;

// A match runs on the one static engine loop (EngineLoop, the scene, the singletons): the tests
// that run matches must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
