// Stand-in for the Windows SDK headers: the SDK types the parts pass to each other and to Win32,
// with the 32-bit layouts the code's raw offsets use.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct tagRECT
{
    public int left;
    public int top;
    public int right;
    public int bottom;
}

[StructLayout(LayoutKind.Sequential)]
public struct tagPOINT
{
    public int x;
    public int y;
}

[StructLayout(LayoutKind.Sequential)]
public struct tagSIZE
{
    public int cx;
    public int cy;
}
