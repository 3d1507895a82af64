/*
 * Two kinds of internal item, numbered from 0, unlike the other item enums.
 */
namespace Asgard3.Data.Internal
{
    public enum InternalItemId
    {
        Message = 0,
        About = 1
    }
}
