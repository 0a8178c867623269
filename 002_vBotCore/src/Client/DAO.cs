/*
 * Declares contracts for records filled from a ReferenceParser, where Load reports success as a
 * bool and keyed records also expose a read-only primary key.
 */
namespace vBot.Core.Client
{
    internal interface ILoadable
    {
        bool Load(ReferenceParser parser);
    }

    /// <summary>
    /// Another name of <see cref="ILoadable"/>.
    /// </summary>
    internal interface IReferenceRecord : ILoadable
    {
    }

    internal interface IKeyedLoadable<TKey> : ILoadable
    {
         TKey PrimaryKey
        {
             get;
        }
    }
}
