using Talrafen.Contracts.Entities;
using Talrafen.Contracts.Entities.Enums;
using Talrafen.Contracts.SMIE;
using System;

namespace Talrafen.Util.SMIE
{																	 
	public class SMIE생성기 : ISMIE생성기
	{
		public ISMIE createSMIE(판매처 판매처)
		{
			// Picks the implementation registered for the site code; the instance is initialised
			// before it is returned, and a null one is returned as it is.
			var thing=Dependency.Resolve<ISMIE>(판매처.사이트.코드);
			thing?.init(판매처);
			return thing;
		}
		public ISMIE createSMIEwith로그인(판매처 판매처)
		{
			var thing = this.createSMIE(판매처);
			// Only a null from resolution is reported here as an unsupported site.
			if(thing==null) throw new ApplicationException("지원되지 않는 사이트 : " + 판매처.사이트.이름);
			bool result = thing.로그인();
			if(!result) throw new ApplicationException($"{판매처.사이트.이름}에 아이디 {판매처.아이디}로 로그인 실패! {thing.마지막에러}");
			return thing;
		}
	
	}
}
