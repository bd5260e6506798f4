// The host's part: loads the stand-in plugins, the producer and the analytics manager, then scores the
// producer's dependencies.
using Torritix.GalveVex.Common.Utilities.Extensions;
using Torritix.GalveVex.Example;
using Torritix.GalveVex.Exceptions;
using Torritix.GalveVex.Sdk.Common;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Common.Utilities.BaseClasses;
using Torritix.GalveVex.Stubs;

var agent = new StubAgent();
BasePlugin.Agent = agent;

// Two days of samples: every four hours a point sample, and two hours later one that covers an hour
var now = DateTimeOffset.Now;
var store = new DataManagerStub();
for (var at = now.AddDays(-2); at < now; at = at.AddHours(4))
{
    store.Save(MemorySample.Id, at, new MemorySample { Timestamp = at, WorkingSetBytes = 100_000_000 + at.Hour * 1_000_000 });
    var start = at.AddHours(2);
    store.Save(MemorySample.Id, start, new MemorySample { Timestamp = start, Interval = TimeSpan.FromHours(1), WorkingSetBytes = 120_000_000 });
}

// The daily summary is the average of the day's point samples
IEnumerable<IDatatypeItem> Summarize(DatatypeId datatypeId, DateOnly day)
{
    var dayStart = day.ToLocalMidnight(DateTimeOffset.Now.GetLocalUtcOffset());
    var points = store.RetrieveSavedCollectionDataWithIdsAsync(MemorySample.Id, ItemId.All, dayStart, dayStart.AddDays(1).AddTicks(-1), default)
        .ToEnumerable()
        .Select(x => x.Item2)
        .OfType<MemorySample>()
        .Where(x => x.Interval is null && !x.IsEmpty())
        .ToList();
    if (points.Count == 0)
    {
        throw new InsufficientAnalyticsDependenciesException($"No memory samples on {day}");
    }

    return [new DailyMemorySummary { AverageWorkingSetBytes = points.Average(x => x.WorkingSetBytes) }];
}

var producer = new HealthReportProducer();
agent.Load(store);
agent.Load(new CollectionManagerStub(store, TimeSpan.FromMinutes(15),
    _ => new MemorySample { Timestamp = DateTimeOffset.Now, WorkingSetBytes = Environment.WorkingSet }));
var analysisManager = new AnalysisManagerStub(store, Summarize);
agent.Load(analysisManager);
agent.Load(producer);

var manager = new ExampleAnalyticsManager(analysisManager);
var ready = new TaskCompletionSource<InitializationState>(TaskCreationOptions.RunContinuationsAsynchronously);
manager.InitializationStateNotification += (_, e) => ready.TrySetResult(e.CurrentState);
agent.Load(manager);
if (await manager.GetCurrentInitializationStateAsync() == InitializationState.Ready)
{
    ready.TrySetResult(InitializationState.Ready);
}

Console.WriteLine($"Manager state: {await ready.Task.WaitAsync(TimeSpan.FromSeconds(10))}");

var (score, samples) = await manager.ScoreAsync(producer.Metadata, now.AddDays(-2), now, CancellationToken.None);
foreach (var (type, data) in samples)
{
    Console.WriteLine($"{type.Name}: {data.Count} samples");
}

Console.WriteLine($"Score of {producer.Metadata.Name}: {score:0.00}");

try
{
    await manager.ScoreAsync(producer.Metadata, now, now.AddDays(2), CancellationToken.None);
}
catch (ArgumentException e)
{
    Console.WriteLine($"Refused: {e.Message}");
}

agent.Stop();
