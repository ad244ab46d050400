using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace Lannetra.Components.ElsterUtilities
{
    /// <summary>
    /// Base class for late-bound native libraries. The library is loaded by its full path
    /// (LoadLibrary on Windows, dlopen elsewhere), and each export is resolved by name the first
    /// time it is called and invoked through the delegate type given by the caller.
    /// </summary>
    public abstract class NativeLibrary
    {
        #region private fields -------------------------------------------------------------

        private readonly IntPtr _libraryHandle;
        private readonly Dictionary<string, Delegate> _functions = new Dictionary<string, Delegate>();

        /// <summary>
        /// Delegates whose function pointers were handed to native code. They are referenced here
        /// until they are unregistered, so the garbage collector cannot free them while the
        /// library may still call them.
        /// </summary>
        private readonly List<Delegate> _registeredCallbacks = new List<Delegate>();
        #endregion

        #region c'tors/d'tor ---------------------------------------------------------------

        protected NativeLibrary(string libraryPath, string libraryName)
        {
            var fileName = Path.Combine(libraryPath, libraryName);
            if (IsWindows)
            {
                _libraryHandle = LoadLibrary(fileName);
                if (_libraryHandle == IntPtr.Zero)
                    throw new DllNotFoundException(fileName + ": " + new Win32Exception(Marshal.GetLastWin32Error()).Message);
            }
            else
            {
                _libraryHandle = dlopen(fileName, RTLD_NOW);
                if (_libraryHandle == IntPtr.Zero)
                    throw new DllNotFoundException(Marshal.PtrToStringAnsi(dlerror()));
            }
        }
        #endregion

        #region protected methods ----------------------------------------------------------

        /// <summary>
        /// Calls the export through TDelegate. The boxed arguments are converted to the delegate's
        /// parameter types (e.g. an int for a uint parameter, an enum for an int); null stays null
        /// for reference types and becomes zero for value types.
        /// </summary>
        protected TResult Call<TResult, TDelegate>(string functionName, object[] args)
        {
            return (TResult)ConvertTo(Invoke<TDelegate>(functionName, args), typeof(TResult));
        }

        /// <summary>
        /// Calls an export whose result, if any, is a pointer. Any other result gives IntPtr.Zero.
        /// </summary>
        protected IntPtr Call<TDelegate>(string functionName, object[] args = null)
        {
            var result = Invoke<TDelegate>(functionName, args);
            return result is IntPtr ? (IntPtr)result : IntPtr.Zero;
        }

        protected TResult CallGetHandleToCertificate<TResult, TDelegate>(string functionName, out IntPtr certificateHandle, out uint infoPinSupport, string pathToKeystore)
        {
            var args = new object[] { IntPtr.Zero, 0u, pathToKeystore };
            var result = Invoke<TDelegate>(functionName, args);
            certificateHandle = (IntPtr)args[0];
            infoPinSupport = (uint)args[1];
            return (TResult)ConvertTo(result, typeof(TResult));
        }

        protected TResult CallGetPinStatus<TResult, TDelegate>(string functionName, IntPtr certificateHandle, out uint pinStatus, uint keyType)
        {
            var args = new object[] { certificateHandle, 0u, keyType };
            var result = Invoke<TDelegate>(functionName, args);
            pinStatus = (uint)args[1];
            return (TResult)ConvertTo(result, typeof(TResult));
        }

        /// <summary>
        /// Keeps the callback alive and returns the function pointer native code may call.
        /// </summary>
        protected IntPtr Register(Delegate callback)
        {
            lock (_registeredCallbacks)
            {
                _registeredCallbacks.Add(callback);
            }
            return Marshal.GetFunctionPointerForDelegate(callback);
        }

        /// <summary>
        /// Releases a callback given to Register, so it can be collected.
        /// </summary>
        protected void Unregister(Delegate callback)
        {
            lock (_registeredCallbacks)
            {
                _registeredCallbacks.Remove(callback);
            }
        }
        #endregion

        #region private methods ------------------------------------------------------------

        private object Invoke<TDelegate>(string functionName, object[] args)
        {
            var function = GetFunction(functionName, typeof(TDelegate));
            var parameters = function.Method.GetParameters();
            if (args != null)
            {
                for (int i = 0; i < args.Length && i < parameters.Length; i++)
                {
                    var type = parameters[i].ParameterType;
                    args[i] = ConvertTo(args[i], type.IsByRef ? type.GetElementType() : type);
                }
            }
            return function.DynamicInvoke(args);
        }

        private Delegate GetFunction(string functionName, Type delegateType)
        {
            lock (_functions)
            {
                Delegate function;
                if (!_functions.TryGetValue(functionName, out function))
                {
                    var address = IsWindows ? GetProcAddress(_libraryHandle, functionName) : dlsym(_libraryHandle, functionName);
                    if (address == IntPtr.Zero)
                        throw new EntryPointNotFoundException("Unable to find an entry point named '" + functionName + "' in the native library.");
                    function = Marshal.GetDelegateForFunctionPointer(address, delegateType);
                    _functions.Add(functionName, function);
                }
                return function;
            }
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            if (value is Enum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            return Convert.ChangeType(value, type);
        }

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX; }
        }

        private const int RTLD_NOW = 2;

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlerror();

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);
        #endregion
    }
}
