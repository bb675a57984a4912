/*
 * Chooses and builds the IExcel implementation. On the server the built-in NPOI engine is always
 * chosen; elsewhere, the 엑셀엔진 program setting selects MicrosoftExcel only when it is that exact
 * text, and the built-in engine otherwise. If constructing the chosen engine throws, the other
 * engine is tried once, and a second failure propagates.
 */
using Talrafen.Contracts.Excel;
using Talrafen.Contracts.Security;
using System;

namespace Talrafen.Util.Excel
{
    public class 엑셀객체생성기 : IExcel생성기
    {
        public IExcel createExcel()
        {
            엑셀엔진 엑셀엔진;
            if (Dependency.Resolve<I사용자>().IsRunningAtServer)
                엑셀엔진 = Talrafen.Contracts.Excel.엑셀엔진.내장엑셀;
            else if (new 프로그램환경설정()["엑셀엔진"].문자열값 == "MicrosoftExcel")
                엑셀엔진 = Talrafen.Contracts.Excel.엑셀엔진.MicrosoftExcel;
            else
                엑셀엔진 = Talrafen.Contracts.Excel.엑셀엔진.내장엑셀;

            IExcel 엑셀;
            try
            {
                엑셀 = createExcel(엑셀엔진);
            }
            catch
            {
                if (엑셀엔진 == Talrafen.Contracts.Excel.엑셀엔진.MicrosoftExcel)
                    엑셀엔진 = Talrafen.Contracts.Excel.엑셀엔진.내장엑셀;
                else
                    엑셀엔진 = Talrafen.Contracts.Excel.엑셀엔진.MicrosoftExcel;

                엑셀 = createExcel(엑셀엔진);
            }

            return 엑셀;
        }

        public IExcel createExcel(엑셀엔진 엑셀엔진)
        {
            IExcel 엑셀;
            switch (엑셀엔진)
            {
                case 엑셀엔진.MicrosoftExcel:
                    엑셀 = new MicrosoftExcel();
                    break;
                case 엑셀엔진.내장엑셀:
                    엑셀 = new 내장엑셀NPOI();
                    break;
                default:
                    throw new ApplicationException("유효하지 않은 엑셀엔진!");
            }
            return 엑셀;
        }
    }
}
