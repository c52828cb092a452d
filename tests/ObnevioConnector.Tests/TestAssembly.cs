// Under Mono, windows, fonts, message boxes and the first use of the settings are not safe from two test threads;
// the tests also share the repository store's folder, the screen and the machine's time zone.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
