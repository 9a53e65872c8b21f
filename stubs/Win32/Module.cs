// Stand-in for the Windows API: the global class through which the C++/CLI-shaped code calls
// user32, gdi32, ole32, oleacc and msvcrt. Members are added by the parts that call them.
public static unsafe partial class Module
{
}
