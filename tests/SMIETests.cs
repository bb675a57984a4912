/*
 * Checks that the SMIE factory resolves the module registered in Dependency under a seller's site
 * code, calls init with that seller and, where asked, logs in, turning a missing registration or a
 * failed login into ApplicationException. Also checks that 표준데이터변환기 splits an order into 발주서상품
 * items and rebuilds it. Then drives TalrafenHttpRequest against 테스트서버, a local HttpListener that
 * records every request, to check that cookies and the previous URL as Referer carry over, that
 * content types and encodings are set, and that HTTP errors and refused connections are reported
 * through properties instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Talrafen.Contracts.Entities;
using Talrafen.Contracts.Entities.Enums;
using Talrafen.Contracts.SMIE;
using Talrafen.Util.SMIE;
using Xunit;

namespace Talrafen.Util.Tests
{
	public class SMIETests
	{
		/// <summary>
		/// Stub module that keeps the seller given to init; 로그인 returns 로그인결과, and on false sets
		/// 마지막에러, which the factory's failure message ends with.
		/// </summary>
		class 테스트사이트 : ISMIE
		{
			public 판매처 받은판매처;
			public bool 로그인결과 = true;
			public string 마지막에러 { get; private set; }
			public void init(판매처 판매처) => 받은판매처 = 판매처;
			public bool 로그인()
			{
				if (!로그인결과) 마지막에러 = "비밀번호 오류";
				return 로그인결과;
			}
		}

		/// <summary>
		/// The id "tal" and the site name code + "몰" are the pieces the expected login failure
		/// message is built from, e.g. "FAIL" gives "FAIL몰" and "tal".
		/// </summary>
		static 판매처 판매처만들기(string 코드) => new 판매처 { 아이디 = "tal", 사이트 = new 사이트 { 코드 = 코드, 이름 = 코드 + "몰" } };

		[Fact]
		public void createSMIEwith로그인_사이트코드의_모듈을_초기화하고_로그인한다()
		{
			var 모듈 = new 테스트사이트();
			// The key matches the site code, and the factory lambda returns the captured instance,
			// so Assert.Same can show the factory handed back the registered module.
			Dependency.Register<ISMIE>(() => 모듈, "OK");
			var 판매처 = 판매처만들기("OK");

			Assert.Same(모듈, new SMIE생성기().createSMIEwith로그인(판매처));
			Assert.Same(판매처, 모듈.받은판매처);
		}

		[Fact]
		public void createSMIE_등록되지_않은_사이트와_로그인_실패를_알린다()
		{
			// A new stub with a failing login is created per resolve, so only the factory's
			// message can carry the error text.
			Dependency.Register<ISMIE>(() => new 테스트사이트 { 로그인결과 = false }, "FAIL");

			// Nothing is registered under "NONE", so resolving fails and the message must name
			// both the interface and the code.
			var 미등록 = Assert.Throws<ApplicationException>(() => new SMIE생성기().createSMIE(판매처만들기("NONE")));
			var 실패 = Assert.Throws<ApplicationException>(() => new SMIE생성기().createSMIEwith로그인(판매처만들기("FAIL")));

			Assert.Contains("ISMIE", 미등록.Message);
			Assert.Contains("NONE", 미등록.Message);
			Assert.Equal("FAIL몰에 아이디 tal로 로그인 실패! 비밀번호 오류", 실패.Message);
		}

		[Fact]
		public void 표준데이터변환기_주문과_발주서상품을_오간다()
		{
			var 주문 = new 주문 { 일련번호 = 7, 수량 = 2, 상품 = new 상품 { 이름 = "사과" }, 선택사항 = new 선택사항 { 이름 = "5kg" }, 추가구성 = new 선택사항 { 이름 = "바구니" } };

			// An order with both an option and an add-on yields two items: the option item carries
			// the order quantity 2, the add-on item quantity 1, and both keep serial 7.
			var 발주서상품들 = 표준데이터변환기.Deserialize발주서상품(주문);
			var 되돌린주문 = 표준데이터변환기.Serialize발주서상품(발주서상품들);

			Assert.Equal(new[] { 발주서상품유형.옵션상품, 발주서상품유형.추가구성상품 }, 발주서상품들.Select(x => x.발주서상품유형).ToArray());
			Assert.Equal(new[] { 2, 1 }, 발주서상품들.Select(x => x.발주서수량));
			Assert.Equal(new[] { 7L, 7L }, 발주서상품들.Select(x => x.주문일련번호));
			Assert.Equal("바구니", 발주서상품들[1].발주서상품텍스트);
			Assert.Equal((7L, 2, "사과", "5kg"), (되돌린주문.일련번호, 되돌린주문.수량, 되돌린주문.상품.이름, 되돌린주문.선택사항.이름));
		}

		[Fact]
		public void 표준데이터변환기_선택사항_없는_상품과_추가구성만의_발주서상품()
		{
			// Without an option the order becomes a single plain 상품 item with no normalized option
			// JSON, and serializing it back gives a null 선택사항.
			var 발주서상품들 = 표준데이터변환기.Deserialize발주서상품(new 주문 { 일련번호 = 1, 수량 = 3, 상품 = new 상품 { 이름 = "배" } });
			// A list holding only an add-on item rebuilds an order whose 추가구성 name comes from the
			// item text and whose 상품 is null.
			var 추가구성 = 표준데이터변환기.Serialize발주서상품(new[] { new 발주서상품 { 주문일련번호 = 1, 발주서수량 = 1, 발주서상품유형 = 발주서상품유형.추가구성상품, 발주서상품텍스트 = "상자" } });

			Assert.Single(발주서상품들);
			Assert.Equal(발주서상품유형.상품, 발주서상품들[0].발주서상품유형);
			Assert.Null(발주서상품들[0].정규화옵션JSON);
			Assert.Null(표준데이터변환기.Serialize발주서상품(발주서상품들).선택사항);
			Assert.Equal("상자", 추가구성.추가구성.이름);
			Assert.Null(추가구성.상품);
		}

		/// <summary>127.0.0.1의 HttpListener. 받은 요청을 적어 두고 응답기로 답한다.</summary>
		class 테스트서버 : IDisposable
		{
			readonly HttpListener listener = new HttpListener();
			public readonly string 주소;
			/// <summary>
			/// Filled from the listener thread under a lock, one tuple per request in arrival
			/// order, so tests can index them as first, second and third call.
			/// </summary>
			public readonly List<(string 메소드, string 경로, string 본문, string 형식, string 쿠키, string 참조)> 요청들 = new List<(string, string, string, string, string, string)>();

			public 테스트서버(Action<HttpListenerRequest, HttpListenerResponse> 응답기)
			{
				주소 = $"http://127.0.0.1:{빈포트()}/";
				listener.Prefixes.Add(주소);
				listener.Start();
				// Serves one request at a time until Dispose closes the listener; GetContext then
				// throws, the empty catch ends the loop, and IsBackground keeps the thread from
				// holding the test process open.
				new Thread(() =>
				{
					try
					{
						while (true)
						{
							var context = listener.GetContext();
							var 요청 = context.Request;
							// The body is decoded as EUC-KR whatever the content type, so the
							// EUC-KR test sees its Korean text intact while ASCII bodies read the
							// same either way.
							string 본문 = new StreamReader(요청.InputStream, Encoding.GetEncoding("EUC-KR")).ReadToEnd();
							lock (요청들) 요청들.Add((요청.HttpMethod, 요청.Url.AbsolutePath, 본문, 요청.ContentType, 요청.Headers["Cookie"], 요청.Headers["Referer"]));
							응답기(요청, context.Response);
							// Closing the response is what sends it; the responder only sets
							// headers and writes the body.
							context.Response.Close();
						}
					}
					catch { }
				}) { IsBackground = true }.Start();
			}

			/// <summary>
			/// Binding to port 0 lets the OS pick a free port, which is read and released; the last
			/// test uses a fresh one with nothing listening to get a refused connection.
			/// </summary>
			public static int 빈포트()
			{
				var 리스너 = new TcpListener(IPAddress.Loopback, 0);
				리스너.Start();
				int 포트 = ((IPEndPoint)리스너.LocalEndpoint).Port;
				리스너.Stop();
				return 포트;
			}

			public void Dispose() => listener.Close();
		}

		/// <summary>
		/// Sends the charset so the client decodes the Korean reply text as UTF-8.
		/// </summary>
		static void 쓰기(HttpListenerResponse 응답, string 본문)
		{
			byte[] 바이트 = Encoding.UTF8.GetBytes(본문);
			응답.ContentType = "text/plain; charset=UTF-8";
			응답.OutputStream.Write(바이트, 0, 바이트.Length);
		}

		[Fact]
		public void TalrafenHttpRequest_쿠키와_참조를_다음_요청에_싣는다()
		{
			using (var 서버 = new 테스트서버((요청, 응답) =>
			{
				// Only /login sets a cookie, so seeing session=abc on the later POSTs shows the
				// client kept it between calls.
				if (요청.Url.AbsolutePath == "/login") 응답.Headers.Add("Set-Cookie", "session=abc; Path=/");
				쓰기(응답, "안녕 " + 요청.Url.AbsolutePath);
			}))
			{
				var http = new TalrafenHttpRequest();
				http.AddHeader("X-Test", "1");

				http.GET(서버.주소 + "login");
				Assert.Equal("안녕 /login", http.ResultText);
				Assert.Equal(HttpStatusCode.OK, http.StatusCode);
				Assert.Null(http.ErrorMessage);

				http.POST(서버.주소 + "form", "a=1&b=%ED%95%9C");
				http.POST(서버.주소 + "json", "{\"a\":1}");

				// The first GET has an empty body and no cookie or Referer; each later request
				// carries the cookie and the URL of the call before it as Referer, and the
				// form-style body and the brace body get the urlencoded and JSON content types
				// with the client's charset.
				Assert.Equal(("GET", "", null, null), (서버.요청들[0].메소드, 서버.요청들[0].본문, 서버.요청들[0].쿠키, 서버.요청들[0].참조));
				Assert.Equal(("POST", "a=1&b=%ED%95%9C", "application/x-www-form-urlencoded; charset=UTF-8", "session=abc", 서버.주소 + "login"),
					(서버.요청들[1].메소드, 서버.요청들[1].본문, 서버.요청들[1].형식, 서버.요청들[1].쿠키, 서버.요청들[1].참조));
				Assert.Equal(("{\"a\":1}", "application/json; charset=UTF-8", 서버.주소 + "form"), (서버.요청들[2].본문, 서버.요청들[2].형식, 서버.요청들[2].참조));
			}
		}

		[Fact]
		public void TalrafenHttpRequest_EUC_KR로_보낸다()
		{
			using (var 서버 = new 테스트서버((요청, 응답) => 쓰기(응답, "ok")))
			{
				// Setting Encoding changes both the bytes of the body and the charset named in
				// Content-Type.
				var http = new TalrafenHttpRequest { Encoding = Encoding.GetEncoding("EUC-KR") };

				http.POST(서버.주소, "이름=한글");

				Assert.Equal(("이름=한글", "application/x-www-form-urlencoded; charset=EUC-KR"), (서버.요청들[0].본문, 서버.요청들[0].형식));
				Assert.Equal("ok", http.ResultText);
			}
		}

		[Fact]
		public void TalrafenHttpRequest_오류_상태와_연결_실패에도_던지지_않는다()
		{
			var http = new TalrafenHttpRequest();
			// A 404 must not throw: status, body and an ErrorMessage mentioning 404 are all kept.
			using (var 서버 = new 테스트서버((요청, 응답) => { 응답.StatusCode = 404; 쓰기(응답, "없음"); }))
				http.GET(서버.주소 + "missing");

			Assert.Equal(HttpStatusCode.NotFound, http.StatusCode);
			Assert.Equal("없음", http.ResultText);
			Assert.Contains("404", http.ErrorMessage);

			// Same instance against a port with no listener: the earlier body "없음" must be cleared
			// to "" and an error message set.
			http.GET($"http://127.0.0.1:{테스트서버.빈포트()}/");
			Assert.Equal("", http.ResultText);
			Assert.NotEmpty(http.ErrorMessage);
		}
	}
}
