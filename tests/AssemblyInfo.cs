using Xunit;

// Every match runs on the engine stand-in's static state (one frame loop, one set of scenes): one
// test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
