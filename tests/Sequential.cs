using Xunit;

// MatchHost drives one engine stand-in (a static clock, scene singletons, one event manager), so
// the tests that run matches must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
