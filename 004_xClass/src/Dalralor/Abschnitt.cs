/*
 * Adds segment indices to a list and sums their lengths into a running total.
 */
using System.Collections;

namespace Dalralor
{
	public class Abschnitt
	{
		public double length = 0;
		public ArrayList segmentIDs = new ArrayList();

		public void AddSegment(int index, double sLength)
		{
			this.segmentIDs.Add(index);
			this.length += sLength;
		}
	}
}
