/*
 * Names the two axes, horizontal and vertical, that edge queries choose between.
 */
namespace TELMEVIO {
	public enum Axes {
		Horizontal,
		Vertical
	}
}
