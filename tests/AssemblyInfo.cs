using Xunit;

// The host's state (active project, selection) is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
