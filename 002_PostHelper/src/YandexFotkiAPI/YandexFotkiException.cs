using System;
using MyFotkiAPI;

namespace YandexFotkiAPI
{
    /// <summary>
    /// Base for the Yandex.Fotki errors; it shares MyFotkiException's message and ErrorCode.
    /// </summary>
    public class YandexFotkiException : MyFotkiException
    {
        public YandexFotkiException(string message, Exception inner) : base(message, inner) { }
        public YandexFotkiException(string message) : base(message) { }
        public YandexFotkiException(ErrorCode code, string message) : base(code, message) { }
    }
}
