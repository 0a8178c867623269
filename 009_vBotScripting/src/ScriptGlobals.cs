/*
 * Gives scripts a set of named events whose add and remove accessors store handlers in one
 * dictionary keyed by the event's member name. The host side calls FireEvent with that name and a
 * boxed argument list. FireEvent looks up the handler list and calls each handler through a typed
 * switch when its delegate shape is known, and through reflection otherwise. An exception from one
 * handler is logged and does not stop the others. RaiseFinished delivers OnFinished and then
 * empties the dictionary, so any later FireEvent finds no handlers.
 */
using System;
using System.Linq;
using vBot.Scripting.API;
using System.Collections.Generic;

namespace vBot.Scripting
{
    /// <summary>
    /// Global context exposed to scripts - provides access to all bot functionality
    /// </summary>
    public class ScriptGlobals
    {
        #region Event Subscriptions
        
        /// <summary>
        /// Each accessor passes nameof, so the dictionary key is exactly the event's name.
        /// FireEvent must be called with that same case-sensitive string, e.g. "OnJoinedGame", for
        /// a subscribed handler to run.
        /// </summary>
        public event Action OnJoinedGame 
        { 
            add => RegisterEvent(nameof(OnJoinedGame), value);
            remove => UnregisterEvent(nameof(OnJoinedGame), value);
        }
        public event Action OnConnected 
        { 
            add => RegisterEvent(nameof(OnConnected), value);
            remove => UnregisterEvent(nameof(OnConnected), value);
        }
        public event Action OnDisconnected 
        { 
            add => RegisterEvent(nameof(OnDisconnected), value);
            remove => UnregisterEvent(nameof(OnDisconnected), value);
        }
        public event Action OnTick 
        { 
            add => RegisterEvent(nameof(OnTick), value);
            remove => UnregisterEvent(nameof(OnTick), value);
        }
        public event Action OnTeleported 
        { 
            add => RegisterEvent(nameof(OnTeleported), value);
            remove => UnregisterEvent(nameof(OnTeleported), value);
        }
        public event Action<int, string, string> OnChatMessage 
        { 
            add => RegisterEvent(nameof(OnChatMessage), value);
            remove => UnregisterEvent(nameof(OnChatMessage), value);
        }
        public event Action OnFinished 
        { 
            add => RegisterEvent(nameof(OnFinished), value);
            remove => UnregisterEvent(nameof(OnFinished), value);
        }
        public event Action OnBotStart 
        { 
            add => RegisterEvent(nameof(OnBotStart), value);
            remove => UnregisterEvent(nameof(OnBotStart), value);
        }
        public event Action OnBotStop
        { 
            add => RegisterEvent(nameof(OnBotStop), value);
            remove => UnregisterEvent(nameof(OnBotStop), value);
        }
        public event Action OnLevelUp
        { 
            add => RegisterEvent(nameof(OnLevelUp), value);
            remove => UnregisterEvent(nameof(OnLevelUp), value);
        }
        public event Action OnDeath
        { 
            add => RegisterEvent(nameof(OnDeath), value);
            remove => UnregisterEvent(nameof(OnDeath), value);
        }
        public event Action OnRespawn
        { 
            add => RegisterEvent(nameof(OnRespawn), value);
            remove => UnregisterEvent(nameof(OnRespawn), value);
        }
        /// <summary>
        /// This shape is matched by the five-argument typed case in TryInvokeTyped, so the call
        /// needs five boxed values in this order: uint, string, int, int, bool.
        /// </summary>
        public event Action<uint, string, int, int, bool> OnEntitySpawn
        { 
            add => RegisterEvent(nameof(OnEntitySpawn), value);
            remove => UnregisterEvent(nameof(OnEntitySpawn), value);
        }
        public event Action<string, int> OnUniqueSpawn
        { 
            add => RegisterEvent(nameof(OnUniqueSpawn), value);
            remove => UnregisterEvent(nameof(OnUniqueSpawn), value);
        }
        public event Action<string, int> OnUniqueKilled
        { 
            add => RegisterEvent(nameof(OnUniqueKilled), value);
            remove => UnregisterEvent(nameof(OnUniqueKilled), value);
        }
        public event Action<uint> OnEntityDespawn
        { 
            add => RegisterEvent(nameof(OnEntityDespawn), value);
            remove => UnregisterEvent(nameof(OnEntityDespawn), value);
        }
        public event Action<string, int, bool> OnItemPickup
        { 
            add => RegisterEvent(nameof(OnItemPickup), value);
            remove => UnregisterEvent(nameof(OnItemPickup), value);
        }
        public event Action<int> OnGoldPickup
        { 
            add => RegisterEvent(nameof(OnGoldPickup), value);
            remove => UnregisterEvent(nameof(OnGoldPickup), value);
        }
        public event Action OnInventoryUpdate
        { 
            add => RegisterEvent(nameof(OnInventoryUpdate), value);
            remove => UnregisterEvent(nameof(OnInventoryUpdate), value);
        }
        public event Action<long> OnExpGained
        { 
            add => RegisterEvent(nameof(OnExpGained), value);
            remove => UnregisterEvent(nameof(OnExpGained), value);
        }
        public event Action<long> OnSkillExpGained
        { 
            add => RegisterEvent(nameof(OnSkillExpGained), value);
            remove => UnregisterEvent(nameof(OnSkillExpGained), value);
        }
        public event Action<string> OnPartyInvite
        { 
            add => RegisterEvent(nameof(OnPartyInvite), value);
            remove => UnregisterEvent(nameof(OnPartyInvite), value);
        }
        public event Action<string> OnPetSummoned
        { 
            add => RegisterEvent(nameof(OnPetSummoned), value);
            remove => UnregisterEvent(nameof(OnPetSummoned), value);
        }
        public event Action<string> OnPetDied
        { 
            add => RegisterEvent(nameof(OnPetDied), value);
            remove => UnregisterEvent(nameof(OnPetDied), value);
        }
        public event Action<uint, string> OnBuffAdded
        { 
            add => RegisterEvent(nameof(OnBuffAdded), value);
            remove => UnregisterEvent(nameof(OnBuffAdded), value);
        }
        public event Action<uint, string> OnBuffRemoved
        { 
            add => RegisterEvent(nameof(OnBuffRemoved), value);
            remove => UnregisterEvent(nameof(OnBuffRemoved), value);
        }
        public event Action<ushort> OnRegionChange
        { 
            add => RegisterEvent(nameof(OnRegionChange), value);
            remove => UnregisterEvent(nameof(OnRegionChange), value);
        }
        public event Action<string, uint> OnPlayerAttack
        { 
            add => RegisterEvent(nameof(OnPlayerAttack), value);
            remove => UnregisterEvent(nameof(OnPlayerAttack), value);
        }
        public event Action<string> OnManagerCommand
        { 
            add => RegisterEvent(nameof(OnManagerCommand), value);
            remove => UnregisterEvent(nameof(OnManagerCommand), value);
        }
        /// <summary>
        /// No typed case in TryInvokeTyped covers Action&lt;byte&gt;, so these handlers are always
        /// run through DynamicInvoke rather than a direct call.
        /// </summary>
        public event Action<byte> OnCTFTeamAssigned
        { 
            add => RegisterEvent(nameof(OnCTFTeamAssigned), value);
            remove => UnregisterEvent(nameof(OnCTFTeamAssigned), value);
        }
        public event Action OnHotReloaded
        {
            add => RegisterEvent(nameof(OnHotReloaded), value);
            remove => UnregisterEvent(nameof(OnHotReloaded), value);
        }
        
