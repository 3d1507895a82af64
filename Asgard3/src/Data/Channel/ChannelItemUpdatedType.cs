/*
 * Two kinds of change to a channel item, numbered from 1 so that 0 means neither.
 */
namespace Asgard3.Data.Channel
{
    public enum ChannelItemUpdatedType
    {
        Add = 1,
        Update = 2
    }
}
