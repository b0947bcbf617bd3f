// The game keeps one global PiperMain, and hosting uses a fixed port: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