        /// <summary>
        /// Maps each event name to its subscribers in subscription order. A list is created on the
        /// first add and stays in the dictionary, possibly empty, after its last remove.
        /// </summary>
        private readonly Dictionary<string, List<Delegate>> _eventHandlers = new();
        
        private void RegisterEvent(string name, Delegate handler)
        {
            // Duplicates are kept: adding the same delegate twice makes FireEvent call it twice.
            if (!_eventHandlers.ContainsKey(name))
                _eventHandlers[name] = new List<Delegate>();
            _eventHandlers[name].Add(handler);
        }
        
        private void UnregisterEvent(string name, Delegate handler)
        {
            // An unknown name is ignored. List.Remove drops only the first equal delegate, so with
            // two identical subscriptions one remains.
            if (_eventHandlers.ContainsKey(name))
                _eventHandlers[name].Remove(handler);
        }
        
        /// <summary>
        /// Arguments arrive boxed through params. A call with no extra arguments yields an empty
        /// array, which is what the parameterless Action case expects.
        /// </summary>
        internal void FireEvent(string name, params object[] args)
        {
            // Nothing to do if no subscriber was ever added for this name.
            if (!_eventHandlers.TryGetValue(name, out var handlers)) return;
            
            // ToArray takes a snapshot, so a handler can subscribe or unsubscribe during dispatch
            // without breaking this loop. Such changes take effect from the next FireEvent.
            foreach (var handler in handlers.ToArray())
            {
                try
                {
                    // The typed path returns false only when no case matches the delegate type and
                    // argument count; only then is the slower reflective call made.
                    if (TryInvokeTyped(handler, args))
                    {
                        continue;
                    }

                    // DynamicInvoke checks argument count and types at run time and wraps anything
                    // the handler throws in TargetInvocationException.
                    handler.DynamicInvoke(args);
                }
                catch (Exception ex)
                {
                    // Unwraps the reflection wrapper so the log shows the handler's own error. An
                    // exception from the typed path, such as InvalidCastException from a
                    // mismatched boxed value, is logged as it is, and that handler is not retried
                    // through DynamicInvoke.
                    var actual = ex is System.Reflection.TargetInvocationException tie ? tie.InnerException : ex;
                    Core.Log.Debug($"[Script] Error in event {name}: {(actual ?? ex).Message}");
                }
            }
        }

