using Xunit;

// The RPMC test reads the console, which all tests share.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
