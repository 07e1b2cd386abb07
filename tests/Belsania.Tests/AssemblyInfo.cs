// The stand-ins (device folders, HR files, local servers) are shared by the whole run.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
