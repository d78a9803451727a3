using System;
using System.Collections.Generic;

namespace braraVia.Common
{
	/// <summary>
	/// A record of named values (field name → value).
	/// </summary>
	public class DataRecord : Dictionary<string, object>
	{
	}

	/// <summary>
	/// A list of records.
	/// </summary>
	public class DataRecords : List<DataRecord>
	{
	}
}
