//The modes of the tutorial finger, passed to HUDFinger.SetMode
public class FingerMode
{
    public const int kTouchAndHold = 0;
    public const int kMotion = 1;
}
