using Xunit;

// Windows (WinForms under Mono) are not safe to drive from several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
