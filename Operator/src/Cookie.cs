using System;
using Asgard3.Core.BattleNetClient;

namespace Operator
{
	/// <summary>
	/// This is the parent class for all Cookie classes.  Since cookies themselves
	/// cannot hold any extra information (they're just integers) we have to
	/// make a subclass to hold onto any data we'd need after a response to the cookie
	/// is sent.
	/// </summary>
	public class Cookie
	{
		/// <summary>
		/// This returns the cookie's Integer value.
		/// </summary>
		public int CookieInt { get; protected set; }

		/// <summary>
		/// This returns the type of the Cookie, so we know what function should be run
		/// on a response to the cookie.
		/// </summary>
		public virtual System.Type Type { get; protected set; }

		/// <summary>
		/// This returns the DateTime that the Cookie was added to the cookies Database.
		/// </summary>
		public virtual System.DateTime AddedTime { get; protected set; }

		/// <summary>
		/// This Creates a cookie from an int, and sets the added time.
		/// </summary>
		/// <param name="cookieInt">CookieInt.</param>
		public Cookie(int cookieInt)
		{
			// The int is the only part sent to the network, so it is the value used to match a
			// reply to its stored request.
			CookieInt = cookieInt;
			// This uses local time, so AddedTime marks when the object was built. For example, a
			// cookie made at 10:00:00 gives a Time of 30 seconds at 10:00:30.
			AddedTime = System.DateTime.Now;
		}

		/// <summary>
		/// This return how long this cookie has been around for.
		/// </summary>
		public virtual System.TimeSpan Time { get { return System.TimeSpan.FromTicks(System.DateTime.Now.Ticks - AddedTime.Ticks); } }

		/// <summary>
		/// This removes this cookie from the main's cookies database.
		/// </summary>
		public virtual void Remove(Main main)
		{
			// The entry is removed by its integer value, so calling this again, or on a cookie
			// that was never added, works on the same key.
			main.Cookies.Remove(CookieInt);
		}
	}
}
