/*
 * Declares the Windows API entry points, structs and constants used for native window work:
 * layered-window drawing through GDI device contexts, window styles, placement, activation and
 * messages. The structs are laid out sequentially so they marshal as the native POINT, SIZE, RECT
 * and BLENDFUNCTION. Each call is a thin P/Invoke with no checks added here.
 */
using System;
using System.Runtime.InteropServices;

namespace DorlaBex
{
    /// <summary>
    /// The Windows API calls, structs and constants that the forms and Program use.
    /// </summary>
    static class Win32Interop
    {
        /// <summary>
        /// These are BLENDFUNCTION values. AC_SRC_OVER is the only blend operation, and
        /// AC_SRC_ALPHA says the source bitmap carries per-pixel alpha, which UpdateLayeredWindow
        /// uses when given ULW_ALPHA.
        /// </summary>
        public const byte AC_SRC_OVER = 0x00;
        public const byte AC_SRC_ALPHA = 0x01;
        public const int ULW_ALPHA = 0x02;

        /// <summary>
        /// Style and extended-style flags share one enum, so WS_DISABLED and WS_EX_NOACTIVATE have
        /// the same bit. A value is only meaningful in the word it is written to, style or extended
        /// style, and must not mix the two kinds.
        /// </summary>
        [Flags]
        public enum WindowStyleFlags : uint
        {
            WS_POPUP = 0x80000000,
            WS_DISABLED = 0x08000000,
            WS_EX_LAYERED = 0x00080000,
            WS_EX_NOACTIVATE = 0x08000000
        }

        [Flags]
        public enum ClassStyleFlags : uint
        {
            /// <summary>
            /// Both bits make the whole window repaint when its height or width changes.
            /// </summary>
            CS_VREDRAW = 0x0001,
            CS_HREDRAW = 0x0002
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Point
        {
            public int X;
            public int Y;

            public Point(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Size
        {
            public int Width;
            public int Height;

            public Size(int width, int height)
            {
                Width = width;
                Height = height;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Pack = 1 keeps the four bytes back to back as in the native struct, which
        /// UpdateLayeredWindow reads by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }

        /// <summary>
        /// Returns an HRESULT instead of throwing; zero means success.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true)]
        public static extern int SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string appId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// HandleRef keeps the managed owner of the handle alive until the call returns.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetWindowRect(HandleRef hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        /// <summary>
        /// The point is in the parent's client coordinates. The result is the parent itself when no
        /// child is there, and zero when the point is outside the parent.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr ChildWindowFromPoint(IntPtr hWndParent, Point point);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        static extern int SetWindowLong32(HandleRef hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        static extern IntPtr SetWindowLongPtr64(HandleRef hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// 32-bit user32 exports only SetWindowLong, so the entry point is picked by pointer size.
        /// </summary>
        public static IntPtr SetWindowLongPtr(HandleRef hWnd, int nIndex, IntPtr dwNewLong)
        {
            if (IntPtr.Size == 8)
                return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
            // On 32-bit a pointer fits in an int, so ToInt32 loses nothing and the old value is
            // widened back.
            return new IntPtr(SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()));
        }

        /// <summary>
        /// The window must have WS_EX_LAYERED, and hdcSrc must have the bitmap selected into a DC
        /// made by CreateCompatibleDC.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref Size psize, IntPtr hdcSrc, ref Point pptSrc, int crKey, ref BLENDFUNCTION pblend, int dwFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern bool DeleteDC(IntPtr hdc);

        /// <summary>
        /// Returns the object that was selected before; it has to be selected back before the DC or
        /// the new object is deleted.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern bool DeleteObject(IntPtr hObject);
    }

    /// <summary>
    /// The nCmdShow values of ShowWindow.
    /// </summary>
    enum WindowShowStyle
    {
        /// <summary>
        /// Shows the window at its last size and place without activating it.
        /// </summary>
        ShowNoActivate = 4
    }
}
