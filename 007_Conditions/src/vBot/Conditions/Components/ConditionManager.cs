/*
 * Evaluates user-defined conditions on a background loop and, for each enabled condition that
 * passes its cooldown check and whose test is met, runs its list of action steps on a separate
 * task. Start launches the loop, and Stop cancels it; while the loop runs, ExecuteCondition stops
 * an action sequence before its next step once Stop has cleared the task. Settings are stored as
 * one indented JSON file per profile and character, and an older file named only after the
 * character is copied to the new name on first access. Game events about the transport and job
 * transport update shared death-tracking state under _statsLock, which the TransportPetIsDead test
 * reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using vBot.Core;
using vBot.Core.Objects;
using vBot.Core.Objects.Cos;
using vBot.Core.Objects.Quests;
using vBot.Core.Objects.Spawn;

namespace vBot.Conditions.Components;

/// <summary>
/// Manages condition execution and monitoring
/// </summary>
public static partial class ConditionManager
{
    /// <summary>
    /// LoadSettings replaces this whole object, and the loop reads it again on every pass, so a
    /// reload takes effect on the next check without restarting monitoring.
    /// </summary>
    private static ConditionSettings _settings = new ConditionSettings();
    private static DateTime _programStartTime = DateTime.Now;
    private static CancellationTokenSource _monitoringCts;
    private static Task _monitoringTask;
    private static readonly object _monitoringLock = new();
    private static bool _initialized;

    /// <summary>
    /// Nothing in this class reads it, but Stop clears it each time monitoring stops.
    /// </summary>
    private static readonly Dictionary<int, DateTime> _conditionLastExecution = new();
    private const int DAMAGE_DEBOUNCE_MS = 3000;

    // Track conditions that are currently executing
    private static readonly HashSet<int> _conditionsExecuting = new();
    /// <summary>
    /// Guards _conditionsExecuting, which is read and written both from the monitor thread and from
    /// the action tasks' finally blocks.
    /// </summary>
    private static readonly object _executionLock = new();

    // State tracking for transport pet deaths
    private static readonly object _statsLock = new();
    /// <summary>
    /// Guards _petDeathCount, _petDeathBaseline, _lastDeadPetId and _conditionPetDeathCount.
    /// </summary>
    private static int _petDeathCount;
    /// <summary>
    /// The death count at the latest game entry or transport summon; deaths at or below this value
    /// never satisfy HasTransportPetDied.
    /// </summary>
    private static int _petDeathBaseline;
    private static uint _lastDeadPetId;
    /// <summary>
    /// Maps a condition Id to the value of _petDeathCount when that condition last fired, so the
    /// same death does not fire it again.
    /// </summary>
    private static readonly Dictionary<int, int> _conditionPetDeathCount = new();

    /// <summary>
    /// Handlers get a null sender because the class is static; ConditionChanged and the executing
    /// status are raised on the monitor thread.
    /// </summary>
    public static event EventHandler<Condition> ConditionChanged;
    public static event EventHandler<string> StatusChanged;
    public static event EventHandler SettingsChanged;

    /// <summary>
    /// Gets whether monitoring is currently active
    /// </summary>
    public static bool IsRunning => _monitoringTask != null && !_monitoringTask.IsCompleted;

    public static ConditionSettings Settings => _settings;

    public static void Initialize()
    {
        // Only the first call subscribes, so calling Initialize again does not register every
        // handler twice.
        if (_initialized)
            return;
        _initialized = true;

        // Entering the game reloads settings and starts monitoring, while leaving the game or
        // losing the agent server stops it.
        EventManager.SubscribeEvent("OnEnterGame", new Action(OnEnterGame));
        EventManager.SubscribeEvent("OnLeaveGame", new Action(Stop));
        EventManager.SubscribeEvent("OnAgentServerDisconnected", new Action(Stop));
        EventManager.SubscribeEvent("OnUpdateEntityLifeState", new Action<uint>(OnEntityLifeStateChanged));
        EventManager.SubscribeEvent("OnTransportHealthChanged", new Action(OnTransportHealthChanged));
        EventManager.SubscribeEvent("OnJobTransportHealthChanged", new Action(OnJobTransportHealthChanged));
        EventManager.SubscribeEvent("OnCosUpdated", new Action<vBot.Core.Objects.Cos.Cos>(OnCosUpdated));
        EventManager.SubscribeEvent("OnSummonCos", new Action<vBot.Core.Objects.Cos.Cos>(OnCosSummoned));

        // Registers the current settings path as the display name and LoadSettings as the reload
        // callback.
        ConfigRegistry.Register("Conditions", GetDisplayName, LoadSettings);
        Log.Notify("[Condition] Initialized");
    }

    private static void OnEnterGame()
    {
        // Moves the baseline up to the current death count and forgets per-condition counts, so
        // deaths from an earlier session cannot fire a condition.
        lock (_statsLock)
        {
            _conditionPetDeathCount.Clear();
            _lastDeadPetId = 0;
            _petDeathBaseline = _petDeathCount;
        }

        // Settings must be loaded first because Start does nothing unless the loaded settings are
        // enabled.
        LoadSettings();
        Start();
    }

    private static void OnEntityLifeStateChanged(uint uniqueId)
    {
        var transport = Game.Player?.Transport;
        var jobTransport = Game.Player?.JobTransport;

        // The id is matched against both pets, and the method returns after the first match so one
        // event reports at most once.
        if (transport != null && transport.UniqueId == uniqueId && transport.State?.LifeState == LifeState.Dead)
        {
            ReportTransportState(uniqueId, "died");
            return;
        }

        if (jobTransport != null && jobTransport.UniqueId == uniqueId && jobTransport.State?.LifeState == LifeState.Dead)
            ReportTransportState(uniqueId, "died");
    }

    private static void OnTransportHealthChanged()
    {
        var transport = Game.Player?.Transport;
        if (transport != null && transport.Health <= 0)
            ReportTransportState(transport.UniqueId, "transport health depleted");
    }

    private static void OnJobTransportHealthChanged()
    {
        var jobTransport = Game.Player?.JobTransport;
        if (jobTransport != null && jobTransport.Health <= 0)
            ReportTransportState(jobTransport.UniqueId, "job transport health depleted");
    }

    private static void OnCosUpdated(vBot.Core.Objects.Cos.Cos cos)
    {
        // Only transport and job transport updates matter here; updates for any other kind of
        // companion are ignored.
        if (cos is not Transport && cos is not JobTransport)
            return;

        // Health of zero or below counts as dead; anything above it is reported as alive.
        string state = cos.Health <= 0 ? "dead" : "alive";
        ReportTransportState(cos.UniqueId, state);
    }

    private static void OnCosSummoned(vBot.Core.Objects.Cos.Cos cos)
    {
        if (cos is not Transport && cos is not JobTransport)
            return;

        // A newly summoned transport moves the baseline up so deaths of the previous pet are not
        // counted against it.
        lock (_statsLock)
        {
            _petDeathBaseline = _petDeathCount;
            _lastDeadPetId = 0;
        }
    }

    /// <summary>
    /// Checks whether a transport pet is dead or has died since the condition last ran
    /// </summary>
    private static bool HasTransportPetDied(Condition condition)
    {
        var player = Game.Player;
        if (player == null)
            return false;

        // A pet that is dead right now satisfies the test at once, without looking at the
        // counters.
        if (player.Transport != null && player.Transport.State?.LifeState == LifeState.Dead)
            return true;

        if (player.JobTransport != null && player.JobTransport.State?.LifeState == LifeState.Dead)
            return true;

        // Otherwise the count must exceed both the count saved when this condition last ran and
        // the baseline. Example: baseline 2, saved 3, count 4 gives 4 > 3, true; count 3 gives
        // false.
        lock (_statsLock)
        {
            int lastCount = _conditionPetDeathCount.TryGetValue(condition.Id, out int count) ? count : 0;
            return _petDeathCount > Math.Max(lastCount, _petDeathBaseline);
        }
    }

    private static void RecordConditionBaseline(Condition condition)
    {
        // Only TransportPetIsDead conditions keep a per-condition death count.
        if (condition.Type != ConditionType.TransportPetIsDead)
            return;

        lock (_statsLock)
        {
            _conditionPetDeathCount[condition.Id] = _petDeathCount;
        }
    }

    public static string GetDisplayName()
    {
        // Despite its name, this returns the current-format settings path, and it may copy a
        // legacy file into place as a side effect.
        return GetSettingsFilePath(true);
    }

    private static string GetSettingsReadPath()
    {
        return GetSettingsFilePath(false);
    }

    private static string GetSettingsFilePath(bool currentOnly)
    {
        string characterName = Game.Player?.Name;
        // With no player or a blank name, the files are named after "Default".
        if (string.IsNullOrWhiteSpace(characterName))
            characterName = "Default";

        char[] invalidChars = Path.GetInvalidFileNameChars();
        // Characters that are invalid in file names are stripped, and this cleaned name is used
        // only for the legacy path.
        string safeName = new string(characterName.Where(c => !invalidChars.Contains(c)).ToArray());
        if (string.IsNullOrWhiteSpace(safeName))
            safeName = "Default";

        // The current file name joins the selected profile and the raw character name with an
        // underscore, passed through FileNameHelper.Sanitize.
        string fileName = FileNameHelper.Sanitize(ProfileManager.SelectedProfile + "_" + characterName);
        string directory = Path.Combine(Kernel.BasePath, "Data", "Conditions");
        string currentPath = Path.Combine(directory, fileName + ".json");
        string legacyPath = Path.Combine(directory, safeName + ".json");

        // Migration: when only the legacy file exists and it is a different path, it is copied to
        // the current name. CopyLegacyFile never overwrites an existing file.
        if (!File.Exists(currentPath) && !PathsEqual(currentPath, legacyPath) && File.Exists(legacyPath))
            CopyLegacyFile(legacyPath, currentPath, "condition settings");

        // Reads fall back to the legacy file only when the copy above did not create the current
        // file.
        if (!currentOnly && !File.Exists(currentPath) && File.Exists(legacyPath))
            return legacyPath;

        return currentPath;
    }

    /// <summary>
    /// Starts the condition monitoring thread
    /// </summary>
    public static void Start()
    {
        // Quick check without the lock; it also keeps monitoring off when the loaded settings are
        // disabled.
        if (IsRunning || !_settings.Enabled)
            return;

        lock (_monitoringLock)
        {
            // Checked again under the lock so that two concurrent Start calls cannot launch two
            // loops.
            if (IsRunning)
                return;

            _monitoringCts = new CancellationTokenSource();
            // The loop gets its token now; the later dispose in Stop does not affect this copy of
            // the token.
            _monitoringTask = Task.Run(() => MonitorLoopAsync(_monitoringCts.Token));
            Log.Notify("[Condition] Monitoring started");
            StatusChanged?.Invoke(null, "Monitoring started");
        }
    }

    /// <summary>
    /// Stops the condition monitoring thread
    /// </summary>
    public static void Stop()
    {
        lock (_monitoringLock)
        {
            if (_monitoringCts != null)
            {
                // Cancelling wakes the loop's Task.Delay, which then ends with
                // OperationCanceledException.
                _monitoringCts.Cancel();
                _monitoringCts.Dispose();
                _monitoringCts = null;
            }

            if (_monitoringTask != null)
            {
                Task monitoringTask = _monitoringTask;
                // Clearing the field makes IsRunning false at once, which also stops running
                // action sequences before their next step.
                _monitoringTask = null;
                Task.Run(async () =>
                {
                    try
                    {
                        // Waits up to two seconds for the loop to finish on a background task, so
                        // Stop never blocks its caller; timeouts and faults are ignored.
                        await monitoringTask.WaitAsync(TimeSpan.FromSeconds(2));
                    }
                    catch
                    {
                    }
                });
            }

            Log.Notify("[Condition] Monitoring stopped");
            StatusChanged?.Invoke(null, "Monitoring stopped");
            // Runs even when nothing was running, so Stop is safe to call repeatedly from the
            // leave and disconnect events.
            _conditionLastExecution.Clear();
        }
    }

    /// <summary>
    /// Monitoring loop that checks all conditions at the configured interval
    /// </summary>
    private static async Task MonitorLoopAsync(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // Conditions are skipped while the game is not ready, but the loop keeps waiting
                // and polling.
                if (Game.Ready)
                    CheckConditions();

                await Task.Delay(_settings.CheckInterval, cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Any other exception ends the loop for good; IsRunning then becomes false until Start
            // is called again.
            Log.Error("[Condition] Monitoring error: " + ex.Message);
        }
    }

    /// <summary>
    /// Checks all enabled conditions and executes those that are met
    /// </summary>
    private static void CheckConditions()
    {
        try
        {
            List<Condition> conditions = _settings.Conditions ?? new List<Condition>();
            // ToList takes a snapshot of the enabled conditions, so the loop works on a fixed list
            // during this pass.
            var enabledConditions = conditions
                .Where(c => c != null && c.Enabled)
                .ToList();

            foreach (var condition in enabledConditions)
            {
                try
                {
                    // The cooldown is checked first, so a condition's value is not evaluated while
                    // it is cooling down or has already run once.
                    if (IsCooldownReady(condition) && IsConditionMet(condition))
                    {
                        // The death count is saved before the actions start, so the next check
                        // needs a newer death to fire again.
                        RecordConditionBaseline(condition);
                        ExecuteCondition(condition);
                    }
                }
                catch (Exception ex)
                {
                    // One failing condition is logged and the remaining conditions are still
                    // checked.
                    Log.Error("[Condition] Error executing condition " + condition.Name + ": " + ex.Message);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("[Condition] Error checking conditions: " + ex.Message);
        }
    }

    private static bool IsCooldownReady(Condition condition)
    {
        // A RunOnce condition that has fired stays blocked until ResetAllConditions clears
        // Triggered.
        if (condition.RunOnce && condition.Triggered)
            return false;

        DateTime? lastExecuted = condition.LastExecuted;
        if (lastExecuted.HasValue)
        {
            TimeSpan elapsed = DateTime.Now - lastExecuted.Value;
            // Example: CooldownSeconds 30 and a last run 12 seconds ago gives 12 < 30, so the
            // condition stays blocked.
            if (elapsed.TotalSeconds < condition.CooldownSeconds)
                return false;
        }

        return true;
    }

    private static bool IsConditionMet(Condition condition)
    {
        try
        {
            if (condition == null)
                return false;

            object value = GetConditionValue(condition);
            // A boolean value is decided here for Equal/IsTrue and NotEqual/IsFalse; other
            // operators fall through to CompareValues.
            if (value is bool flag)
            {
                if (condition.Operator == ConditionOperator.Equal || condition.Operator == ConditionOperator.IsTrue)
                    return flag;

                if (condition.Operator == ConditionOperator.NotEqual || condition.Operator == ConditionOperator.IsFalse)
                    return !flag;
            }

            string expected = condition.Value;
            // For the three active-item types, Value2 is the expected value, and it is also passed
            // as the fourth argument.
            if (condition.Type == ConditionType.ActiveItemEquippedInSlot ||
                condition.Type == ConditionType.ActiveItemOnBelt ||
                condition.Type == ConditionType.ActiveItemInBag)
                expected = condition.Value2;

            // A null expected value is passed on as an empty string.
            return CompareValues(value, condition.Operator, expected ?? string.Empty, condition.Value2);
        }
        catch (Exception ex)
        {
            string conditionName = string.IsNullOrWhiteSpace(condition?.Name) ? "Unknown" : condition.Name;
            Log.Error("[Condition] Error checking condition " + conditionName + ": " + ex.Message);
            return false;
        }
    }

    private static bool CompareNumbers(object value, string expected, Func<double, double, bool> comparer)
    {
        // Both sides are parsed with double.TryParse, and either failing makes the result false.
        if (double.TryParse(Convert.ToString(value), out double actual) && double.TryParse(expected, out double target))
            return comparer(actual, target);

        return false;
    }

    private static bool IsBetween(object value, string minimum, string maximum)
    {
        if (double.TryParse(Convert.ToString(value), out double actual) &&
            double.TryParse(minimum, out double min) &&
            double.TryParse(maximum, out double max))
        {
            // Both ends are inclusive. Example: 50 with bounds 10 and 50 is true, while 51 is
            // false.
            if (actual >= min)
                return actual <= max;

            return false;
        }

        return false;
    }

    /// <summary>
    /// Marks the condition as executed and runs its action sequence
    /// </summary>
    private static void ExecuteCondition(Condition condition)
    {
        try
        {
            lock (_executionLock)
            {
                // Add returns false when this Id is already executing, so the same condition never
                // runs two sequences at once.
                if (!_conditionsExecuting.Add(condition.Id))
                {
                    Log.Notify("[Condition] Already executing: " + condition.Name);
                    return;
                }
            }

            // The cooldown starts when the run begins, so it can lapse while a long sequence is
            // still running; checks then log "Already executing".
            condition.LastExecuted = DateTime.Now;
            condition.Triggered = true;

            string conditionName = !string.IsNullOrWhiteSpace(condition.Name)
                ? condition.Name
                : $"Condition #{condition.Id}";

            Log.Append(LogCategory.Information, "[Condition] Executing: " + conditionName);
            StatusChanged?.Invoke(null, "Executing: " + conditionName);
            ConditionChanged?.Invoke(null, condition);
            // Saving here keeps LastExecuted and Triggered across restarts before any step runs.
            SaveSettings();

            List<ActionStep> actions = GetActions(condition);
            // The steps run off the monitor thread, so a long sequence does not hold up the other
            // conditions.
            Task.Run(async () =>
            {
                try
                {
                    try
                    {
                        foreach (ActionStep action in actions)
                        {
                            // Stop or a failed loop makes IsRunning false, which aborts the
                            // sequence before its next step.
                            if (!IsRunning)
                                break;

                            await ExecuteActionAsync(action, condition);

                            if (action.DelaySeconds > 0)
                            {
                                Log.Notify($"[Condition] Waiting {action.DelaySeconds}s before next step: {condition.Name}");
                                // A step's DelaySeconds wait is not cancelable, so a stop takes
                                // effect only after the wait ends.
                                await Task.Delay(action.DelaySeconds * 1000);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("[ConditionManager] Error executing action sequence: " + ex.Message);
                    }
                }
                finally
                {
                    // The finally block always frees the Id, even when a step throws.
                    lock (_executionLock)
                    {
                        _conditionsExecuting.Remove(condition.Id);
                    }
                }
            });
        }
        catch (Exception ex)
        {
            // This frees the Id if something fails before the action task starts, for example
            // while saving.
            lock (_executionLock)
            {
                _conditionsExecuting.Remove(condition.Id);
            }
            Log.Error("[Condition] Error executing condition: " + ex.Message);
        }
    }

    /// <summary>
    /// Gets the action steps of a condition, building them from its action types if none are stored
    /// </summary>
    private static List<ActionStep> GetActions(Condition condition)
    {
        // Stored steps are returned as they are, not copied.
        if (condition.ActionSteps != null && condition.ActionSteps.Count > 0)
            return condition.ActionSteps;

        string sourceName;
        // A missing or null parameter becomes an empty string.
        if (!condition.Parameters.TryGetValue("SourceName", out object sourceValue))
            sourceName = "";
        else
            sourceName = (sourceValue != null ? Convert.ToString(sourceValue) : null) ?? "";

        string targetName;
        if (!condition.Parameters.TryGetValue("TargetName", out object targetValue))
            targetName = "";
        else
            targetName = (targetValue != null ? Convert.ToString(targetValue) : null) ?? "";

        // Without stored steps, each ActionTypes entry becomes one step that shares the same
        // source and target names and has no delay.
        return condition.ActionTypes
            .Select(type => new ActionStep
            {
                Type = type,
                SourceName = sourceName,
                TargetName = targetName,
                DelaySeconds = 0
            })
            .ToList();
    }

    /// <summary>
    /// Executes a single action step
    /// </summary>
    private static async Task ExecuteActionAsync(ActionStep action, Condition condition)
    {
        // Actions receive a new Condition holding only the Id, the Name and this step's names, not
        // the original condition's other parameters.
        var context = new Condition
        {
            Id = condition.Id,
            Name = condition.Name
        };
        context.Parameters = new Dictionary<string, object>
        {
            ["SourceName"] = action.SourceName ?? string.Empty,
            ["TargetName"] = action.TargetName ?? string.Empty
        };

        if (action.Type == ActionType.Delay)
        {
            // For a Delay step, SourceName holds the seconds. Example: "5" gives 5, while "-3" or
            // "abc" gives 0.
            int seconds = int.TryParse(action.SourceName, out int parsed) && parsed > 0 ? parsed : 0;
            await DelayAsync(condition, seconds);
            return;
        }

        if (action.Type == ActionType.WaitForCondition)
        {
            await WaitForConditionAsync(context);
            return;
        }

        // Every other action type runs synchronously through ExecuteAction.
        ExecuteAction(action.Type, context);
    }

    private static bool GetQuestByName(string questName)
    {
        var quests = Game.Player?.QuestLog?.ActiveQuests;

        // With no active quests, the result is false whatever name is asked for.
        if (quests == null || quests.Count == 0)
            return false;

        if (string.IsNullOrWhiteSpace(questName))
            return quests.Count > 0;

        // CodeName is matched case-insensitively.
        return quests.Values.Any(q => string.Equals(q.Quest?.CodeName, questName, StringComparison.OrdinalIgnoreCase));
    }

    private static bool GetActiveQuestByName(string questName)
    {
        var quests = Game.Player?.QuestLog?.ActiveQuests;

        if (quests == null || quests.Count == 0)
            return false;

        // Only quests in WAITFORREWARD or SUCCEEDED status count, and a blank name matches any of
        // them.
        return quests.Values.Any(q => GetQuestStatusCompleted(q.Status) &&
                                      (string.IsNullOrWhiteSpace(questName) ||
                                       string.Equals(q.Quest?.CodeName, questName, StringComparison.OrdinalIgnoreCase)));
    }

    private static bool GetCompleteQuestByName(string questName)
    {
        uint[] completedQuests = Game.Player?.QuestLog?.CompletedQuests;

        if (completedQuests == null || completedQuests.Length == 0)
            return false;

        if (string.IsNullOrWhiteSpace(questName))
            return completedQuests.Length > 0;

        var referenceManager = Game.ReferenceManager;
        if (referenceManager == null)
            return false;

        var quests = referenceManager.QuestData;

        // The name is resolved to a quest ID through the reference data, and that ID must appear
        // in the completed list.
        return quests?.Values.Any(q => string.Equals(q.CodeName, questName, StringComparison.OrdinalIgnoreCase) && completedQuests.Contains(q.ID)) ?? false;
    }

    private static bool GetQuestStatusCompleted(QuestStatus status)
    {
        return status is (QuestStatus.WAITFORREWARD or QuestStatus.SUCCEEDED);
    }

    /// <summary>
    /// Gets a condition parameter as string
    /// </summary>
    private static string GetParameterString(Condition condition, string parameterName)
    {
        if (!condition.Parameters.TryGetValue(parameterName, out var parameterValue) || parameterValue == null)
            return null;

        // Values loaded by System.Text.Json arrive as JsonElement. A JSON string yields its text
        // without quotes, and other kinds yield their raw JSON, so the number 5 gives "5".
        string valueString = parameterValue switch
        {
            string s => s,
            JsonElement elem when elem.ValueKind == JsonValueKind.String => elem.GetString(),
            JsonElement elem => elem.ToString(),
            _ => Convert.ToString(parameterValue)
        };

        return valueString;
    }

    /// <summary>
    /// Trims a path and removes surrounding quotes
    /// </summary>
    private static string NormalizePath(string path)
    {
        // Environment variables are expanded before the quotes are checked.
        string result = Environment.ExpandEnvironmentVariables(path.Trim());
        if (result.Length < 2)
            return result;

        char first = result[0];
        char last = result[result.Length - 1];

        // One matching pair of double or single quotes is removed. Example: 'C:\a.txt' becomes
        // C:\a.txt, while a value like "abc' stays as it is.
        if ((first == '"' && last == '"') || (first == '\'' && last == '\''))
            result = result.Substring(1, result.Length - 2).Trim();

        return result;
    }

    private static void UseConditionItem(Condition condition)
    {
        if (!condition.Parameters.TryGetValue("UseItem", out object value) || value == null)
            return;

        string text = Convert.ToString(value);
        if (string.IsNullOrEmpty(text))
            return;

        // Only the text before the first '|' is used. Example: "4021|x" gives 4021, and anything
        // that does not parse cancels the action.
        if (!uint.TryParse(text.Split('|', StringSplitOptions.None)[0].Trim(), out uint itemId))
            return;

        InventoryItem item = Game.Player?.Inventory?.GetItem(itemId);
        if (item == null)
            return;

        // Uses one of the item found under that number and logs its name, or the number when no
        // record is found.
        item.Use(1);
        Log.Notify("[Condition] Used item: " + (item.Record?.GetRealName(false) ?? itemId.ToString()));
    }

    private static void EquipConditionItem(Condition condition)
    {
        if (!condition.Parameters.TryGetValue("EquipItem", out object value) || value == null)
            return;

        string text = Convert.ToString(value);
        if (string.IsNullOrEmpty(text))
            return;

        if (!uint.TryParse(text.Split('|', StringSplitOptions.None)[0].Trim(), out uint itemId))
            return;

        InventoryItem item = Game.Player?.Inventory?.GetItem(itemId);
        if (item == null)
            return;

        // Equips the item found the same way as in UseConditionItem.
        item.Equip(false, 0);
        Log.Notify("[Condition] Equipped item: " + (item.Record?.GetRealName(false) ?? itemId.ToString()));
    }

    private static void LoadConditionScript(Condition condition)
    {
        string rawPath = GetParameterString(condition, "ScriptPath");
        // A missing parameter stays null, and the blank check below rejects it.
        string path = rawPath == null ? null : NormalizePath(rawPath);

        if (string.IsNullOrWhiteSpace(path))
        {
            Log.Warn("[Condition] No script path set for " + condition.Name);
            return;
        }

        if (!Game.Ready)
        {
            Log.Warn("[Condition] Cannot load script while not in game: '" + path + "'");
            return;
        }

        // A script that is already loaded is not loaded again; paths are compared
        // case-insensitively.
        if (string.Equals(ScriptManager.File, path, StringComparison.OrdinalIgnoreCase))
            return;

        if (!File.Exists(path))
        {
            Log.Warn("[Condition] Script file not found: '" + path + "'");
            return;
        }

        if (ScriptManager.Load(path))
        {
            Log.Append(LogCategory.Information, "[Condition] Loaded script: " + path);
            return;
        }

        Log.Warn("[Condition] Failed to load script: " + path);
    }

    /// <summary>
    /// Adds a new condition
    /// </summary>
    public static void AddCondition(Condition condition)
    {
        // New Ids are one more than the highest Id. Example: Ids 1 and 4 give 5, so deleted Ids
        // are reused only when the highest one was deleted.
        condition.Id = _settings.Conditions.Count > 0
            ? _settings.Conditions.Max(c => c.Id) + 1
            : 1;

        _settings.Conditions.Add(condition);
        SaveSettings();
        Log.Notify("[Condition] Added condition: " + condition.Name);
    }

    /// <summary>
    /// Replaces the stored condition that has the same id
    /// </summary>
    public static void RemoveCondition(Condition condition)
    {
        // The condition is replaced at the same index so the list order stays the same; an unknown
        // Id does nothing.
        var existing = _settings.Conditions.FirstOrDefault(c => c.Id == condition.Id);
        if (existing != null)
        {
            int index = _settings.Conditions.IndexOf(existing);
            _settings.Conditions[index] = condition;
            SaveSettings();
            Log.Notify("[Condition] Updated condition: " + condition.Name);
        }
    }

    /// <summary>
    /// Deletes a condition by its id
    /// </summary>
    public static void RemoveConditionById(int conditionId)
    {
        // Only the first condition with this Id is removed, and an unknown Id does nothing.
        var condition = _settings.Conditions.FirstOrDefault(c => c.Id == conditionId);
        if (condition != null)
        {
            _settings.Conditions.Remove(condition);
            SaveSettings();
            Log.Notify("[Condition] Deleted condition: " + condition.Name);
        }
    }

    /// <summary>
    /// Gets all conditions
    /// </summary>
    public static List<Condition> GetConditions()
    {
        // Returns a new list, but it holds the same Condition objects, so changes to them affect
        // the live settings.
        return _settings.Conditions.ToList();
    }

    /// <summary>
    /// Loads condition settings from file
    /// </summary>
    public static void LoadSettings()
    {
        try
        {
            // This path may be the legacy file if migration did not produce the current one.
            string settingsPath = GetSettingsReadPath();

            if (File.Exists(settingsPath))
            {
                // Default serializer options are used, so a JSON null gives a fresh default
                // settings object.
                _settings = JsonSerializer.Deserialize<ConditionSettings>(File.ReadAllText(settingsPath), (JsonSerializerOptions)null) ?? new ConditionSettings();

                Log.Notify($"[Condition] Loaded {_settings.Conditions.Count} conditions for {Game.Player?.Name ?? "Unknown"}");

                if (_settings.Conditions.Count > 0)
                    StatusChanged?.Invoke(null, $"Loaded {_settings.Conditions.Count} conditions");
            }
            else
            {
                _settings = new ConditionSettings();
                Log.Notify("[Condition] Settings file not found, using defaults");
            }
        }
        catch (Exception ex)
        {
            Log.Error("[Condition] Error loading settings: " + ex.Message);
            // Errors fall back to defaults, and SettingsChanged is still raised below in every
            // case.
            _settings = new ConditionSettings();
        }

        SettingsChanged?.Invoke(null, EventArgs.Empty);
    }

    private static bool PathsEqual(string first, string second)
    {
        // Both paths are made absolute and compared case-insensitively.
        return string.Equals(Path.GetFullPath(first), Path.GetFullPath(second), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Copies a legacy file to its new location if the new one does not exist yet
    /// </summary>
    private static void CopyLegacyFile(string sourcePath, string destinationPath, string description)
    {
        try
        {
            // An existing destination is never replaced, and File.Copy is also called with
            // overwrite false.
            if (!File.Exists(sourcePath) || File.Exists(destinationPath))
                return;

            string directory = Path.GetDirectoryName(destinationPath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            File.Copy(sourcePath, destinationPath, false);
            Log.Notify($"[Condition] Copied {Path.GetFileName(sourcePath)} to {Path.GetFileName(destinationPath)} for {description}");
        }
        catch (Exception ex)
        {
            // A failed copy is only logged as a warning, and the caller then reads the legacy file
            // instead.
            Log.Warn(description + ": " + ex.Message);
        }
    }

    /// <summary>
    /// Saves current condition settings to file
    /// </summary>
    public static void SaveSettings()
    {
        try
        {
            // Saves always go to the current-format path, never to a legacy file.
            string settingsPath = GetDisplayName();
            string directory = Path.GetDirectoryName(settingsPath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            var options = new JsonSerializerOptions();
            options.WriteIndented = true;
            // Indented JSON overwrites the whole file on each save.
            var json = JsonSerializer.Serialize(_settings, options);
            File.WriteAllText(settingsPath, json);
        }
        catch (Exception ex)
        {
            Log.Error("[Condition] Error saving settings: " + ex.Message);
        }
    }

    private static void WriteLogFile(string message)
    {
        try
        {
            if (!_settings.LogToFile)
                return;

            // A relative LogFileName is resolved against the base path; with Path.Combine, an
            // absolute name wins.
            string logPath = Path.Combine(Kernel.BasePath, _settings.LogFileName);
            string directory = Path.GetDirectoryName(logPath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            File.AppendAllText(logPath, message + Environment.NewLine);
        }
        catch (Exception ex)
        {
            Log.Error("[Condition] Error writing log file: " + ex.Message);
        }
    }

    /// <summary>
    /// Clears all cooldowns
    /// </summary>
    public static void ResetAllConditions()
    {
        foreach (var condition in _settings.Conditions)
        {
            // Clearing both fields ends every cooldown and lets RunOnce conditions fire again.
            condition.Triggered = false;
            condition.LastExecuted = null;
        }
        SaveSettings();
        Log.Notify("[Condition] Cleared all cooldowns");
    }

    /// <summary>
    /// Checks whether the player is inside the configured area
    /// </summary>
    private static bool IsInConfiguredArea()
    {
        try
        {
            ushort regionId = PlayerConfig.Get<ushort>("vBot.Conditions.Area.Region", (ushort)0);
            int radius = PlayerConfig.Get<int>("vBot.Conditions.Area.Radius", 0);
            float y = PlayerConfig.Get<float>("vBot.Conditions.Area.Y", 0f);
            float x = PlayerConfig.Get<float>("vBot.Conditions.Area.X", 0f);

            // A region or radius of 0 means no area is set, so the result is false.
            if (regionId == 0 || radius == 0)
                return false;

            if (Game.Player?.Position == null)
                return false;

            if (Game.Player.Position.Region.Id != regionId)
                return false;

            var position = Game.Player.Position;
            double distanceX = Math.Pow(position.X - x, 2);
            position = Game.Player.Position;
            // The distance is a flat X/Y distance inside the same region, and the edge counts as
            // inside. Example: center (100,200), radius 50 and player (130,240) give
            // sqrt(900+1600)=50, which is true.
            return Math.Sqrt(distanceX + Math.Pow(position.Y - y, 2)) <= radius;
        }
        catch
        {
            // Any error while reading the config or the position counts as outside the area.
            return false;
        }
    }

    private static bool IsInTown()
    {
        try
        {
            if (Game.Player?.Position == null)
                return false;

            // Whether a region is a town is decided by the reference data, and any exception gives
            // false.
            return Game.ReferenceManager.IsTown(Game.Player.Position.Region.Id);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Gets the health percentage of a spawned entity
    /// </summary>
    private static int GetHealthPercent(SpawnedBionic bionic)
    {
        // A monster uses its own MaxHealth, and the result is truncated. Example: 333 of 1000
        // gives 33.
        if (bionic is SpawnedMonster monster)
            return (int)((double)monster.Health / (double)monster.MaxHealth * 100.0);

        // Other entities use the MaxHealth of their record; an entity without a record gives 0.
        if (bionic.Record != null)
            return (int)((double)bionic.Health / (double)bionic.Record.MaxHealth * 100.0);

        return 0;
    }
}
