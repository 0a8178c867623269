/*
 * Contracts for named, described commands whose Execute returns a bool, takes an optional silent
 * flag defaulting to false, and has an overload taking string arguments.
 */
namespace vBot.Core.Components.Command
{
    public interface ICommandExecutor
    {
        string CommandName { get; }
        string CommandDescription { get; }
        bool Execute(bool silent = false);
    }

    public interface ICommandExecutorWithArgs : ICommandExecutor
    {
        bool Execute(string[] args, bool silent = false);
    }
}
