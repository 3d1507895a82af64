/*
 * Defines a data document whose items each carry one string.
 */
namespace Asgard3.Data.Internal
{
    public class InternalDocument : DataDocument<InternalItem>
    {
    }


    public class InternalItem
    {
        public string Data { get; set; }
    }
}
