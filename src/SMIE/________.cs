using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using Talrafen.Contracts.Entities;
using Talrafen.Contracts.Entities.Enums;
using Newtonsoft.Json;

namespace Talrafen.Util.SMIE
{
	public static class 표준데이터변환기
	{
		/// <summary>
		/// 주문 -> 발주서상품들
		/// 이 함수의 용도 중 하나는 주문의 상품명을 표준 상품명으로 변경시 필요한 함수
		/// (이 함수를 호출하고 이 발주서상품들을 수정 + 적용 해주는 방식으로. 발주서 내용과 상품바코드까지 변경된다.)
		/// </summary>
		/// <param name="주문"></param>
		/// <returns></returns>
		public static 발주서상품[] Deserialize발주서상품(주문 주문)
		{
			var results = new List<발주서상품>();

			var 상품발주서상품 = new 발주서상품();
			상품발주서상품.주문일련번호 = 주문.일련번호;
			상품발주서상품.발주서수량 = 주문.수량;
			상품발주서상품.발주서상품텍스트 = 주문.상품.이름;
			if (string.IsNullOrEmpty(주문.선택사항?.이름))
			{
				상품발주서상품.발주서상품유형 = 발주서상품유형.상품;
				상품발주서상품.정규화옵션JSON = null;
			}
			else
			{
				상품발주서상품.발주서상품유형 = 발주서상품유형.옵션상품;
				// An option is stored as JSON with one entry in 옵션목록, an empty title and the
				// option name as content.
				JObject optionJsonSample = new JObject();
				optionJsonSample["옵션제목"] = "";
				optionJsonSample["옵션내용"] = 주문.선택사항.이름;
				JObject 자동종빙 = new JObject();
				자동종빙["옵션목록"] = new JArray(optionJsonSample);
				상품발주서상품.정규화옵션JSON = 자동종빙.ToString();
			}

			results.Add(상품발주서상품);


			if (!string.IsNullOrEmpty(주문.추가구성?.이름)) // 세트 구성품 있을 경우 상품에 추가
			{
				var 추가구성발주서상품 = new 발주서상품();
				추가구성발주서상품.주문일련번호 = 주문.일련번호;
				추가구성발주서상품.발주서상품유형 = 발주서상품유형.추가구성상품;
				// An add-on component is always recorded with quantity 1, whatever the order
				// quantity.
				추가구성발주서상품.발주서수량 = 1;
				추가구성발주서상품.발주서상품텍스트 = 주문.추가구성?.이름;

				results.Add(추가구성발주서상품);
			}

			return results.ToArray();
		}

		/// <summary>
		/// 발주서상품들 -> 주문
		/// </summary>
		public static 주문 Serialize발주서상품(IEnumerable<발주서상품> 발주서상품들)
		{
			주문 주문 = new 주문();
			// Only the first item decides the result; later items, such as an add-on, are ignored.
			// An empty sequence throws.
			var 발주서상품 = 발주서상품들.ElementAt(0);
			switch (발주서상품.발주서상품유형)
			{
				case 발주서상품유형.상품: //예전 오픈마켓에 올라온 바코드 없는 상품
					{
						주문.일련번호 = 발주서상품.주문일련번호;
						주문.수량 = 발주서상품.발주서수량;
						주문.상품 = new 상품 { 이름 = 발주서상품.발주서상품텍스트 };
					}
					break;
				case 발주서상품유형.옵션상품:
					{
						주문.일련번호 = 발주서상품.주문일련번호;
						주문.수량 = 발주서상품.발주서수량;
						주문.상품 = new 상품 { 이름 = 발주서상품.발주서상품텍스트 };
						// Needs JSON with at least one 옵션목록 entry, as Deserialize발주서상품 writes it.
						var jTarget = JObject.Parse(발주서상품.정규화옵션JSON);
						var 선택사항이름
							= (string)jTarget["옵션목록"][0]["옵션내용"];

						주문.선택사항 = new 선택사항 { 이름 = 선택사항이름 };
					}
					break;
				case 발주서상품유형.추가구성상품:
					{
						주문.일련번호 = 발주서상품.주문일련번호;
						주문.수량 = 발주서상품.발주서수량;
						주문.추가구성 = new 선택사항 { 이름 = 발주서상품.발주서상품텍스트 };
					}
					break;
			}

			return 주문;
		}
	}
}
