namespace Talrafen.Contracts.Data.DataManagers
{
	/// <summary>
	/// 로그를 DB에 남기는 저장소. 라이브러리의 호출측이 Dependency에 등록한다.
	/// </summary>
	public interface I로그저장소
	{
		void insert로그(string 화면경로, string 내용, string 추가정보1, string 추가정보2, string 추가정보3);
	}
}
