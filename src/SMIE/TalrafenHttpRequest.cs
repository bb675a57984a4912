/*
 * Sends HTTP requests through HttpWebRequest and keeps each outcome on the instance. GET forwards
 * to POST with empty data. POST reads the body that getStreamOfRequest buffers into memory and
 * decodes it with ResponseEncoding, which that call sets. Cookies, headers and Referer persist
 * between calls, and each response read makes its URL the next Referer, so one instance behaves
 * like one browsing session. POST never throws: a failure leaves ResultText empty and ErrorMessage
 * set.
 */
using Talrafen.Contracts.Entities.Enums;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using Talrafen.Contracts.SMIE;

namespace Talrafen.Util.SMIE
{
	public class TalrafenHttpRequest : IHttpRequest
	{
		public Encoding Encoding { get; set; }

		public Encoding ResponseEncoding { get; private set; }

		/// <summary>
		/// 헤더에 추가할 정보들 저장하여 POST, GET 호출하면 알아서 헤더 정보로 변환해줌
		/// </summary>
		public Dictionary<string, string> Header { get; set; }

		public CookieContainer CookieContainer { get; private set; }

		public string Referer { get; set; }

		/// <summary>
		/// GET, POST 호출 후 호출측에서 서버에서 넘겨준 값 사용할 수 있게끔 텍스트 변환한 것
		/// </summary>
		public string ResultText { get; private set; }

		/// <summary>
		/// 응답헤더정보
		/// </summary>
		public WebHeaderCollection ResultHeaders { get; set; }

		/// <summary>
		/// 웹사이트 통신 결과 Status Code
		/// </summary>
		public HttpStatusCode StatusCode { get; private set; }

		/// <summary>
		/// 웹사이트의 경우 상태코드 404 Page Not Found 와 같이 연결은 되나 페이지를 찾을 수 없거나 ddos 방지 문구페이지 등 일 때 
		/// 등 일반적으로 연결은 됐지만 원하는 결과가 아닐 때 발생
		/// </summary>
		public string ErrorMessage { get; private set; }

		public string Url { get; private set; }

		public string LastPostData { get; private set; }

		private static string _UserAgent;

		public TalrafenHttpRequest()
		{
			Encoding = Encoding.UTF8;
			Header = new Dictionary<string, string>();
			// Allows 1024 cookies in all, 300 per domain and 102400 bytes per cookie.
			CookieContainer = new CookieContainer(1024, 300, 102400);
			this.Referer = string.Empty;
			this.AddHeader("Accept-Language", "ko");
			this.ResultText = "";
		}

		public static string UserAgent
		{
			get
			{
				// The agent string is computed on first read and cached in a static field shared
				// by every instance.
				if (_UserAgent == null)
				{
					try
					{
					}
					finally
					{
						if (string.IsNullOrWhiteSpace(_UserAgent))
						{
							_UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64; Trident/7.0; rv:11.0) like Gecko/brasalix";
						}
					}
				}

				return _UserAgent;
			}
		}

		/// <summary>
		/// Removing first lets a later call replace a header instead of making Dictionary.Add throw
		/// on a duplicate name.
		/// </summary>
		public void AddHeader(string name, string value)
		{
			Header.Remove(name);
			Header.Add(name, value);
		}

		/// <summary>
		/// Empty post data makes getStreamOfRequest send a GET, so both verbs share one path.
		/// </summary>
		public void GET(string url)
		{
			this.POST(url, String.Empty);
		}

		public void POST(string url, string data)
		{
			ResultText = null;
			ErrorMessage = null;
			
			try
			{
				using (var stream = this.getStreamOfRequest(url, data))
				{
					// A null stream means getStreamOfRequest has already stored the reason.
					// Throwing sends it to the catch below, which sets ResultText to empty.
					if (stream == null)
						throw new ApplicationException(ErrorMessage);

					using (var sr = new StreamReader(stream, ResponseEncoding))
					{
						ResultText = sr.ReadToEnd();
					}
				}
			}
			catch (Exception ex)
			{
				ResultText = string.Empty;
				ErrorMessage = ex.Message;
			}
		}

