/*
 * Numbers nine binary tags from one to nine; no member has zero.
 */
namespace SimpleJSON
{
	public enum JSONBinaryTag
	{
		Array = 1,
		Class = 2,
		Value = 3,
		IntValue = 4,
		DoubleValue = 5,
		BoolValue = 6,
		FloatValue = 7,
		LongValue = 8,
		Null = 9
	}
}
