using Xunit;

// Mono's class loader can crash when test classes load the parts' types on several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
