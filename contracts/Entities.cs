/*
 * Plain property bags with no logic: a 판매처 holds its 사이트, a 주문 holds a 상품 and two 선택사항 values, and
 * a 발주서상품 refers to an order only by a long number and carries an enum tag and a JSON string.
 */
namespace Talrafen.Contracts.Entities
{
	public class 사이트
	{
		public string 코드 { get; set; }
		public string 이름 { get; set; }
	}

	public class 판매처
	{
		public 사이트 사이트 { get; set; }
		public string 아이디 { get; set; }
	}

	public class 상품
	{
		public string 이름 { get; set; }
	}

	public class 선택사항
	{
		public string 이름 { get; set; }
	}

	public class 주문
	{
		public long 일련번호 { get; set; }
		public int 수량 { get; set; }
		public 상품 상품 { get; set; }
		public 선택사항 선택사항 { get; set; }
		/// <summary>
		/// Uses the same 선택사항 type as the line above.
		/// </summary>
		public 선택사항 추가구성 { get; set; }
	}

	public class 발주서상품
	{
		public long 주문일련번호 { get; set; }
		public int 발주서수량 { get; set; }
		public string 발주서상품텍스트 { get; set; }
		public Enums.발주서상품유형 발주서상품유형 { get; set; }
		public string 정규화옵션JSON { get; set; }
	}
}

namespace Talrafen.Contracts.Entities.Enums
{
	/// <summary>
	/// Declared without explicit values, so the members are 0, 1 and 2 in the order written.
	/// </summary>
	public enum 발주서상품유형
	{
		상품,
		옵션상품,
		추가구성상품,
	}
}
