/*
 * Plain record of one realm server entry: an integer kept as Unknown, a title and a description,
 * stored as given.
 */
namespace Asgard3.Core.BattleNetClient
{
    public class RealmServerItem
    {
        public int Unknown;
        public string Title;
        public string Description;

        public RealmServerItem(int unknown, string title, string description)
        {
            Unknown = unknown;
            Title = title;
            Description = description;
        }
    }
}
