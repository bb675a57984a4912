using System;

namespace Talrafen.Util
{
	public class timelog
	{
		public DateTime 측정시작일시 { get; private set; }
		public DateTime 최종로깅일시 { get; private set; }

		public timelog()
		{ 측정시작일시 = 최종로깅일시 = DateTime.Now; }

		/// <summary>
		/// Marks the last logging time.
		/// </summary>
		public void log()
		{
			최종로깅일시 = DateTime.Now;
		}
	}
}
