/*
 * Contracts for shopping mall modules. A factory builds an ISMIE for a 판매처, either plain or
 * through the 로그인-named variant. An ISMIE reports login success as a bool and exposes its last
 * error as text. IHttpRequest describes an HTTP client with a cookie container, whose results are
 * read back through properties after GET or POST.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Talrafen.Contracts.Entities;

namespace Talrafen.Contracts.SMIE
{
	/// <summary>
	/// 쇼핑몰 사이트 모듈. 라이브러리의 호출측이 사이트 코드마다 하나를 Dependency에 등록한다.
	/// </summary>
	public interface ISMIE
	{
		string 마지막에러 { get; }
		void init(판매처 판매처);
		bool 로그인();
	}

	public interface ISMIE생성기
	{
		ISMIE createSMIE(판매처 판매처);
		/// <summary>
		/// Differs from createSMIE only by name.
		/// </summary>
		ISMIE createSMIEwith로그인(판매처 판매처);
	}

	public interface IHttpRequest
	{
		Encoding Encoding { get; set; }
		Encoding ResponseEncoding { get; }
		Dictionary<string, string> Header { get; set; }
		CookieContainer CookieContainer { get; }
		string Referer { get; set; }
		string ResultText { get; }
		WebHeaderCollection ResultHeaders { get; set; }
		HttpStatusCode StatusCode { get; }
		string ErrorMessage { get; }
		string Url { get; }
		string LastPostData { get; }

		void AddHeader(string name, string value);
		void GET(string url);
		void POST(string url, string data);
		MemoryStream getStreamOfRequest(string url, string postdata);
	}
}
