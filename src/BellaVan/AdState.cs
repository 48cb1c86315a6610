/*
 * Names six states with implicit values zero to five, in order.
 */
namespace BellaVan{
	public enum AdState{
		Idle,
		Loading,
		Ready,
		Showing,
		Completed,
		Failed
	}
}
