using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace FendeVio.UI.Common.Prism;

/// <summary>
/// One Win32 path for WINDOWPLACEMENT (restore rect + show state). Use this instead of
/// scattering Left/Top/Width plus WindowState so load, show, and close always agree.
/// </summary>
internal static class WindowPlacementInterop
{
	private const int SW_SHOWNORMAL = 1;
	private const int SW_SHOWMINIMIZED = 2;

	[DllImport("user32.dll")]
	private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

	[DllImport("user32.dll")]
	private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

	/// <summary>
	/// Returns false with a default placement when the window has no HWND yet.
	/// </summary>
	public static bool TryGetPlacement(Window window, out WINDOWPLACEMENT placement)
	{
		placement = default;
		var handle = new WindowInteropHelper(window).Handle;
		if (handle == IntPtr.Zero)
		{
			return false;
		}

		return GetWindowPlacement(handle, out placement);
	}

	public static void ApplyPlacement(Window window, WINDOWPLACEMENT placement)
	{
		var handle = new WindowInteropHelper(window).Handle;
		if (handle == IntPtr.Zero)
		{
			return;
		}

		// SetWindowPlacement requires length to equal the struct size; callers need not set it.
		placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
		placement.flags = 0;

		// A window closed while minimized would otherwise reopen minimized;
		// restore it as a normal window instead.
		if (placement.showCmd == SW_SHOWMINIMIZED)
		{
			placement.showCmd = SW_SHOWNORMAL;
		}

		// Second call re-clamps against the resolved monitor after DPI / rect normalization
		// (Win32 idiom for restoring saved placement on multi-monitor setups).
		if (SetWindowPlacement(handle, ref placement))
		{
			SetWindowPlacement(handle, ref placement);
		}
	}

	/// <summary>
	/// Reapplying the current placement also turns a minimized window back into a normal one.
	/// </summary>
	public static void EnsureOnScreen(Window window)
	{
		if (TryGetPlacement(window, out var placement))
		{
			ApplyPlacement(window, placement);
		}
	}
}

/// <summary>
/// Field order matches the Win32 POINT layout and must not change.
/// </summary>
[Serializable]
public struct POINT
{
	public int X;
	public int Y;

	public POINT(int x, int y)
	{
		this.X = x;
		this.Y = y;
	}
}

/// <summary>
/// Field order Left, Top, Right, Bottom matches the Win32 RECT layout used inside WINDOWPLACEMENT.
/// </summary>
[Serializable]
public struct RECT
{
	public int Left;
	public int Top;
	public int Right;
	public int Bottom;

	public RECT(int left, int top, int right, int bottom)
	{
		this.Left = left;
		this.Top = top;
		this.Right = right;
		this.Bottom = bottom;
	}
}
