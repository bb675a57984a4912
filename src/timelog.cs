using System;

namespace Talrafen.Util
{
	public class timelog
	{
		public DateTime 측정시작일시 { get; private set; }
		public DateTime 최종로깅일시 { get; private set; }

		public timelog()
		{ }

		/// <summary>
		/// Does nothing; both timestamps keep their default value.
		/// </summary>
		public void log()
		{
		}
	}
}
