namespace MouseGesture;

/// <summary>手勢可以執行的動作。</summary>
internal enum ActionType
{
    /// <summary>對目標視窗送出按鍵組合。</summary>
    SendKeys,
    Minimize,
    /// <summary>最大化；已經最大化時還原。</summary>
    Maximize,
    Close,
    /// <summary>啟動程式，參數寫成「路徑|引數」。</summary>
    LaunchApp,
    OpenUrl
}
