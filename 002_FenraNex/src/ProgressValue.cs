/*
 * Percent and state text for one upload row. -1 marks failure.
 */
namespace FenraNex
{
	public class ProgressValue
	{
		public int Percent;
		public string State;
	}
}
