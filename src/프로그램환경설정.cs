using System;
using System.Collections.Generic;
using System.IO;

namespace Talrafen.Util
{
	/// <summary>
	/// 프로그램 폴더의 프로그램환경설정.txt (한 줄에 이름=값). new 할 때마다 읽으며, 파일이 없으면 모두 기본값.
	/// </summary>
	public class 프로그램환경설정
	{
		readonly Dictionary<string, string> 설정들;

		public 프로그램환경설정()
		{
			string 설정파일 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "프로그램환경설정.txt");
			설정들 = txt.parse설정문자열(File.Exists(설정파일) ? File.ReadAllText(설정파일) : null);
		}

		/// <summary>
		/// 없는 설정의 문자열값은 null
		/// </summary>
		public 설정항목 this[string 이름]
		{
			get
			{
				string 값;
				설정들.TryGetValue(이름, out 값);
				return new 설정항목 { 문자열값 = 값 };
			}
		}

		public string 업체기본폴더
		{
			get { return this["업체기본폴더"].문자열값 ?? AppDomain.CurrentDomain.BaseDirectory; }
		}

		public class 설정항목
		{
			public string 문자열값 { get; internal set; }
		}

		public class 스크립트
		{
			public string 코드 { get; set; }
			public string 클래스명 { get; set; }
			public string 메인메소드 { get; set; }
		}
	}
}
