// The framework keeps its state in singletons and the dialogs share one UI thread, so the tests
// run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
