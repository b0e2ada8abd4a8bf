// The host stand-in is one per process like the real host (one controller data folder setting, one robot):
// tests that start it run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
