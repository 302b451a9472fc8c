/*
 * A single shared instance holds the current mode, save slot, chapter, level and timers in fields
 * laid out sequentially, so their memory order matches declaration order.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public class SplitInfo
{
	public ulong magicNumber = 9710998101114;

	public enum Mode
	{
		Menus,
		Game,
		Paused,
		ChapterCompleted,
		Transitioning,
		Loading
	}

	public Mode mode;
	public int saveSlot = -1;
	public int chapter = -1;
	public int level = -1;

	public bool timersRunning;
	public long gameTimer;
	public long chapterTimer;
	public static ulong singletonMagicNumber = 13371337133713371337;
	public static readonly SplitInfo instance = new SplitInfo();
}
