/*
 * Maps DataTable rows onto new objects by matching column names to public property names through
 * reflection. DataTableToList runs ToObject on each row. A property with no column, or whose value
 * fails to convert, keeps its default.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Talrafen.Util
{
	public static class datatable
	{
		public static T ToObject<T>(this DataRow row) where T : class, new()
		{
			T obj = new T();

			foreach (PropertyInfo prop in obj.GetType().GetProperties())
			{
				try
				{
					if (row.Table.Columns.Contains(prop.Name))
					{
						// For Nullable properties, a value whose text is empty, DBNull included,
						// leaves the property null. Otherwise the value converts to the underlying
						// type.
						if (prop.PropertyType.IsGenericType && prop.PropertyType.Name.Contains("Nullable"))
						{
							if (!string.IsNullOrEmpty(row[prop.Name].ToString()))
							{
								prop.SetValue(obj, Convert.ChangeType(row[prop.Name], Nullable.GetUnderlyingType(prop.PropertyType), null), null);
							}
						}
						else
						{
							prop.SetValue(obj, Convert.ChangeType(row[prop.Name], prop.PropertyType), null);
						}
					}

				}
				catch
				{
					continue;
				}
			}

			return obj;
		}



		public static List<T> DataTableToList<T>(this DataTable table) where T : class, new()
		{
			try
			{
				List<T> list = new List<T>();

				foreach (var row in table.AsEnumerable())
				{
					T obj = ToObject<T>(row);
					list.Add(obj);
				}

				return list;
			}
			catch
			{
				// Any exception, such as a null table, gives null rather than a partial list.
				return null;
			}
		}

	}
}
