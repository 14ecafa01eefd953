using Xunit;

// The tests share port 5353, the static DiscoveryManager and the stand-in's ports: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
