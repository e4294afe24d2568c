// Stand-in for the GameSparks SDK's core (GameSparks.Core): the offline server GS, the key/value
// documents GSData/GSRequestData/GSObject and GSEnumerable. A stand-in: no network, no canned data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace GameSparks.Core
{
	/// <summary>
	/// The server, offline: never available, and every request sent gets an error answer.
	/// </summary>
	public static class GS
	{
		public static bool Available { get { return false; } }

		internal static GSObject Send(GSRequestData request)
		{
			var errors = new GSRequestData().AddString("error", "service unavailable");
			return (GSObject)new GSObject().AddObject("error", errors);
		}
	}

	/// <summary>
	/// A plain key/value document. Nested documents are kept as dictionaries and lists as lists,
	/// so JSON writes the whole tree.
	/// </summary>
	public class GSData
	{
		protected readonly IDictionary<string, object> data;

		public GSData() : this(new Dictionary<string, object>()) {}

		public GSData(IDictionary<string, object> data)
		{
			this.data = data ?? new Dictionary<string, object>();
		}

		public IDictionary<string, object> BaseData { get { return data; } }

		public string JSON { get { return JsonSerializer.Serialize(data); } }

		public bool ContainsKey(string name) { return data.ContainsKey(name); }

		private object Get(string name)
		{
			object value;
			return data.TryGetValue(name, out value) ? value : null;
		}

		public string GetString(string name) { return Get(name) as string; }

		public int? GetInt(string name) { var v = Get(name); return v == null ? null : Convert.ToInt32(v); }

		public long? GetLong(string name) { var v = Get(name); return v == null ? null : Convert.ToInt64(v); }

		public long? GetNumber(string name) { return GetLong(name); }

		public bool? GetBoolean(string name) { var v = Get(name); return v == null ? null : Convert.ToBoolean(v); }

		public GSData GetGSData(string name)
		{
			var d = Get(name) as IDictionary<string, object>;
			return d == null ? null : new GSData(d);
		}

		public List<GSData> GetGSDataList(string name)
		{
			var list = Get(name) as IEnumerable<object>;
			return list == null ? null : list.Select(d => new GSData((IDictionary<string, object>)d)).ToList();
		}

		public List<GSData> GetObjectList(string name) { return GetGSDataList(name); }
	}

	/// <summary>
	/// A document that is written to: the body of a request.
	/// </summary>
	public class GSRequestData : GSData
	{
		public GSRequestData AddString(string name, string value) { data[name] = value; return this; }

		public GSRequestData AddNumber(string name, long value) { data[name] = value; return this; }

		public GSRequestData AddBoolean(string name, bool value) { data[name] = value; return this; }

		public GSRequestData AddStringList(string name, List<string> value) { data[name] = value; return this; }

		public GSRequestData AddObject(string name, GSData value) { data[name] = value == null ? null : value.BaseData; return this; }
	}

	/// <summary>
	/// A whole message as it comes from the server.
	/// </summary>
	public class GSObject : GSRequestData
	{
	}

	/// <summary>
	/// Wraps each document of a list as a typed entry while it is enumerated; a missing list is empty.
	/// </summary>
	public class GSEnumerable<T> : IEnumerable<T>
	{
		private readonly List<GSData> list;
		private readonly Func<GSData, T> wrap;

		public GSEnumerable(List<GSData> list, Func<GSData, T> wrap)
		{
			this.list = list ?? new List<GSData>();
			this.wrap = wrap;
		}

		public IEnumerator<T> GetEnumerator() { return list.Select(wrap).GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
