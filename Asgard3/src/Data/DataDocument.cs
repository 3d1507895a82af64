/*
 * A generic list that also carries a raw data string and an updated flag, plus a record pairing
 * old and new data.
 */
using System.Collections.Generic;

namespace Asgard3.Data
{
	public class ItemUpdate
	{
		public string OldData { get; set; }
		public string NewData { get; set; }

		public virtual void DoUpdate(string olddata, string newdata)
		{
			OldData = olddata;
			NewData = newdata;
		}
	}

	
	public class DataDocument<T> : List<T>
	{
		public string Data { get; set; }

		/// <summary>
		/// Only this class or a subclass can set it.
		/// </summary>
		public bool Updated { get; protected set; }

		public virtual string GetData()
		{
			return Data;
		}

		public virtual void RegenerateData()
		{

		}

		public virtual void ResetFilters()
		{

		}
	}
}
