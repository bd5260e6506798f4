/*
 * Tests the example analytics manager against the in-memory store, collection manager and analysis
 * manager from the stubs. Each test seeds the shared store with memory samples or daily summaries,
 * loads the plugins into the agent and waits for the manager's first initialization notification.
 * It then calls ScoreAsync with hand-built dependency rules and compares the returned items by
 * reference with the seeded ones. The constructor points the static BasePlugin agent at each
 * test's own agent, which is why the tests run one at a time.
 */
using Torritix.GalveVex.Common.PluginInterfaces.Analytics;
using Torritix.GalveVex.Common.PluginInterfaces.Instrumentation;
using Torritix.GalveVex.Example;
using Torritix.GalveVex.Exceptions;
using Torritix.GalveVex.Sdk.Common;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Common.Utilities.BaseClasses;
using Torritix.GalveVex.Sdk.Exceptions;
using Torritix.GalveVex.Sdk.Metadata;
using Torritix.GalveVex.Stubs;

// BasePlugin.Agent is static, so the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.GalveVex.Tests
{
    public class AnalyticsManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own agent, store and
        /// list of collected samples.
        /// </summary>
        private readonly StubAgent _agent = new();
        private readonly DataManagerStub _store = new();
        /// <summary>
        /// Holds every sample the collect function returns, so a test can tell a sample collected
        /// now from a saved one being reused.
        /// </summary>
        private readonly List<MemorySample> _collected = [];
        private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.Today);
        /// <summary>
        /// Local midnight at the start of today; seeded timestamps and score ranges are offsets
        /// from it.
        /// </summary>
        private readonly DateTimeOffset _midnight = new(DateTime.Today);

        public AnalyticsManagerTests() => BasePlugin.Agent = _agent;

        [Fact]
        public async Task TurnsReadyOnlyOnceTheCollectionManagerIsLoaded()
        {
            _agent.Load(_store);
            _agent.Load(new HealthReportProducer());
            var manager = new ExampleAnalyticsManager(new AnalysisManagerStub(_store, (_, _) => []));
            // Subscribing before Load matters because Load calls Start synchronously, so the
            // notification could be raised before a later subscription.
            var ready = WhenReady(manager);
            _agent.Load(manager);

            // With no collection manager loaded yet, the manager is expected to stay Initializing
            // after this pause.
            await Task.Delay(300);
            Assert.False(ready.IsCompleted);
            Assert.Equal(InitializationState.Initializing, await manager.GetCurrentInitializationStateAsync());

            // Loading the collection manager is what should complete initialization; the 10-second
            // wait keeps the test from hanging if it never does.
            _agent.Load(new CollectionManagerStub(_store, TimeSpan.FromHours(1), _ => null));
            Assert.Equal(InitializationState.Ready, await ready.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(InitializationState.Ready, await manager.GetCurrentInitializationStateAsync());
        }

        [Fact]
        public async Task RefusesToScoreBeforeTheDataPluginsAreFound()
        {
            var manager = new ExampleAnalyticsManager(new AnalysisManagerStub(_store, (_, _) => []));
            // Nothing is loaded into the agent here, so the manager cannot find its data plugins.
            await Assert.ThrowsAsync<PluginNotReadyException>(() =>
                manager.ScoreAsync(Rules(Collection(RetrievalOptions.SavedHistorical)), _midnight.AddDays(-1), _midnight, default));
        }

        [Fact]
        public async Task GathersSavedCollectionSamplesByRetrievalOption()
        {
            // This sample is three days back, before the two-day range used below, so no
            // expectation includes it.
            Seed(_midnight.AddDays(-3));
            // Its WorkingSetBytes is null, and Gather checks that it never appears in any result.
            var empty = Seed(_midnight.AddHours(-45), empty: true);
            var a = Seed(_midnight.AddHours(-40));
            var i1 = Seed(_midnight.AddHours(-30), TimeSpan.FromHours(1));
            var b1 = Seed(_midnight.AddHours(-4));
            // Shares b1's collection id, so the two count as one collection.
            var b2 = Seed(_midnight.AddHours(-3), collection: b1.CollectionId);
            var i2 = Seed(_midnight.AddHours(-2), TimeSpan.FromHours(1));
            var manager = await StartAsync();

            // Scores one rule over the two days before midnight and returns the MemorySample data
            // in the order received.
            async Task<IEnumerable<IDatatypeItem>> Gather(CollectionDependencyRule rule)
            {
                var (_, samples) = await manager.ScoreAsync(Rules(rule), _midnight.AddDays(-2), _midnight, default);
                Assert.DoesNotContain(samples[typeof(MemorySample)], s => s.Data == empty);
                return samples[typeof(MemorySample)].Select(s => s.Data);
            }

            Assert.Equal([a, b1, b2], await Gather(Collection(RetrievalOptions.SavedHistorical)));
            Assert.Equal([i1, i2], await Gather(Collection(RetrievalOptions.SavedHistoricalFixed)));
            // Expected as the two newest collections, i2 and then the collection formed by b1 and
            // b2.
            Assert.Equal([i2, b1, b2], await Gather(Collection(RetrievalOptions.SavedHistoricalCount, requested: 2)));
            Assert.Equal([i1, i2], await Gather(Collection(RetrievalOptions.SavedHistoricalDaily, days: 2)));
        }

        [Fact]
        public async Task CurrentSampleIsReusedWithinTheDefaultAgeAndCollectedBeyondTheRulesAge()
        {
            // Ten minutes old, inside the collection manager's one-hour default age.
            var recent = Seed(DateTimeOffset.Now.AddMinutes(-10));
            var manager = await StartAsync();

            async Task<SampleData> Current(DependencyAge maxAge)
            {
                var rule = Collection(RetrievalOptions.SavedCurrent, maxAge: maxAge);
                var (_, samples) = await manager.ScoreAsync(Rules(rule), _midnight, DateTimeOffset.Now, default);
                return Assert.Single(samples[typeof(MemorySample)]);
            }

            // With Auto age the saved sample is expected back and nothing collected.
            Assert.Equal(new SampleData(recent, RetrievalOptions.SavedCurrent), await Current(DependencyAge.Auto));
            Assert.Empty(_collected);
            // A one-minute age excludes the ten-minute-old sample, so the collect function runs
            // and records a new sample.
            var fresh = await Current(new DependencyAge(TimeSpan.FromMinutes(1)));
            Assert.Equal(new SampleData(Assert.Single(_collected), RetrievalOptions.SavedCurrent), fresh);
        }

        [Fact]
        public async Task UsesSavedAnalysesRunsMissingOnesAndSkipsInsufficientDays()
        {
            var saved = new DailyMemorySummary { AverageWorkingSetBytes = 1 };
            // One hour past midnight three days ago, inside the range scored below.
            _store.Save(DailyMemorySummary.Id, _midnight.AddDays(-3).AddHours(1), saved);
            var created = new DailyMemorySummary { AverageWorkingSetBytes = 2 };
            List<DateOnly> runs = [];
            var manager = await StartAsync((_, d) =>
            {
                runs.Add(d);
                return d == Today.AddDays(-2) ? throw new InsufficientAnalyticsDependenciesException("none") : [created];
            });

            // Ending one second before midnight covers three whole days and leaves today out of
            // the range.
            var (_, samples) = await manager.ScoreAsync(Rules(Analysis()), _midnight.AddDays(-3), _midnight.AddSeconds(-1), default);

            // Only the two days without a saved summary are analysed; the day that throws is
            // skipped rather than failing the score.
            Assert.Equal([Today.AddDays(-2), Today.AddDays(-1)], runs);
            Assert.Equal([saved, created], samples[typeof(DailyMemorySummary)].Select(s => s.Data));
        }

        [Fact]
        public async Task ScoresFollowTheCommentedExamples()
        {
            Seed(_midnight.AddHours(-3));
            Seed(_midnight.AddHours(-2.5));
            var hourAgo = _midnight.AddHours(-1);
            Seed(hourAgo, TimeSpan.FromMinutes(20));
            Seed(hourAgo.AddMinutes(20), TimeSpan.FromMinutes(20));
            Seed(_midnight.AddMinutes(-10), TimeSpan.FromMinutes(20));
            var manager = await StartAsync((_, d) => d == Today.AddDays(-1) ? [new DailyMemorySummary { AverageWorkingSetBytes = 1 }] : []);

            var rules = Rules(Collection(RetrievalOptions.SavedHistorical, minimum: 1),
                Collection(RetrievalOptions.SavedHistoricalCount, requested: 4),
                Collection(RetrievalOptions.SavedHistoricalFixed));
            Assert.Equal(0.5, (await manager.ScoreAsync(rules, _midnight.AddHours(-3.5), _midnight.AddHours(-2), default)).Score);
            var fixedRule = Rules(Collection(RetrievalOptions.SavedHistoricalFixed));
            // 3000 of 3600 seconds: the 20-minute intervals starting 60 and 40 minutes before
            // midnight lie fully in range, and of the one starting 10 minutes before only 10
            // minutes do.
            Assert.Equal(3000.0 / 3600, (await manager.ScoreAsync(fixedRule, hourAgo, _midnight, default)).Score, 6);
            // The range reaches back to noon two days ago, touching two days, and only yesterday
            // yields a summary, hence 0.5.
            Assert.Equal(0.5, (await manager.ScoreAsync(Rules(Analysis()), _midnight.AddHours(-36), _midnight, default)).Score);
        }

        [Fact]
        public async Task ValidatesTheTimeRange()
        {
            var manager = await StartAsync();
            var rules = Rules(Collection(RetrievalOptions.SavedHistoricalFixed));
            var now = DateTimeOffset.Now;
            var nextMidnight = _midnight.AddDays(1);

            // Rejected because the end precedes the start.
            await Assert.ThrowsAsync<ArgumentException>(() => manager.ScoreAsync(rules, now, now.AddHours(-1), default));
            // Rejected because the start lies in the future.
            await Assert.ThrowsAsync<ArgumentException>(() => manager.ScoreAsync(rules, now.AddMinutes(1), now.AddMinutes(2), default));
            // Rejected because the end passes the next midnight; ending exactly at it is accepted.
            await Assert.ThrowsAsync<ArgumentException>(() => manager.ScoreAsync(rules, now, nextMidnight.AddSeconds(1), default));
            Assert.Equal(0, (await manager.ScoreAsync(rules, now, nextMidnight, default)).Score);
        }

        [Fact]
        public async Task StoppingTheAgentCancelsARunningScore()
        {
            // Stopping the agent from inside the analysis stops every plugin that has a controlled
            // lifetime while a score is running.
            var manager = await StartAsync((_, _) =>
            {
                _agent.Stop();
                return [new DailyMemorySummary { AverageWorkingSetBytes = 1 }];
            });

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
                manager.ScoreAsync(Rules(Analysis()), _midnight.AddDays(-1), _midnight, default));
        }

        /// <summary>
        ///     Loads the stand-ins, a producer and a manager into the agent, as the example does, and waits for Ready
        /// </summary>
        private async Task<ExampleAnalyticsManager> StartAsync(Func<DatatypeId, DateOnly, IEnumerable<IDatatypeItem>>? analyse = null)
        {
            // By default the analysis yields no results for any day.
            var manager = new ExampleAnalyticsManager(new AnalysisManagerStub(_store, analyse ?? ((_, _) => [])));
            var ready = WhenReady(manager);
            _agent.Load(_store);
            // One hour is the default age, and every collected sample is stamped with the current
            // time.
            _agent.Load(new CollectionManagerStub(_store, TimeSpan.FromHours(1), _ =>
            {
                _collected.Add(new MemorySample { Timestamp = DateTimeOffset.Now, WorkingSetBytes = 1 });
                return _collected[^1];
            }));
            _agent.Load(new HealthReportProducer());
            _agent.Load(manager);
            await ready.WaitAsync(TimeSpan.FromSeconds(10));
            return manager;
        }

        private static Task<InitializationState> WhenReady(ExampleAnalyticsManager manager)
        {
            // Continuations run asynchronously, so awaiting code does not run inline inside the
            // notification handler.
            var ready = new TaskCompletionSource<InitializationState>(TaskCreationOptions.RunContinuationsAsynchronously);
            // TrySetResult keeps only the first state reported, so waiting for Ready means
            // expecting Ready to be that first state.
            manager.InitializationStateNotification += (_, e) => ready.TrySetResult(e.CurrentState);
            return ready.Task;
        }

        private MemorySample Seed(DateTimeOffset at, TimeSpan? interval = null, CollectionId? collection = null, bool empty = false)
        {
            // A new collection id is used unless one is given, so each seeded sample forms its own
            // collection by default.
            var sample = new MemorySample
            {
                Timestamp = at, Interval = interval, CollectionId = collection ?? new(Guid.NewGuid()), WorkingSetBytes = empty ? null : 1
            };
            _store.Save(MemorySample.Id, at, sample);
            return sample;
        }

        /// <summary>
        /// Defaults to no minimum, no requested count, days taken from the time range, and Auto
        /// age.
        /// </summary>
        private static CollectionDependencyRule Collection(RetrievalOptions options, int minimum = 0, int requested = 0, int days = -1,
            DependencyAge? maxAge = null) => new()
        {
            DatatypeType = typeof(MemorySample), RetrievalOptions = options, MinimumRequiredSamples = minimum, SamplesRequested = requested,
            DaysRequested = days, MaxAge = maxAge ?? DependencyAge.Auto
        };

        private static AnalysisDependencyRule Analysis() => new() { DatatypeType = typeof(DailyMemorySummary) };

        /// <summary>
        /// Wraps the rules in the metadata form ScoreAsync takes.
        /// </summary>
        private static AnalysisDatatypeMetadata Rules(params DependencyRule[] rules) => new() { DependencyRules = rules };
    }
}
