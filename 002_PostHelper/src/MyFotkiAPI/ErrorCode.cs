namespace MyFotkiAPI {
    /// <summary>
    /// The code a MyFotkiException carries; None unless a constructor is given one.
    /// </summary>
    public enum ErrorCode {
        None
    }
}
