using System;
using System.Collections.Generic;

namespace Talrafen.Util
{
	/// <summary>
	/// 라이브러리의 호출측이 현재 사용자, 로그 저장소, 사이트 코드마다의 사이트 모듈을 넘겨주는 곳.
	/// 형식(과 이름)마다 생성자를 하나 등록하고, Resolve할 때마다 그것으로 만든다.
	/// </summary>
	public static class Dependency
	{
		static readonly Dictionary<string, Func<object>> 생성자들 = new Dictionary<string, Func<object>>();

		public static void Register<T>(Func<T> 생성자, string 이름 = null) where T : class
		{
			lock (생성자들)
				생성자들[키(typeof(T), 이름)] = 생성자;
		}

		public static T Resolve<T>()
		{
			return Resolve<T>(null);
		}

		public static T Resolve<T>(string 이름)
		{
			Func<object> 생성자;
			lock (생성자들)
			{
				if (!생성자들.TryGetValue(키(typeof(T), 이름), out 생성자))
					throw new ApplicationException($"등록되지 않은 형식입니다 : {typeof(T).FullName} (이름 : {이름})");
			}
			return (T)생성자();
		}

		static string 키(Type 형식, string 이름)
		{
			return 형식.FullName + "|" + 이름;
		}
	}
}
