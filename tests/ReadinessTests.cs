using Torritix.GalveVex.Example;
using Torritix.GalveVex.Sdk.Common;
using Torritix.GalveVex.Sdk.Common.Utilities.BaseClasses;
using Torritix.GalveVex.Stubs;

// BasePlugin.Agent is static, so the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.GalveVex.Tests
{
    public class ReadinessTests
    {
        [Fact]
        public async Task TurnsReadyOnlyOnceTheCollectionManagerIsLoaded()
        {
            var agent = new StubAgent();
            BasePlugin.Agent = agent;
            var store = new DataManagerStub();
            agent.Load(store);
            agent.Load(new HealthReportProducer());

            var manager = new ExampleAnalyticsManager(new AnalysisManagerStub(store, (_, _) => []));
            var ready = new TaskCompletionSource<InitializationState>(TaskCreationOptions.RunContinuationsAsynchronously);
            manager.InitializationStateNotification += (_, e) => ready.TrySetResult(e.CurrentState);
            agent.Load(manager);

            await Task.Delay(300);
            Assert.False(ready.Task.IsCompleted);
            Assert.Equal(InitializationState.Initializing, await manager.GetCurrentInitializationStateAsync());

            agent.Load(new CollectionManagerStub(store, TimeSpan.FromMinutes(15), _ => null));

            Assert.Equal(InitializationState.Ready, await ready.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(InitializationState.Ready, await manager.GetCurrentInitializationStateAsync());
        }
    }
}
