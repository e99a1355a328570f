// Stand-in for the Visual C++ runtime's startup support that the C++ compiler links into a
// mixed-mode module: the types and Module1 members that the module start and unload use. A
// managed-only build has no native globals, so no native initialization step runs.
using System;
using System.Runtime.InteropServices;

namespace CrtImplementationDetails
{
  internal class Progress
  {
    internal enum State { __none, Started, Finished }
  }

  /// <summary>
  /// Holds the handle of the error message that names the start phase being run.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct LanguageSupport
  {
  }

  internal class ThisModule
  {
  }
}

/// <summary>
/// A 4-byte GCHandle slot whose target is a string.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct StringHandle
{
}

internal enum __enative_startup_state { __uninitialized, __initializing, __initialized }

internal partial class Module1
{
  // uint.MaxValue: unset, as no DllMain runs.
  internal static uint __native_dllmain_reason = uint.MaxValue;
  internal static uint __native_vcclrit_reason = uint.MaxValue;
  internal static __enative_startup_state __native_startup_state;
  internal static bool perProcessInitialized;
  internal static bool defaultDomainInitialized;
  internal static bool nativeInitialized;
  // Native initialization done by the module start, so _cexit runs at exit.
  internal static bool nativeExitPending;
  // Domains that hold the module.
  internal static int domainCount;
  // The process exit list: begin and end (encoded), and size.
  internal static unsafe void* __onexitbegin_m;
  internal static unsafe void* __onexitend_m;
  internal static uint __exit_list_size;

  internal static bool HasPerProcess() {
    return false;
  }
  internal static bool HasNative() {
    return false;
  }
  internal static unsafe void InitializeDefaultDomainCore() {
    KeepAliveCallback(null);
  }
  internal static unsafe void InitializeCore(CrtImplementationDetails.LanguageSupport* t) {
    domainFlag = AppDomain.CurrentDomain.IsDefaultAppDomain();
    if (domainFlag) {
      defaultDomainInitialized = true;
      thirdState = CrtImplementationDetails.Progress.State.Started;
      _initatexit_m();
      thirdState = CrtImplementationDetails.Progress.State.Finished;
      perProcessInitialized = true;
    }
    else if (NeedsInitialization()) {
      InitializeDefaultDomain(t);
    }
    fourthState = CrtImplementationDetails.Progress.State.Started;
    _initatexit_app_domain();
    fourthState = CrtImplementationDetails.Progress.State.Finished;
    initialized = 1;
    RegisterUnloadEvents(t);
  }
  internal static unsafe void UninitializeDefaultDomain() {
    if (GetInitializedFlag()) {
      DomainExitCallback(null);
    }
  }
  internal static unsafe void AllocLockHandle(object value) {
    lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
  }
  internal static object GetLockObject() {
    ValueType t = GetLockHandle();
    return t == null ? null : ((GCHandle)t).Target;
  }
  internal static unsafe void FreeLockHandle() {
    ((GCHandle)GetLockHandle()).Free();
    lockHandle = null;
  }
  internal static unsafe void _app_exit_callback() {
    __onexitbegin_app_domain = RunExitList(__onexitbegin_app_domain, __onexitend_app_domain);
  }
  internal static unsafe void _exit_callback() {
    __onexitbegin_m = RunExitList(__onexitbegin_m, __onexitend_m);
  }
  /// <summary>
  /// Calls the list's entries, the last registered first, frees its table and drops the lock
  /// reference that _initatexit_* took. Returns the cleared begin.
  /// </summary>
  internal static unsafe void* RunExitList(void* begin, void* end) {
    void** first = (void**)_decode_pointer(begin);
    if (first != null) {
      for (void** entry = (void**)_decode_pointer(end); --entry >= first;) {
        ((delegate*<void>)_decode_pointer(*entry))();
      }
      Marshal.FreeHGlobal((IntPtr)first);
      TerminateLock();
    }
    return null;
  }
  public static partial void RegisterModuleUninitializer(EventHandler handler) {
    AppDomain.CurrentDomain.DomainUnload += handler;
    AppDomain.CurrentDomain.ProcessExit += handler;
  }
  public static unsafe partial void* _encode_pointer(void* ptr) {
    return ptr;
  }
  public static unsafe partial void* _decode_pointer(void* ptr) {
    return ptr;
  }
}
