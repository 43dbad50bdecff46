using Xunit;

// The tests share process-wide state (environment variables naming the WMI repository and
// data folders, the registry), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