        /// <summary>
        /// Switches on the runtime delegate type. Each case unboxes arguments by position with
        /// direct casts, so a boxed value of another type (e.g. a long where Action&lt;int&gt;
        /// expects an int) throws instead of converting. Arguments beyond the delegate's parameter
        /// count are ignored.
        /// </summary>
        private static bool TryInvokeTyped(Delegate handler, object[] args)
        {
            switch (handler)
            {
                // A parameterless handler is called directly only when no arguments were passed.
                // With arguments it falls through to DynamicInvoke, which rejects the count
                // mismatch.
                case Action action when args == null || args.Length == 0:
                    action();
                    return true;
                case Action<int> i32 when args.Length >= 1:
                    i32((int)args[0]);
                    return true;
                case Action<uint> u32 when args.Length >= 1:
                    u32((uint)args[0]);
                    return true;
                case Action<long> i64 when args.Length >= 1:
                    i64((long)args[0]);
                    return true;
                case Action<ushort> u16 when args.Length >= 1:
                    u16((ushort)args[0]);
                    return true;
                case Action<string> s when args.Length >= 1:
                    s((string)args[0]);
                    return true;
                case Action<string, int> si when args.Length >= 2:
                    si((string)args[0], (int)args[1]);
                    return true;
                case Action<uint, string> us when args.Length >= 2:
                    us((uint)args[0], (string)args[1]);
                    return true;
                case Action<string, uint> su when args.Length >= 2:
                    su((string)args[0], (uint)args[1]);
                    return true;
                case Action<int, string, string> ss when args.Length >= 3:
                    ss((int)args[0], (string)args[1], (string)args[2]);
                    return true;
                case Action<uint, string, int> uss when args.Length >= 3:
                    uss((uint)args[0], (string)args[1], (int)args[2]);
                    return true;
                case Action<string, int, bool> sib when args.Length >= 3:
                    sib((string)args[0], (int)args[1], (bool)args[2]);
                    return true;
                case Action<uint, string, int, int> ussi when args.Length >= 4:
                    ussi((uint)args[0], (string)args[1], (int)args[2], (int)args[3]);
                    return true;
                case Action<uint, string, int, int, bool> ussib when args.Length >= 5:
                    ussib((uint)args[0], (string)args[1], (int)args[2], (int)args[3], (bool)args[4]);
                    return true;
            }

            // Reached for delegate shapes absent from the switch, such as Action<byte>, and for
            // known shapes given too few arguments.
            return false;
        }

        /// <summary>
        /// Order matters: OnFinished handlers run first, and only then are the subscriptions for
        /// every event dropped. Clearing first would skip the OnFinished handlers.
        /// </summary>
        internal void RaiseFinished()
        {
            FireEvent(nameof(OnFinished));
            // Clear event handlers to release references
            _eventHandlers.Clear();
        }
        #endregion
    }
}
