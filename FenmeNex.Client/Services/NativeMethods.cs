namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    /// <summary>
    /// Hosts the module initializer that prepares the Windows App SDK runtime before application
    /// code runs.
    /// </summary>
    internal class AutoInitialize
    {
        /// <summary>
        /// The runtime calls this once, when the assembly loads and before other code in it runs.
        /// The variables are set and the native library loaded before the first WinUI type is used.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            // Triggers Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK()
            Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    using System;

    /// <summary>
    /// The returned value is ignored. If the library is missing, the first call fails with
    /// DllNotFoundException during module initialization.
    /// </summary>
    internal static class NativeMethods
    {
        // Loading Microsoft.WindowsAppRuntime.dll is what matters: the function itself only returns S_OK.
        [System.Runtime.InteropServices.DllImport("Microsoft.WindowsAppRuntime.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }

    /// <summary>
    /// Provides functionality to automatically initialize the Windows Application SDK 
    /// in an undocked RegFree WinRT C#/WinRT application.
    /// </summary>
    internal class AutoInitialize
    {
        /// <summary>
        /// Provides functionality to set environment variables and ensures the Windows Application SDK is ready.
        /// This method sets two environment variables: 
        /// MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY and 
        /// MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY_PID. 
        /// It then calls the `WindowsAppRuntime_EnsureIsLoaded` method.
        /// </summary>
        internal static void AccessWindowsAppSDK()
        {
            // Set the environment variable for the base directory path
            Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", AppContext.BaseDirectory);

            // Set the environment variable for the process ID of the current application
            Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY_PID", Environment.ProcessId.ToString(System.Globalization.CultureInfo.InvariantCulture));

            // Call the WindowsAppRuntime_EnsureIsLoaded method to ensure the Windows Application SDK is ready to be used
            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
}
