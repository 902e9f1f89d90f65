using Xunit;

// The tests share the program's user settings file; run one at a time so no two write it at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
