/*
 * Ties a request cookie to its kind and to any extra objects.
 */
namespace Asgard3.Core.BattleNetClient
{
    public class CookieStorage
    {
        public int Cookie;
        public CookieType Type;
        public object[] Objs;

        /// <summary>
        /// The params array is kept as given.
        /// </summary>
        public CookieStorage(int cookie, CookieType type, params object[] o)
        {
            Cookie = cookie;
            Type = type;
            Objs = o;
        }
    }
}
