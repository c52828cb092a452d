// Under Mono, windows, fonts, message boxes and the first use of the settings are not safe from two test threads.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
