// net48 沒有的 .NET 成員：程式碼照新版 .NET 的寫法呼叫，這裡用 C# 14 的擴充成員補上。
namespace MouseGesture
{
    internal static class NetFrameworkCompat
    {
        extension(Math)
        {
            public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        }

        extension(Enum)
        {
            public static TEnum[] GetValues<TEnum>() where TEnum : struct, Enum => (TEnum[])Enum.GetValues(typeof(TEnum));
        }

        extension(Environment)
        {
            /// <summary>本程式自己的執行檔；由其他程式載入時也不變。</summary>
            public static string? ProcessPath => typeof(NetFrameworkCompat).Assembly.Location;
        }

        extension(TextBox box)
        {
            /// <summary>空白時顯示的灰色提示文字（EM_SETCUEBANNER）。</summary>
            public string PlaceholderText
            {
                set => Native.SendMessage(box.Handle, Native.EM_SETCUEBANNER, new IntPtr(1), value);
            }
        }
    }
}

namespace System.Runtime.CompilerServices
{
    internal static class IsExternalInit;
}
