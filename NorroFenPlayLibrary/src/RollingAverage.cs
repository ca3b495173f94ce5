/*
 * Keeps the last N values in a ring buffer along with their running sum, so adding a value and
 * reading the average take the same time whatever N is.
 */
namespace NorroFenPlayLibrary
{
	/// <summary>
	/// Average of the last sampleCount values added.
	/// </summary>
	public class RollingAverage
	{
		private float[] sampleValues;
		private int sampleCount;
		private int currentPosition;
		private float valueSum;

		public RollingAverage(int sampleCount)
		{
			sampleValues = new float[sampleCount];
		}

		public void AddValue(float newValue)
		{
			// Subtracting the slot's old value (0 until the ring first fills) keeps valueSum equal
			// to the sum of the held samples. With 3 slots, adding 1, 2, 3 and 4 gives a sum of 9
			// and an average of 3.
			valueSum += newValue - sampleValues[currentPosition];
			sampleValues[currentPosition] = newValue;
			currentPosition = (currentPosition + 1) % sampleValues.Length;
			if (sampleCount < sampleValues.Length)
				sampleCount++;
		}

		public float AverageValue
		{
			get { return sampleCount == 0 ? 0 : valueSum / sampleCount; }
		}
	}
}
