/*
 * Runs the item view's asynchronous reloads as IAsyncStateMachine structs. Each MoveNext runs
 * synchronously until an awaited task is still pending, then stores that awaiter and a state
 * number and returns; the builder calls MoveNext again when the task finishes, and the code picks
 * up after the await. The object and name-set loaders first collect their inputs on the calling
 * thread: the control selections for one, the saved name sources for the other. They then run the
 * query through Task.Run and pass the resulting list to owner.ShowItemsAsync. The filter-refresh
 * and key-down machines only await owner.LoadItemsAsync. The shop loader fills itemListView from a
 * grouped goods query, and skips a new load while owner.isDirty is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Controls;
using vBot.Core.Objects;

namespace Items.Views
{
    public partial class Main : DoubleBufferedControl
    {
        /// <summary>
        /// Value type holding a query's flags, position, style and extended style, a handle, scroll
        /// offsets and a context pointer; being a struct, it is copied on every assignment or pass
        /// by value.
        /// </summary>
        internal struct ItemQuery
        {
            public uint Flags;

            public int PositionX;

            public int PositionY;

            public uint Style;

            public uint ExStyle;

            public IntPtr Handle;

            public int ScrollX;

            public int ScrollY;

            public IntPtr Context;
        }

        private partial struct RunAsyncOperationState : IAsyncStateMachine
        {
            /// <summary>
            /// Fills itemListView with shop goods for the group set chosen by Index. The first
            /// entry (state not 0) builds a ShopLoadState from IsActive and Label and starts
            /// CollectShopGoods on a worker thread. A later entry with state 0 resumes after that
            /// task and rebuilds the list. State -2 marks the machine as finished, whether it
            /// succeeded or failed.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                ShopLoadState loadState = null;
                int state = State;
                Main owner = Owner;
                try
                {
                    bool run = true;
                    if (state != 0)
                    {
                        loadState = new ShopLoadState();
                        loadState.includeAllTypes = IsActive;
                        loadState.nameFilter = Label;
                        // The load proceeds only for a non-negative Index while no other load
                        // holds owner.isDirty. For example, Index -1, or any Index while isDirty
                        // is true, skips everything and completes at once, leaving the list and
                        // the flag untouched.
                        run = Index >= 0 && !owner.isDirty;
                        if (run)
                        {
                            // The flag is set before the first await, so a second call arriving
                            // while this one is suspended sees it and skips.
                            owner.isDirty = true;
                        }
                    }
                    if (run)
                    {
                        try
                        {
                            TaskAwaiter<List<(string, RefShopGood, string, string)>> awaiter = default;
                            bool ready = true;
                            if (state != 0)
                            {
                                // Index 0 to 5 selects which of the owner's group collections is
                                // queried. Any larger Index leaves ready false, so no query runs
                                // and the list is not touched, but the finally block below still
                                // clears isDirty.
                                switch (Index)
                                {
                                    case 0:
                                        loadState.shopGroups = owner.filteredGroups;
                                        break;
                                    case 1:
                                        loadState.shopGroups = owner.accessoryGroups;
                                        break;
                                    case 2:
                                        loadState.shopGroups = owner.armorGroups;
                                        break;
                                    case 3:
                                        loadState.shopGroups = owner.potionGroups;
                                        break;
                                    case 4:
                                        loadState.shopGroups = owner.allShopGroups;
                                        break;
                                    case 5:
                                        loadState.shopGroups = owner.allGroups;
                                        break;
                                    default:
                                        ready = false;
                                        break;
                                }
                                if (ready)
                                {
                                    // CollectShopGoods runs on the thread pool and receives only
                                    // the prepared loadState. The list control is touched only
                                    // after the await, where TaskAwaiter resumes on the captured
                                    // synchronization context.
                                    awaiter = Task.Run(new Func<List<(string, RefShopGood, string, string)>>(loadState.CollectShopGoods)).GetAwaiter();
                                    if (!awaiter.IsCompleted)
                                    {
                                        // The local state is set to 0 as well as the field, so the
                                        // finally block sees a non-negative state on this early
                                        // return and leaves isDirty set while the task is pending.
                                        state = 0;
                                        State = 0;
                                        Awaiter = awaiter;
                                        Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                // Resuming after the await: the stored awaiter is taken back and
                                // cleared, and state -1 marks the machine as running again, so the
                                // finally block will release isDirty.
                                awaiter = Awaiter;
                                Awaiter = default;
                                state = -1;
                                State = -1;
                            }
                            if (ready)
                            {
                                // GetResult rethrows any exception from CollectShopGoods. The
                                // finally block below still clears isDirty, and the outer catch
                                // passes the exception to the builder.
                                List<(string, RefShopGood, string, string)> goods = awaiter.GetResult();
                                // BeginUpdate and EndUpdate bracket the bulk change so the list
                                // repaints once. Items and groups are both cleared first so that
                                // only the new result is shown.
                                owner.itemListView.BeginUpdate();
                                owner.itemListView.Items.Clear();
                                owner.itemListView.Groups.Clear();
                                foreach ((string groupName, RefShopGood good, string text, string key) in goods)
                                {
                                    // Groups are created the first time their name appears. The
                                    // indexer looks a group up by its Name, which is why Name is
                                    // set to the same string as the header. For example, three
                                    // goods in one group name produce one group holding three
                                    // items.
                                    if (owner.itemListView.Groups[groupName] == null)
                                    {
                                        ListViewGroup group = new ListViewGroup(groupName);
                                        group.Name = groupName;
                                        owner.itemListView.Groups.Add(group);
                                    }
                                    // Tag keeps the RefShopGood for code that reads the selected
                                    // item, Name makes the item findable by key, and the added
                                    // subitem shows the good's SlotIndex in the second column.
                                    ListViewItem item = new ListViewItem(text);
                                    item.Tag = good;
                                    item.Name = key;
                                    item.Group = owner.itemListView.Groups[groupName];
                                    item.SubItems.Add(good.SlotIndex.ToString());
                                    owner.itemListView.Items.Add(item);
                                }
                                owner.itemListView.EndUpdate();
                            }
                        }
                        finally
                        {
                            // state is below zero only when this entry ran to the end or threw,
                            // not when it returned to wait. So isDirty is released exactly once
                            // per load that passed the guard.
                            if (state < 0)
                            {
                                owner.isDirty = false;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    State = -2;
                    Builder.SetException(exception);
                    return;
                }
                State = -2;
                Builder.SetResult();
            }

            [System.Diagnostics.DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                Builder.SetStateMachine(stateMachine);
            }
        }

        /// <summary>
        /// Loads items for the category and filter controls in two steps. State 0 waits on the
        /// RefObjItem query running on a worker thread, and state 1 waits on owner.ShowItemsAsync with
        /// the result. This method returns a Task, so a caller can await the whole reload.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct ObjectLoadStateMachine : IAsyncStateMachine
        {
            /// <summary>
            /// Holds 0 while waiting for the object query, 1 while waiting for ShowItemsAsync, and
            /// -2 once finished. Any other value starts a new run.
            /// </summary>
            public int State;

            public AsyncTaskMethodBuilder Builder;

            public Main Owner;

            /// <summary>
            /// Each awaiter field is filled only while suspended on it and is reset to default on
            /// resume, so a finished machine keeps no task alive.
            /// </summary>
            private TaskAwaiter<List<RefObjItem>> ObjectsAwaiter;

            private TaskAwaiter Awaiter;

            /// <summary>
            /// Runs the first part of the load on the calling thread. It shows the loading state,
            /// clears the list, and turns the control selections into an ObjectLoadState, so the
            /// worker thread never reads a control.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int state = State;
                Main owner = Owner;
                try
                {
                    TaskAwaiter awaiter;
                    if (state == 1)
                    {
                        awaiter = Awaiter;
                        Awaiter = default;
                        state = -1;
                        State = -1;
                    }
                    else
                    {
                        TaskAwaiter<List<RefObjItem>> objectsAwaiter;
                        if (state != 0)
                        {
                            ObjectLoadState loadState = new ObjectLoadState();
                            owner.ShowLoading(true);
                            owner.ClearItems();
                            // categoryBox picks the filter set in the switch below, typeCombo is
                            // passed to the category 2 helper, slotCombo becomes the sort mode,
                            // and categoryCombo and gradeBox become the gender and grade limits.
                            int category = owner.categoryBox.SelectedIndex;
                            // Level and detail fall back to 0 unless their box
                            // is enabled.
                            int level = owner.levelCombo.Enabled ? owner.levelCombo.SelectedIndex : 0;
                            int detail = owner.detailBox.Enabled ? owner.detailBox.SelectedIndex : 0;
                            int type = owner.typeCombo.SelectedIndex;
                            int genderIndex = owner.categoryCombo.SelectedIndex;
                            loadState.sortMode = owner.slotCombo.SelectedIndex;
                            int grade = owner.gradeBox.SelectedIndex;
                            loadState.typeFilters = new List<TypeIdFilter>();
                            // Each case adds type filters to loadState.typeFilters. Cases 2 to 5
                            // hand the list and the level (plus detail and type for case 2) to
                            // helper methods that add filters themselves. A category with no case
                            // adds nothing and is caught by the fallback below.
                            switch (category)
                            {
                                case 0:
                                    {
                                        TypeIdFilter filter = new TypeIdFilter();
                                        filter.AnyType = true;
                                        filter.TypeID1 = 3;
                                        loadState.typeFilters.Add(filter);
                                        break;
                                    }
                                case 1:
                                    // The ??= stores the predicate delegate in a static field the
                                    // first time it is needed, so later loads reuse it instead of
                                    // allocating a new delegate. The same applies to cases 6, 9
                                    // and 10.
                                    loadState.typeFilters.Add(new TypeIdFilter { Predicate = FilterDelegates.IsEtcGoldPredicate ??= new Predicate<RefObjCommon>(FilterDelegates.Default.IsEtcGold) });
                                    break;
                                case 2:
                                    SharedSlot300.ced(owner, loadState.typeFilters, level, detail, type);
                                    break;
                                case 3:
                                    SharedSlot301.cef(owner, loadState.typeFilters, level);
                                    break;
                                case 4:
                                    SharedSlot302.ceh(owner, loadState.typeFilters, level);
                                    break;
                                case 5:
                                    SharedSlot303.cej(owner, loadState.typeFilters, level);
                                    break;
                                case 6:
                                    loadState.typeFilters.Add(new TypeIdFilter { Predicate = FilterDelegates.IsRefItemPredicate ??= new Predicate<RefObjCommon>(FilterDelegates.Default.IsRefItem) });
                                    break;
                                case 7:
                                    {
                                        TypeIdFilter filter = new TypeIdFilter();
                                        filter.TypeID1 = 3;
                                        filter.TypeID2 = 3;
                                        // Cases 7 and 8 match a fixed TypeID1 and TypeID2 of 3 and
                                        // differ only in the TypeID3 value taken from
                                        // ConstantSource.aqh and cast to byte.
                                        filter.TypeID3 = (byte)ConstantSource.aqh(15);
                                        loadState.typeFilters.Add(filter);
                                        break;
                                    }
                                case 8:
                                    {
                                        TypeIdFilter filter = new TypeIdFilter();
                                        filter.TypeID1 = 3;
                                        filter.TypeID2 = 3;
                                        filter.TypeID3 = (byte)ConstantSource.aqh(11);
                                        loadState.typeFilters.Add(filter);
                                        break;
                                    }
                                case 9:
                                    loadState.typeFilters.Add(new TypeIdFilter { Predicate = FilterDelegates.IsTalismanPredicate ??= new Predicate<RefObjCommon>(FilterDelegates.Default.IsTalisman) });
                                    break;
                                case 10:
                                    loadState.typeFilters.Add(new TypeIdFilter { Predicate = FilterDelegates.IsTradeablePredicate ??= new Predicate<RefObjCommon>(FilterDelegates.Default.IsTradeable) });
                                    break;
                            }
                            // If nothing was added, for example when categoryBox has no selection
                            // (index -1) or a helper added no filter, the filter falls back to the
                            // same filter as category 0, so the query never runs with an empty
                            // list.
                            if (loadState.typeFilters.Count == 0)
                            {
                                TypeIdFilter filter = new TypeIdFilter();
                                filter.AnyType = true;
                                filter.TypeID1 = 3;
                                loadState.typeFilters.Add(filter);
                            }
                            // Gender defaults to Both. Index 1 selects Male, the index equal to
                            // ConstantSource.aqh(4) selects Female, and every other index,
                            // including 0 and -1, keeps Both.
                            loadState.gender = ObjectGender.Both;
                            if (genderIndex == 1)
                            {
                                loadState.gender = ObjectGender.Male;
                            }
                            else if (genderIndex == ConstantSource.aqh(4))
                            {
                                loadState.gender = ObjectGender.Female;
                            }
                            loadState.typeId1 = 0;
                            loadState.typeId2 = 0;
                            // A positive grade puts the same value into typeId1 and typeId2. For
                            // example, grade 3 gives 3 and 3, while 0 or no selection (-1) leaves
                            // both at 0.
                            if (grade > 0)
                            {
                                loadState.typeId1 = (byte)grade;
                                loadState.typeId2 = (byte)grade;
                            }
                            // Exact matching is turned on only for category 1; all other
                            // categories use the default matching of loadState.Execute.
                            loadState.exactMatch = category == 1;
                            loadState.codeName = owner.nameBox.Text;
                            // Execute runs on the thread pool with the fully prepared loadState,
                            // and the continuation resumes on the captured context before
                            // ShowItemsAsync uses the list.
                            objectsAwaiter = Task.Run(new Func<List<RefObjItem>>(loadState.Execute)).GetAwaiter();
                            if (!objectsAwaiter.IsCompleted)
                            {
                                state = 0;
                                State = 0;
                                ObjectsAwaiter = objectsAwaiter;
                                Builder.AwaitUnsafeOnCompleted(ref objectsAwaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            objectsAwaiter = ObjectsAwaiter;
                            ObjectsAwaiter = default;
                            state = -1;
                            State = -1;
                        }
                        // GetResult rethrows a query failure, and the catch passes it to the
                        // builder, so the returned Task faults and ShowItemsAsync is never called.
                        List<RefObjItem> items = objectsAwaiter.GetResult();
                        awaiter = owner.ShowItemsAsync(items).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            state = 1;
                            State = 1;
                            Awaiter = awaiter;
                            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    }
                    // Reached either after resuming in state 1 or when ShowItemsAsync had already
                    // finished; either way GetResult rethrows its failure into the catch.
                    awaiter.GetResult();
                }
                catch (Exception exception)
                {
                    State = -2;
                    Builder.SetException(exception);
                    return;
                }
                State = -2;
                Builder.SetResult();
            }

            [System.Diagnostics.DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                Builder.SetStateMachine(stateMachine);
            }
        }

        /// <summary>
        /// Awaits owner.LoadItemsAsync without returning a task. Because of that, a failure is not
        /// handed to any caller; AsyncVoidMethodBuilder raises it on the captured synchronization
        /// context.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct FilterRefreshStateMachine : IAsyncStateMachine
        {
            /// <summary>
            /// 0 while waiting for LoadItemsAsync, -2 once finished; any other value starts a run.
            /// </summary>
            public int State;

            public AsyncVoidMethodBuilder Builder;

            public Main Owner;

            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = State;
                Main owner = Owner;
                try
                {
                    TaskAwaiter awaiter;
                    if (state != 0)
                    {
                        // LoadItemsAsync is started on the calling thread. If it completes
                        // synchronously, the machine finishes in this same call without
                        // suspending.
                        awaiter = owner.LoadItemsAsync().GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            State = 0;
                            Awaiter = awaiter;
                            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = Awaiter;
                        Awaiter = default;
                        State = -1;
                    }
                    awaiter.GetResult();
                }
                catch (Exception exception)
                {
                    State = -2;
                    Builder.SetException(exception);
                    return;
                }
                State = -2;
                Builder.SetResult();
            }

            [System.Diagnostics.DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                Builder.SetStateMachine(stateMachine);
            }
        }

        /// <summary>
        /// Rebuilds the item list from saved name sources. State 0 waits on the sorted item query,
        /// and state 1 waits on owner.ShowItemsAsync.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct HashLoadStateMachine : IAsyncStateMachine
        {
            /// <summary>
            /// 0 while waiting for the sorted query, 1 while waiting for ShowItemsAsync, -2 once
            /// finished; any other value starts a run.
            /// </summary>
            public int State;

            public AsyncVoidMethodBuilder Builder;

            public Main Owner;

            private TaskAwaiter<List<RefObjItem>> ItemsAwaiter;

            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = State;
                Main owner = Owner;
                try
                {
                    TaskAwaiter awaiter = default;
                    bool loading = true;
                    if (state == 1)
                    {
                        awaiter = Awaiter;
                        Awaiter = default;
                        state = -1;
                        State = -1;
                    }
                    else
                    {
                        TaskAwaiter<List<RefObjItem>> itemsAwaiter = default;
                        if (state != 0)
                        {
                            HashLoadState loadState = new HashLoadState();
                            owner.ShowLoading(true);
                            owner.ClearItems();
                            // The HashSet merges the names from the four sources, so a name
                            // returned by more than one source is queried once, and Count below
                            // counts distinct names. For example, two sources that both return one
                            // shared name give a Count of 1.
                            loadState.codeNames = new HashSet<string>();
                            (string, bool)[] pairs = FilterPairSource.bcz().ToArray();
                            for (int i = 0; i < pairs.Length; i++)
                            {
                                loadState.codeNames.Add(pairs[i].Item1);
                            }
                            foreach (string name in NameSetSource.bdb())
                            {
                                loadState.codeNames.Add(name);
                            }
                            foreach (string name in RaceNameSource.bdf())
                            {
                                loadState.codeNames.Add(name);
                            }
                            foreach (string name in ClassNameSource.bdh())
                            {
                                loadState.codeNames.Add(name);
                            }
                            // With no names at all, the query is skipped. Instead, the view is
                            // reset through owner.ClearItems and owner.RefreshView, and an
                            // information message is logged.
                            if (loadState.codeNames.Count == 0)
                            {
                                owner.ClearItems();
                                owner.RefreshView();
                                Log.Notify(LogCategory.Information, LocalizedStrings.aqb(20561));
                                // With loading false, both GetResult calls below are skipped and
                                // the machine completes without starting the query or
                                // ShowItemsAsync.
                                loading = false;
                            }
                            else
                            {
                                // GetSortedItems runs on the thread pool using only the collected
                                // name set, and the continuation resumes on the captured context.
                                itemsAwaiter = Task.Run(new Func<List<RefObjItem>>(loadState.GetSortedItems)).GetAwaiter();
                                if (!itemsAwaiter.IsCompleted)
                                {
                                    state = 0;
                                    State = 0;
                                    ItemsAwaiter = itemsAwaiter;
                                    Builder.AwaitUnsafeOnCompleted(ref itemsAwaiter, ref this);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            itemsAwaiter = ItemsAwaiter;
                            ItemsAwaiter = default;
                            state = -1;
                            State = -1;
                        }
                        // loading is still true when resuming in state 0, because it was only
                        // cleared on the empty-set path, which never suspends.
                        if (loading)
                        {
                            List<RefObjItem> items = itemsAwaiter.GetResult();
                            awaiter = owner.ShowItemsAsync(items).GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                state = 1;
                                State = 1;
                                Awaiter = awaiter;
                                Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                    }
                    if (loading)
                    {
                        awaiter.GetResult();
                    }
                }
                catch (Exception exception)
                {
                    State = -2;
                    Builder.SetException(exception);
                    return;
                }
                State = -2;
                Builder.SetResult();
            }

            [System.Diagnostics.DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                Builder.SetStateMachine(stateMachine);
            }
        }

        [StructLayout(LayoutKind.Auto)]
        private struct KeyDownStateMachine : IAsyncStateMachine
        {
            public int State;

            public AsyncVoidMethodBuilder Builder;

            /// <summary>
            /// The key event being handled; its Handled and SuppressKeyPress flags are written
            /// during the first, synchronous part of MoveNext.
            /// </summary>
            public KeyEventArgs KeyArgs;

            public Main Owner;

            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                TaskAwaiter awaiter = default;
                int state = State;
                Main owner = Owner;
                try
                {
                    bool handled = true;
                    if (state != 0)
                    {
                        // Only a key whose code equals ConstantSource.aqh(17) starts a reload. Any
                        // other key leaves handled false, so the machine completes at once and the
                        // event passes on unchanged.
                        handled = (int)KeyArgs.KeyCode == ConstantSource.aqh(17);
                        if (handled)
                        {
                            // Both flags are set before the await. The key event handler returns
                            // as soon as MoveNext suspends, and flags set after that point would
                            // no longer affect the key's processing.
                            KeyArgs.SuppressKeyPress = true;
                            KeyArgs.Handled = true;
                            // LoadItemsAsync is awaited here, so a failing reload is caught and
                            // passed to the void builder rather than lost inside a discarded task.
                            awaiter = owner.LoadItemsAsync().GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                State = 0;
                                Awaiter = awaiter;
                                Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                    }
                    else
                    {
                        awaiter = Awaiter;
                        Awaiter = default;
                        State = -1;
                    }
                    // handled stays true when resuming in state 0, because only the matching key
                    // ever suspends, so the awaited reload's result or exception is always
                    // observed.
                    if (handled)
                    {
                        awaiter.GetResult();
                    }
                }
                catch (Exception exception)
                {
                    State = -2;
                    Builder.SetException(exception);
                    return;
                }
                State = -2;
                Builder.SetResult();
            }

            [System.Diagnostics.DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                Builder.SetStateMachine(stateMachine);
            }
        }
    }
}
