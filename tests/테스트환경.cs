/*
 * Shared test helpers: 설정 writes or deletes the settings file beside the test binaries, 임시파일
 * returns a unique temp path without creating it, and 사용자등록 registers the I사용자 whose
 * IsRunningAtServer the Excel engine choice reads.
 */
using System;
using System.IO;
using Talrafen.Contracts.Security;
using Talrafen.Util;
using Xunit;

// 프로그램환경설정.txt와 Dependency는 프로그램 하나에 하나씩이라 테스트를 차례로 돌린다.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talrafen.Util.Tests
{
	static class 테스트환경
	{
		public static string 설정파일 => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "프로그램환경설정.txt");

		/// <summary>null이면 설정 파일을 지운다</summary>
		public static void 설정(string 내용)
		{
			if (내용 == null) File.Delete(설정파일);
			else File.WriteAllText(설정파일, 내용);
		}

		/// <summary>
		/// A new GUID per call keeps files from different tests and runs apart.
		/// </summary>
		public static string 임시파일(string 확장자) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + 확장자);

		public static void 사용자등록(bool 서버에서실행)
		{
			Dependency.Register<I사용자>(() => new 사용자 { IsRunningAtServer = 서버에서실행 });
		}

		class 사용자 : I사용자
		{
			public bool IsRunningAtServer { get; set; }
		}
	}
}
