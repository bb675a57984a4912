/*
 * Builds URL-encoded query text from objects. ToNameValueCollection reads an object's properties,
 * such as an anonymous object's, into a NameValueCollection. ToUrlEncodedString then joins those
 * pairs as key=value separated by "&".
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Collections.Specialized;

namespace Talrafen.Util
{
	public static class HttpUtilityExtention
	{
		public static string ToUrlEncodedString(this NameValueCollection col)
		{
			// Only values are URL-encoded and keys go in raw. A key holding several values gives
			// them comma-joined, so a=1 and a=2 become a=1%2c2.
			var query = col.AllKeys.Select(key =>
				 key +
				 "=" +
				 HttpUtility.UrlEncode(col[key]));

			return String.Join("&", query);
		}

		public static NameValueCollection ToNameValueCollection(this object dynamicObject)
		{
			NameValueCollection outputCollection = new NameValueCollection();
			foreach (PropertyDescriptor propertyDescriptor in TypeDescriptor.GetProperties(dynamicObject))
			{
				// Null values and empty strings are left out of the collection.
				string str1 = propertyDescriptor.GetValue(dynamicObject)?.ToString();
				if (!string.IsNullOrEmpty(str1))
					outputCollection.Add(propertyDescriptor.Name, str1);
			}
			return outputCollection;
		}
	}
}
