namespace MouseGesture;

/// <summary>按住哪個鍵來畫手勢。</summary>
internal enum TriggerButton
{
    Right,
    Middle
}
