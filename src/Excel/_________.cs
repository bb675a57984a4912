/*
 * Holds shared lookup tables for the Excel code: the numeric CLR types, nullable forms included,
 * that the NPOI save path right-aligns, and integer values labelled with Excel error names.
 */
namespace Talrafen.Util.Excel
{
    class 엑셀데이터타입정의
    {
        internal static readonly int[] 엑셀에러값 = new int[]
        {
            -2146826281, // #DIV/0!
            -2146826246, // #N/A
            -2146826259, // #NAME?
            -2146826288, // #NULL!
            -2146826252, // #NUM!
            -2146826265, // #REF!
            -2146826273, // #VALUE!
        };

        internal static readonly System.Type[] 숫자데이터타입 = new System.Type[]
        {
            typeof(decimal),
            typeof(decimal?),
            typeof(int),
            typeof(int?),
            typeof(long),
            typeof(long?),
            typeof(float),
            typeof(float?),
            typeof(double),
            typeof(double?),
        };
    }
}
