// Much of the library is static (singletons, pools, MessageService.shared, Application flags), so
// the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
