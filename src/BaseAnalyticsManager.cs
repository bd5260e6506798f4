using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using Torritix.GalveVex.Analytics.AnalysisManager.Interfaces;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Common.PluginInterfaces.Analytics;
using Torritix.GalveVex.Common.PluginInterfaces.Instrumentation;
using Torritix.GalveVex.Common.Utilities.Extensions;
using Torritix.GalveVex.Exceptions;
using Torritix.GalveVex.Instrumentation.CollectionManager.Interfaces;
using Torritix.GalveVex.Metadata;
using Torritix.GalveVex.Metadata.Interfaces;
using Torritix.GalveVex.Sdk.Common;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Common.Utilities.BaseClasses;
using Torritix.GalveVex.Sdk.Common.Utilities.Extensions;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;
using Torritix.GalveVex.Sdk.Exceptions;
using Torritix.GalveVex.Sdk.Metadata;

namespace Torritix.GalveVex.Analytics
{
    public abstract partial class BaseAnalyticsManager<TPlugin, TMetadata> :
        BaseMetadataAggregator<TPlugin, TMetadata>,
        IInitializationNotificationSupport

        where TPlugin : IMetadataProducer<TMetadata>
        where TMetadata : IDatatypeMetadata
    {
        /// <summary>
        ///     Helper for handling asynchronous launch of plugin dependencies
        /// </summary>
        private readonly PluginDependencyHelper _pluginHelper;

        /// <summary>
        ///     Helper for handling initialization of class
        /// </summary>
        private readonly InitializationNotificationSupport _notificationSupport;

        /// <summary>
        ///     Indicates if base initialization has been completed.
        /// </summary>
        private bool _baseInitialized;

        /// <summary>
        ///     Controls access to cache
        /// </summary>
        private readonly SemaphoreSlim _cacheAccess = new(1, 1);

        /// <summary>
        ///     The token source used to cancel analytics tasks when the plugin is completely disposed
        /// </summary>
        protected CancellationTokenSource _tokenSource = new();

        /// <summary>
        /// Metadata is cached per datatype type so each type is instantiated only once. Access is
        /// guarded by _cacheAccess.
        /// </summary>
        private readonly Dictionary<Type, ICollectionDatatypeMetadata> _collectionDependencyMetadataCache = [];

        private readonly Dictionary<Type, IAnalysisDatatypeMetadata> _analysisDependencyMetadataCache = [];

        /// <summary>
        /// This fixed app id identifies this component in every collection and daily analysis
        /// request it makes.
        /// </summary>
        protected readonly ClientAppId _analyticsAppId = new("{7e2aac25-4019-4aa7-a734-0e9e7470ed93}");

        protected abstract IAnalysisManager GetAnalysisManager();

        /// <summary>
        /// These stay null until the plugin helper has found each plugin. The data-gathering
        /// methods check for that before use.
        /// </summary>
        protected Torritix.GalveVex.Instrumentation.IDataManager? _instrumentationDm =>
            _pluginHelper.GetPlugin<Torritix.GalveVex.Instrumentation.IDataManager>();

        protected Torritix.GalveVex.Analytics.IDataManager? _analyticsDm =>
            _pluginHelper.GetPlugin<Torritix.GalveVex.Analytics.IDataManager>();

        protected ICollectionManager? _collectionManager =>
            _pluginHelper.GetPlugin<ICollectionManager>();

        /// <summary>
        /// Readiness needs the base aggregator to be ready, all three data plugins to be found, and
        /// at least one started plugin. The conditions are rechecked whenever a watched plugin or
        /// the base reports Ready.
        /// </summary>
        protected BaseAnalyticsManager(string logId)
            : base(logId, PluginLoadBehavior.Imported)
        {
            // Create Helper for asynchronous launch of plugins
            _pluginHelper = new(_agent, _log, [typeof(Torritix.GalveVex.Instrumentation.IDataManager), typeof(ICollectionManager), typeof(Torritix.GalveVex.Analytics.IDataManager)], e =>
                {
                    // Wait until these plugins show up up but ignore other plugins
                    if (e.CurrentState == InitializationState.Ready)
                    {
                        // Record that all dependencies are signaled.
                        if (_notificationSupport.InitializationConditionsMet())
                        {
                            // Any one plugin becoming Ready can complete the set, so all
                            // conditions are checked again each time.
                            _notificationSupport.SignalInitialization();
                        }
                    }
                });

            // Create Helper for handling events
            _notificationSupport = new(this, _log, [
                // Make sure base is ready
                () => _baseInitialized,

                // Check other plugins
                () => _instrumentationDm != null,
                () => _analyticsDm != null,
                () => _collectionManager != null,
                () => StartedPlugins?.Any() == true
            ]);
            // Forwards this helper's readiness notifications to this class's own subscribers.
            _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification.SafeInvoke(s, e);


            // Listen for and also check current state
            _ = Task.Run(async () =>
            {
                // The handler is subscribed before the current state is read, so a Ready that
                // arrives in between is not missed. A double report is harmless because
                // OnBaseInitialized acts only once.
                base.InitializationStateNotification += (s, e) => OnBaseInitialized(e.CurrentState);
                if (await base.GetCurrentInitializationStateAsync() == InitializationState.Ready)
                {
                    OnBaseInitialized(InitializationState.Ready);
                }
            });
        }

        /// <summary>
        ///     Executes when the plugin has been started by the agent
        /// </summary>
        /// <remarks>
        ///     This is the override point for children that want to perform some action when starting.
        ///     Children should not implement IControlledLifetime directly, instead implement
        ///     this method.
        /// </remarks>
        protected virtual void OnStart()
        {
        }

        /// <summary>
        ///     Executes when the plugin has been stopped by the agent
        /// </summary>
        /// <remarks>
        ///     This is the override point for children that want to perform some action when stopping.
        ///     Children should not implement IControlledLifetime directly, instead implement
        ///     this method.
        /// </remarks>
        protected virtual void OnStop()
        {
            // Cancelling here ends every task that uses a token from LinkToken.
            _tokenSource.Cancel();
            _tokenSource.Dispose();
        }

        /// <summary>
        ///     Creates a cancellation token source linked to the plugin stop event
        /// </summary>
        /// <remarks>
        ///     Calling <see cref="CancellationTokenSource.Cancel()" /> on the linked source disposes the linked source
        ///     but does *not* dispose nor cancel the primary plugin token.
        /// </remarks>
        /// <param name="ct">The additional source to link to</param>
        /// <returns>The token source that is a combination of the plugin stop source and the parameter</returns>
        protected CancellationTokenSource LinkToken(CancellationToken ct) =>
            CancellationTokenSource.CreateLinkedTokenSource(_tokenSource.Token, ct);

        #region Compute score

        /// <summary>
        /// Returns a completeness rating from 0 to 1. Each dependency rule adds between 0 and 1,
        /// and the total is divided by the number of rules. For example, three rules scoring 1, 0.5
        /// and 0 give 0.5. Every rule's DatatypeType must already be a key in samples, or the
        /// lookup throws.
        /// </summary>
        protected double ComputeScore(IDependencyRules metadata, DateTimeOffset fromTime, DateTimeOffset toTime,
            Dictionary<Type, List<DependencySample>> samples)
        {
            // Samples are counted as distinct by their collection id, so several items from one
            // collection count once.
            CollectionDatatypeItemComparer<CollectionId> comparer = new("CollectionId");

            var collectionRules = metadata.DependencyRules
                .Select(r => r.AsNonGeneric())
                .OfType<CollectionDependencyRule>();

            var analysisRules = metadata.DependencyRules
                .Select(r => r.AsNonGeneric())
                .OfType<AnalysisDependencyRule>();

            // SavedCurrent and SavedHistorical rules with a MinimumRequiredSamples of zero always
            // add a full 1.
            double score = 0;

            // Get at least minimum number needed
            score += collectionRules
                .Where(r => r.RetrievalOptions is RetrievalOptions.SavedCurrent or RetrievalOptions.SavedHistorical)
                .Sum(r => r.MinimumRequiredSamples != 0 ? ComputeScoreMinimum(samples[r.DatatypeType], r.MinimumRequiredSamples, comparer) : 1);

            var fixedHistorical = collectionRules.Where(r => r.RetrievalOptions == RetrievalOptions.SavedHistoricalFixed);

            if (fixedHistorical.Any())
            {
                // Determine closest item to target
                double range = (toTime - fromTime).TotalSeconds;
                score += fixedHistorical.Sum(r => ComputeScoreFixed(samples[r.DatatypeType], range, toTime, comparer));
            }

            // Get at least desired number
            var countHistorical = collectionRules.Where(r => r.RetrievalOptions == RetrievalOptions.SavedHistoricalCount);
            score += countHistorical.Sum(r =>
                r.SamplesRequested != 0 ? ComputeScoreCount(samples[r.DatatypeType], r.SamplesRequested, comparer) : 1);

            // Require new data
            var retrieveInterval = collectionRules.Where(r => r.RetrievalOptions == RetrievalOptions.LiveCollectInterval);
            // A LiveCollectInterval rule scores all or nothing: 1 if any sample arrived, otherwise
            // 0.
            score += retrieveInterval.Sum(r => samples[r.DatatypeType].Count != 0 ? 1 : 0);


            // Analysis rules score by the number of samples against the number of days requested.
            score += analysisRules.Sum(r => ComputeScore(samples[r.DatatypeType], fromTime, toTime, r.DaysRequested));

            // Normalize to rule count
            score /= metadata.DependencyRules.Count(); 
            return score;
        }

        /// <summary>
        /// Counts distinct collections that have no Interval, divided by the minimum required and
        /// capped at 1. For example, 3 distinct collections against a minimum of 5 gives 0.6, and 8
        /// against 5 gives 1.
        /// </summary>
        private static double ComputeScoreMinimum(
            IEnumerable<DependencySample> s, int minimumRequiredSamples, IEqualityComparer<ICollectionDatatypeItem> comparer) =>
            Math.Clamp(
                s.Where(d => d.Flag is RetrievalOptions.SavedCurrent or RetrievalOptions.SavedHistorical && d.Data is ICollectionDatatypeItem)
                    .Select(x => x.Data as ICollectionDatatypeItem)
                    .Where(e => e.Interval is null)
                    .Distinct(comparer).Count() / ((double) minimumRequiredSamples), 0, 1);

        /// <summary>
        /// Counts distinct collections flagged SavedHistoricalCount against the requested count,
        /// capped at 1. For example, 2 of 4 gives 0.5.
        /// </summary>
        private static double ComputeScoreCount(
            IEnumerable<DependencySample> s, int numberExpectedSamples, IEqualityComparer<ICollectionDatatypeItem> comparer) =>
            Math.Clamp(
                s
                    .Where(d => d.Flag == RetrievalOptions.SavedHistoricalCount && d.Data is ICollectionDatatypeItem)
                    .Select(x => x.Data as ICollectionDatatypeItem)
                    .Distinct(comparer).Count() / (double) numberExpectedSamples, 0, 1);

        /// <summary>
        /// Measures how much of the range is covered by the intervals of the collected items. Every
        /// item except the last adds its full interval. The last item adds only the time up to the
        /// end of the range. For example, over a 3600 s range, items of 1200 s and 1200 s plus a
        /// last item of 1200 s that started 600 s before the end give (1200+1200+600)/3600 ≈ 0.83.
        /// </summary>
        private static double ComputeScoreFixed(
            IEnumerable<DependencySample> s, double rangeSeconds, DateTimeOffset to, IEqualityComparer<ICollectionDatatypeItem> comparer)
        {
            // Only items that have an Interval take part here. Items are de-duplicated per
            // collection.
            var data = s
                    .Where(d => d.Data is ICollectionDatatypeItem)
                    .Select(x => x.Data as ICollectionDatatypeItem)
                    .Where(e => e.Interval is not null)
                    .Distinct(comparer)
                .ToArray();

            // if there is no data, then return 0
            if (!data.Any())
            {
                return 0;
            }

            // The most recent sample may reach past the end of the range,
            // so only count its interval up to the end of the range
            return Math.Clamp((data[..^1].DefaultIfEmpty().Sum(d => d?.Interval?.TotalSeconds ?? 0) +
                               Math.Min(data[^1]?.Interval!.Value.TotalSeconds ?? 0, (to - data[^1]!.Timestamp).TotalSeconds)) / rangeSeconds, 0,
                1);
        }

        private static double ComputeScore(
            IEnumerable<DependencySample> s, DateTimeOffset from, DateTimeOffset to, int daysRequested)
        {
            // When daysRequested is -1, the day count comes from the time range, rounded up, with
            // 1 as the fallback when either bound is default. For example, a range of 36 hours
            // counts as 2 days.
            var count = s.Count();

            // Assume asking for 1 day of analysis
            double requestedDays = daysRequested != -1 ? daysRequested : from == default || to == default ? 1 : Math.Ceiling((to - from).TotalDays);
            // A zero-day request is satisfied by any single sample, which avoids dividing by zero.
            if (requestedDays == 0)
            {
                return count > 0 ? 1 : 0;
            }

            // Don't exceed 1
            return Math.Clamp(count / requestedDays, 0, 1);
        }

        /// <summary>
        /// Returns the earlier of the two times.
        /// </summary>
        internal static DateTimeOffset Min(DateTimeOffset a, DateTimeOffset b) =>
            a < b ? a : b;

        #endregion

        /// <summary>
        ///     Returns a dictionary of samples that is used to compute the score
        /// </summary>
        /// <returns></returns>
        protected async Task<Dictionary<(Type, DatatypeId), List<DependencySample>>>
            GetDependencySamplesAsync(IDependencyRules metadata, DateTimeOffset from, DateTimeOffset to, CancellationToken ct)
        {
            // Fails fast with a not-ready error instead of a null reference partway through the
            // retrieval.
            if (_instrumentationDm == null)
            {
                throw new PluginNotReadyException("No IDataManager plugins have been found yet");
            }

            if (_collectionManager == null)
            {
                throw new PluginNotReadyException("No ICollectionManager plugins have been found yet");
            }

            // Maps the type -> (actual type, its id)
            Dictionary<(Type, DatatypeId), List<DependencySample>> typeToSamples = [];

            // Need to make one retrieval for each rule type unfortunately
            // because they can all have different retrieval options.

            foreach (var rule in metadata.DependencyRules)
            {
                var nonGeneric = rule.AsNonGeneric();
                if (nonGeneric is CollectionDependencyRule datatypeRule)
                {
                    // Get the type for T
                    ICollectionDatatypeMetadata? collectionDatatypeMetadata = null;
                    // The caches are plain dictionaries shared across concurrent calls, so lookup
                    // and insert happen under the semaphore.
                    using (await _cacheAccess.DisposableWaitAsync(ct))
                    {
                        if (!_collectionDependencyMetadataCache.TryGetValue(datatypeRule.DatatypeType, out collectionDatatypeMetadata))
                        {
                            // The dependency type is instantiated with its parameterless
                            // constructor only to read its metadata.
                            collectionDatatypeMetadata = ((IMetadataProvider<CollectionDatatypeMetadata>)Activator.CreateInstance(rule.DatatypeType)!).Metadata;
                            _collectionDependencyMetadataCache.Add(rule.DatatypeType, collectionDatatypeMetadata);
                        }
                    }

                    // Samples are grouped by the pair of dependency type and datatype id, so rules
                    // for the same type share one list.
                    var key = (rule.DatatypeType, collectionDatatypeMetadata.DatatypeId);
                    List<DependencySample> samples = [];

                    if (datatypeRule.NeedsHistoricalRetrieval)
                    {
                        samples.AddRange(await RetrieveSavedCollectionDependenciesAsync(collectionDatatypeMetadata, datatypeRule));
                    }

                    if (datatypeRule.NeedsCurrentRetrieval)
                    {
                        samples.AddRange(await TryLoadCurrentCollectionData(collectionDatatypeMetadata, datatypeRule));
                    }

                    if (datatypeRule.ShouldSubscribe)
                    {
                        samples.AddRange(await TryLoadCurrentCollectionData(collectionDatatypeMetadata, datatypeRule));
                    }

                    // Combine the results (but filter out empty lines)
                    typeToSamples.TryAdd(key, []);
                    // Items whose data is empty are dropped before scoring.
                    typeToSamples[key].AddRange(samples.Where(s => !s.Data.IsEmpty()));
                }

                // We are getting data that is an analysis result
                if (nonGeneric is AnalysisDependencyRule analysisRule)
                {
                    // Typecast isn't important
                    IAnalysisDatatypeMetadata? analysisDatatypeMetadata = null;
                    using (await _cacheAccess.DisposableWaitAsync(ct))
                    {
                        if (!_analysisDependencyMetadataCache.TryGetValue(analysisRule.DatatypeType, out analysisDatatypeMetadata))
                        {
                            analysisDatatypeMetadata = ((IMetadataProvider<AnalysisDatatypeMetadata>)Activator.CreateInstance(analysisRule.DatatypeType)!).Metadata;
                            _analysisDependencyMetadataCache.Add(analysisRule.DatatypeType, analysisDatatypeMetadata);
                        }
                    }

                    var key = (rule.DatatypeType, analysisDatatypeMetadata.DatatypeId);
                    typeToSamples.TryAdd(key, []);

                    var analysisManager = GetAnalysisManager();

                    // The start is the earlier of from and DaysRequested days before to, so the
                    // requested days are always covered. For example, with to on day 10, from on
                    // day 9 and DaysRequested 3, the start is day 7. When DaysRequested is -1, the
                    // start is simply from.
                    var start = rule.DaysRequested == -1
                        ? from
                        : Min(to.AddDays(-rule.DaysRequested), from);
                    // The start's own day is prepended so that the first day is included as well.
                    foreach (var day in start.DayRangeExclusive(to).Prepend(start.ToDateOnly()))
                    {
                        try
                        {
                            var analysisData = await RetrieveSavedAnalysisDependencyAsync(analysisDatatypeMetadata, day, analysisRule);
                            // Saved results for the day are preferred. The daily analysis runs
                            // only when nothing is saved, and an empty result counts as no data.
                            var analysisResults = analysisData != null && analysisData.Any()
                                ? analysisData
                                : await CreateAnalysisDependencyAsync(analysisManager, analysisDatatypeMetadata, day, analysisRule) is { } created && created.Any() ? created : null;

                            if (analysisResults == null)
                            {
                                _log.Warning($"No data retrieved for {analysisDatatypeMetadata.Name} for day {day}");
                                // The key already exists, so a day with no data leaves an empty
                                // list rather than a missing entry.
                                typeToSamples[key].AddRange(Enumerable.Empty<DependencySample>());
                                continue;
                            }

                            // Filter empty data
                            typeToSamples[key].AddRange(analysisResults.Where(s => !s.Data.IsEmpty()));
                        }
                        catch (InsufficientAnalyticsDependenciesException)
                        {
                            // A day whose own dependencies are insufficient is skipped, and the
                            // remaining days are still processed.
                            _log.Debug($"No {key.Item1.Name} Analysis Datatype dependency for {day}");
                        }
                    }
                }
            }

            return typeToSamples;

            // Reads saved collection data according to the rule's retrieval option
            async Task<IEnumerable<DependencySample>> RetrieveSavedCollectionDependenciesAsync(
                ICollectionDatatypeMetadata collectionMetadata, CollectionDependencyRule collectionRule)
            {
                var options = collectionRule.RetrievalOptions;
                // Day boundaries are local midnights, using the current local offset.
                var localOffset = DateTimeOffset.Now.GetLocalUtcOffset();

                // Only the saved-history options are handled here. Any other option throws
                // ArgumentException.
                return options switch
                {
                    RetrievalOptions.SavedHistoricalFixed or RetrievalOptions.SavedHistorical => await _instrumentationDm!
                        .RetrieveSavedCollectionDataWithIdsAsync(collectionMetadata.DatatypeId, ItemId.All, from, to, ct)
                        .Where(x => IsRetrievable(x, options))
                        .Select(x => DependencySample.FromDependencies(x, options))
                        .ToListAsync(ct),

                    // Most recent collections, up to the requested number
                    RetrievalOptions.SavedHistoricalCount => await _instrumentationDm!
                        .RetrieveSavedCollectionDataWithIdsAsync(collectionMetadata.DatatypeId, ItemId.All, from, to, ct)
                        .GroupBy(x => x.Item2.CollectionId)
                        .OrderByDescendingAwait(async x => await x.MaxAsync(y => y.Item2.Timestamp))
                        .Take(collectionRule.SamplesRequested)
                        .SelectMany(x => x)
                        .Select(x => DependencySample.FromDependencies(x, options))
                        .ToListAsync(ct),

                    // Everything within the requested days, newest first
                    RetrievalOptions.SavedHistoricalDays => await _instrumentationDm!
                        .RetrieveSavedCollectionDataWithIdsAsync(collectionMetadata.DatatypeId, ItemId.All,
                            to.ToDateOnly().AddDays(-collectionRule.DaysRequested).ToLocalMidnight(localOffset), to, ct)
                        .OrderByDescending(x => x.Item2.Timestamp)
                        .Select(x => DependencySample.FromDependencies(x, options))
                        .ToListAsync(ct),

                    // Latest sample of each of the requested days
                    RetrievalOptions.SavedHistoricalDaily => await _instrumentationDm!
                        .RetrieveSavedCollectionDataWithIdsAsync(collectionMetadata.DatatypeId, ItemId.All,
                            to.ToDateOnly().AddDays(-collectionRule.DaysRequested).ToLocalMidnight(localOffset), to, ct)
                        .GroupBy(x => x.Item2.Timestamp.ToDateOnly())
                        .SelectAwait(async grp => await grp.OrderByDescending(x => x.Item2.Timestamp).FirstOrDefaultAsync())
                        .Select(x => DependencySample.FromDependencies(x, options))
                        .ToListAsync(ct),

                    _ => throw new ArgumentException($"The retrieval option {options} is invalid for this kind of method")
                };
            }

            // Collects fresh data through the collection manager
            async Task<IEnumerable<DependencySample>> TryLoadCurrentCollectionData(
                ICollectionDatatypeMetadata collectionMetadata, CollectionDependencyRule collectionRule)
            {
                // Fresh collection goes through the collection manager. The result is tagged
                // SavedCurrent, whatever the rule's own option is.
                var fresh = await GetFreshDependencyAndIdAsync(collectionMetadata.DatatypeId, collectionRule.MaxAge, ct);
                if (fresh == null)
                {
                    return Enumerable.Empty<DependencySample>();
                }

                return fresh
                    .Where(x => x.Item2 != null)
                    .Select(x => DependencySample.FromDependencies(x, RetrievalOptions.SavedCurrent));
            }

            // Reads the saved analysis results of a single day
            async Task<IEnumerable<DependencySample>?> RetrieveSavedAnalysisDependencyAsync(
                IAnalysisDatatypeMetadata analysisMetadata, DateOnly day, AnalysisDependencyRule dependencyRule)
            {
                var localOffset = DateTimeOffset.Now.GetLocalUtcOffset();
                var dayStart = day.ToLocalMidnight(localOffset);
                // The day runs from local midnight to one second before the next local midnight,
                // so neighbouring days do not overlap.
                var dayEnd = day.AddDays(1).ToLocalMidnight(localOffset).AddSeconds(-1);

                var saved = await _analyticsDm!
                    .RetrieveSavedAnalysisDataWithIdsAsync(analysisMetadata.DatatypeId, ItemId.All, dayStart, dayEnd, ct)
                    .ToListAsync(ct);

                // Null rather than empty tells the caller to run the analysis for this day.
                if (saved?.Any() != true)
                {
                    return null;
                }

                return saved.Select(x => DependencySample.FromDependencies(x, dependencyRule.RetrievalOptions));
            }

            // Runs the daily analysis and pairs its results with their stored ids
            async Task<IEnumerable<DependencySample>> CreateAnalysisDependencyAsync(
                IAnalysisManager manager, IAnalysisDatatypeMetadata analysisMetadata, DateOnly day, AnalysisDependencyRule dependencyRule)
            {
                var results = await manager.RunDailyAnalysisAsync(_analyticsAppId, analysisMetadata.DatatypeId, ItemId.All, day, ct);
                // Ids are paired with results by position. Zip stops at the shorter of the two
                // sequences.
                var ids = await _analyticsDm!.RetrieveAnalysisDataIdsAsync(analysisMetadata.DatatypeId, results, ct).ToListAsync(ct);

                return ids.Zip(results).Select(x => DependencySample.FromDependencies(x, dependencyRule.RetrievalOptions));
            }
        }

        /// <summary>
        /// Pairs a stored id with its item and the retrieval option that produced it. Scoring
        /// filters samples by that option.
        /// </summary>
        protected record DependencySample(long Id, IDatatypeItem Data, RetrievalOptions Flag)
        {
            public SampleData ToSampleData() => new(Data, Flag);
            public static DependencySample FromDependencies((long, IDatatypeItem) retrieved, RetrievalOptions flag) =>
                new(retrieved.Item1, retrieved.Item2, flag);
        }

        /// <summary>
        /// Throws ArgumentException, and logs the message first, when the range is negative, starts
        /// in the future, or ends after the next local midnight.
        /// </summary>
        protected static void ValidateTimeParameters(DateTimeOffset fromTime, DateTimeOffset toTime, IDtpLog log)
        {
            [DoesNotReturn]
            static void Throw(string message, IDtpLog log)
            {
                log.Debug(message);
                throw new ArgumentException(message);
            }

            // Validate fromTime is behind toTime
            if (toTime.Subtract(fromTime) < TimeSpan.Zero)
            {
                Throw($"Negative time range from {fromTime} to {toTime}", log);
            }

            // Validate fromTime isn't in the future
            if (DateTimeOffset.UtcNow.Subtract(fromTime) < TimeSpan.Zero)
            {
                Throw($"Future time range from {fromTime} to {toTime}", log);
            }

            // Determine max valid dates (you can't query future analytics).
            var now = DateTimeOffset.Now;
            if (fromTime > now)
            {
                Throw($"fromTime({fromTime}) is past the current time ({now})", log);
            }

            // The latest allowed end is the coming local midnight. For example, at 14:00 on day D
            // the limit is 00:00 on day D+1.
            var max = now.ToDateOnly().AddDays(1).ToLocalMidnight(now.GetLocalUtcOffset());
            if (toTime > max)
            {
                Throw($"toTime({toTime}) cannot be past {max}", log);
            }
        }

        /// <summary>
        ///     Wrapper method for collecting an instrumentation Datatype item from CollectionManager based off the passed in CM age rule.
        /// </summary>
        /// <param name="datatypeId">Datatype id used for collection </param>
        /// <param name="maxAge">Maximum age dependency rule indicating age of the datatype</param>
        /// <param name="ct">Request cancellation token</param>
        /// <returns>Retrieved datatype or null if not found</returns>
        private async Task<IEnumerable<(long, ICollectionDatatypeItem)>> GetFreshDependencyAndIdAsync(
            DatatypeId datatypeId, DependencyAge maxAge, CancellationToken ct)
        {

            // DependencyAge.Auto uses the collection manager's default age. Any other value is
            // cast to a TimeSpan for the maximum age.
            var data = maxAge.Equals(DependencyAge.Auto)
                    ? await _collectionManager!.CollectDatatypeUsingDefaultAgeAsync(_analyticsAppId, datatypeId, ItemId.All, ct)
                    : await _collectionManager!.CollectDatatypeAsync(_analyticsAppId, datatypeId, ItemId.All, (TimeSpan)maxAge, ct);

            // Nothing collected yields an empty sequence. Otherwise each item is paired with its
            // stored id by position.
            return data is null || !data.Any() ? [] :
                (await _instrumentationDm!.RetrieveCollectionDataIdsAsync(datatypeId, data, ct).ToListAsync(ct)).Zip(data, (i, d) => (i, d));
        }

        #region IInitializationNotificationSupport

        /// <inheritdoc />
        public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

        /// <inheritdoc />
        public ValueTask<InitializationState> GetCurrentInitializationStateAsync() =>
            _notificationSupport.GetCurrentInitializationStateAsync();

        #endregion IInitializationNotificationSupport

        private void OnBaseInitialized(InitializationState state)
        {
            // Acts only on the first Ready. Later notifications and non-Ready states are ignored.
            if (_baseInitialized || state != InitializationState.Ready)
            {
                return;
            }

            // We got the ready state and we weren't previously initialized.

            // Record that all dependencies are signaled.
            _baseInitialized = true;
            if (_notificationSupport.InitializationConditionsMet())
            {
                _notificationSupport.SignalInitialization();
            }
        }
    }
}
