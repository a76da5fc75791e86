using Xunit;

// The tests share one pcscd and its virtual readers, so they run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