		/// <summary>
		/// Returns the whole response body rewound to position 0, and the caller must dispose it.
		/// It returns null when no response arrived or any step threw. A WebException that carries
		/// a response, such as a 404 or 500, still returns that body, with ErrorMessage set and
		/// StatusCode holding the server's code.
		/// </summary>
		public MemoryStream getStreamOfRequest(string url, string postdata)
		{
			if (postdata == null) postdata = "";
			this.Url = url;
			this.LastPostData = postdata;
			ResultText = null;
			ErrorMessage = null;

			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.Url);

				// Every stored header is copied onto each request. A name HttpWebRequest reserves
				// for a property, such as User-Agent, makes Headers.Add throw, and the outer catch
				// turns that into a null result.
				foreach (string key in Header.Keys)
				{
					request.Headers.Add(key, Header[key]);
				}

				request.CookieContainer = CookieContainer;
				request.Referer = Referer;
				request.UserAgent = UserAgent;

				request.Accept = "*/*";

				request.KeepAlive = true;
				// Redirects are not followed, so a 3xx comes back as the response itself, with its
				// Location in ResultHeaders.
				request.AllowAutoRedirect = false;
				request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

				// Data that parses as JSON, such as {"a":1}, is sent as JSON. Anything else, such
				// as a=1&b=2, is sent as a form.
				string contentType = postdata.IsJson() ? "application/json" : "application/x-www-form-urlencoded";

				byte[] formdata;
				// Only the Encoding.UTF8 instance itself selects this branch. Any other encoding
				// object sends EUC-KR bytes.
				if (this.Encoding == Encoding.UTF8)
				{
					request.ContentType = contentType + "; charset=UTF-8";
					formdata = Encoding.UTF8.GetBytes(postdata);
				}
				else
				{
					request.ContentType = contentType + "; charset=EUC-KR";
					formdata = Encoding.GetEncoding("EUC-KR").GetBytes(postdata);
				}

				HttpWebResponse response;

				// Empty or whitespace post data sends a GET with no body. Otherwise the bytes are
				// written with an exact ContentLength before the response is read.
				try
				{
					//1. GET
					if (string.IsNullOrWhiteSpace(postdata))
					{
						request.Method = "GET";
						response = (HttpWebResponse)request.GetResponse();
					}
					//2. POST
					else
					{
						request.Method = "POST";
						request.ContentLength = formdata.Length;

						using (var stream = request.GetRequestStream())
						{
							stream.Write(formdata, 0, formdata.Length);
							stream.Close();
						}
						response = (HttpWebResponse)request.GetResponse();
					}
				}
				catch (WebException webEx)
				{
					// Without a response, as on a name lookup failure or a timeout, the method
					// returns null and keeps this message.
					ErrorMessage = webEx.Message;
					response = (HttpWebResponse)webEx.Response;
				}

				if (response == null)
					return null;

				this.ResultHeaders = response.Headers;
				this.ResponseEncoding = this.Encoding; // 요청 인코딩을 기본으로 두고, 응답 charset이 EUC-KR 또는 UTF-8이면 그것으로 바꿔주기
				try
				{
					if (response != null && !string.IsNullOrEmpty(response.CharacterSet))
					{
						// A charset name the runtime does not know makes GetEncoding throw. The
						// empty catch then keeps the request encoding, as happens for any charset
						// other than the two accepted.
						var encoding = Encoding.GetEncoding(response.CharacterSet);
						if (encoding == Encoding.GetEncoding("EUC-KR") || encoding == Encoding.UTF8)
							this.ResponseEncoding = encoding;
					}
				}
				catch { }

				// The body is copied into memory so the response can be closed here and still be
				// read afterwards.
				var stream2 = new MemoryStream();
				using (Stream stream = response.GetResponseStream())
					stream.CopyTo(stream2);

				stream2.Seek(0, SeekOrigin.Begin);

				// StatusCode and Referer change only once a response has been read, so a null
				// result keeps the previous values.
				this.StatusCode = response.StatusCode;
				this.Referer = this.Url;
				response.Close();
				return stream2;
			}
			catch (Exception ex)
			{
				ErrorMessage = ex.Message;
				return null;
			}
		}
	}
}
