using Xunit;

// Serilog's static Log.Logger, the Quartz scheduler and the temp lock files are process-wide: run tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
