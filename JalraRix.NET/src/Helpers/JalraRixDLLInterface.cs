/*
 * Declares P/Invoke bindings into a native indicator library loaded from the References folder.
 * Its calls form a lifecycle. An init call returns a handle, and parameters are set against that
 * handle. Each bar is then pushed with its packed date, time, prices and volume. Results, or an
 * error text, are read back by handle and output index.
 */
using System.Runtime.InteropServices;

namespace JalraRix.NET.Helpers
{
    internal class JalraRixDLLInterface
    {
        /// <summary>
        /// EntryPoint, not the C# method name, decides which native function each declaration
        /// calls.
        /// </summary>
        [DllImport(@"References/JalraRix.dll", EntryPoint = "TAS_IndicatorInit")]
        internal static extern int TASIndicatorInit(string param1, string param2, string param3);
        [DllImport(@"References/JalraRix.dll", EntryPoint = "TAS_IndicatorSetBar")]
        internal static extern int JalraRixetBar(int param1, int param2, int param3, int param4, double param5, double param6, double param7, double param8, double param9, double param10);
        [DllImport(@"References/JalraRix.dll", EntryPoint = "TAS_IndicatorValue")]
        internal static extern double TASIndicatorValue(int param1, int param2);
        [DllImport(@"References/JalraRix.dll", EntryPoint = "TAS_IndicatorError")]
        internal static extern string TASIndicatorError(int param1);
        [DllImport(@"References/JalraRix.dll", EntryPoint = "TAS_IndicatorSetParameter")]
        internal static extern int JalraRixetParameter(int param1, int param2, double param3);
        [DllImport(@"References/JalraRix.dll", EntryPoint = "TAS_IndicatorTest")]
        internal static extern double TASIndicatorTest(int param1);
    }
}
