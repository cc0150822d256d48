using Xunit;

// WinForms and the native stand-ins keep process-wide state: run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
