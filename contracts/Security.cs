namespace Talrafen.Contracts.Security
{
	/// <summary>
	/// 현재 사용자. 라이브러리의 호출측이 Dependency에 등록한다.
	/// </summary>
	public interface I사용자
	{
		bool IsRunningAtServer { get; }
	}
}
