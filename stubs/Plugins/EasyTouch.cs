// Stand-in for the touch gesture plug-in's types that the game's Finger extends; gestures are not
// recognised here.
public class BaseFinger
{
}

public class EasyTouch
{
	public enum GestureType { }

	public enum SwipeDirection { }
}
