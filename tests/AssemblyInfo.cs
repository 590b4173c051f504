using Xunit;

// The engine stand-in holds one scene for the whole process, so the tests run one at a time.
[assembly: Xunit.v3.Parallelization(Mode = Xunit.Sdk.ParallelMode.None)]
