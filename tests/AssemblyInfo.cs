using Xunit;

// The core is made of process-wide singletons (CoreManager, Config, CommManager, CameraManager),
// so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
