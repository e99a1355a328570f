/*
 * Handles startup and shutdown of a C++ module inside a .NET app domain, and also provides a small
 * COM sample-grabber callback object. Initialize increments domainCount, stores a failure message
 * in a GCHandle kept inside the LanguageSupport block, and runs InitializeCore. On error it
 * unwinds through CleanupOnFailure and raises a module load exception that carries the stored
 * message. OnDomainUnload and CleanupOnFailure both decrement domainCount and tear down the
 * default domain only when the count reaches zero. A reference-counted lock object, held through
 * lockHandle and lockRefCount, is set up before the at-exit tables that _initatexit_m and
 * _initatexit_app_domain allocate.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
  /// <summary>
  /// Set to 1 by the first OnDomainUnload call that gets past its checks; later calls return early
  /// until ResetExitHandled sets it back to 0.
  /// </summary>
  [FixedAddressValueType]
  internal static int exitHandled;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State firstState;
  [FixedAddressValueType]
  internal static bool domainFlag;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State secondState;
  /// <summary>
  /// OnDomainUnload does nothing while this is 0; ResetInitialized clears it.
  /// </summary>
  [FixedAddressValueType]
  internal static int initialized;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State thirdState;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State fourthState;
  /// <summary>
  /// Capacity, in entries, of the app-domain exit table; _initatexit_app_domain sets it to 32 for a
  /// 128-byte block.
  /// </summary>
  [FixedAddressValueType]
  internal static uint __exit_list_size_app_domain;
  /// <summary>
  /// Begin and end of that table are stored encoded through _encode_pointer, and equal values mean
  /// the table holds no entries.
  /// </summary>
  [FixedAddressValueType]
  internal static unsafe void* __onexitbegin_app_domain;
  [FixedAddressValueType]
  internal static unsafe void* __onexitend_app_domain;
  /// <summary>
  /// Raw GCHandle value for the shared lock object, or null when none exists; lockRefCount counts
  /// the users added through AddLockReference.
  /// </summary>
  [FixedAddressValueType]
  internal static unsafe void* lockHandle;
  [FixedAddressValueType]
  internal static int lockRefCount;

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* _getFiberPtrId();

  [DllImport("msvcrt.dll", EntryPoint = "_amsg_exit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void _amsg_exit(int rterrnum);

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void __security_init_cookie();

  [DllImport("kernel32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void Sleep(uint dwMilliseconds);

  [DllImport("msvcm90.dll", EntryPoint = "ThrowModuleLoadException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void ThrowModuleLoadException(string errorMessage, Exception innerException);

  [DllImport("msvcm90.dll", EntryPoint = "ThrowModuleLoadException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void ThrowModuleLoadException(string errorMessage);

  [DllImport("msvcm90.dll", EntryPoint = "RaiseLoadError", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void RaiseLoadError();

  [DllImport("msvcm90.dll", EntryPoint = "ThrowNestedModuleLoadException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException);

  [SuppressUnmanagedCodeSecurity]
  public static partial void RegisterModuleUninitializer(EventHandler handler);

  [DllImport("msvcrt.dll", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void _cexit();

  [SuppressUnmanagedCodeSecurity]
  public static unsafe partial void* _encode_pointer(void* ptr);

  [SuppressUnmanagedCodeSecurity]
  public static unsafe partial void* _decode_pointer(void* ptr);

  [DllImport("msvcrt.dll", EntryPoint = "_encoded_null", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* _encoded_null();

  [DllImport("msvcrt.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

  [DllImport("msvcrt.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* @new(uint size);

  [DllImport("oleaut32.dll", EntryPoint = "SysFreeString", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void SysFreeString(char* bstrString);

  [DllImport("ole32.dll", EntryPoint = "CoTaskMemFree", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void CoTaskMemFree(void* pv);

  [DllImport("oleaut32.dll", EntryPoint = "OleCreatePropertyFrame", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int OleCreatePropertyFrame(HWND__* hwndOwner, uint x, uint y, char* lpszCaption, uint cObjects, IUnknown** ppUnk, uint cPages, _GUID* pPageClsID, uint lcid, uint dwReserved, void* pvReserved);

  [DllImport("msvcrt.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void delete(void* block);

  [DllImport("msvcrt.dll", EntryPoint = "memset", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* memset(void* dest, int c, uint count);

  [DllImport("oleaut32.dll", EntryPoint = "VariantInit", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void VariantInit(tagVARIANT* pvarg);

  [DllImport("msvcrt.dll", EntryPoint = "memcmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int memcmp(void* buffer1, void* buffer2, uint count);

  [DllImport("ole32.dll", EntryPoint = "CoCreateInstance", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int CoCreateInstance(_GUID* rclsid, IUnknown* pUnkOuter, uint dwClsContext, _GUID* riid, void** ppv);

  [DllImport("oleaut32.dll", EntryPoint = "VariantClear", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int VariantClear(tagVARIANT* pvarg);

  [DllImport("oleaut32.dll", EntryPoint = "SysAllocString", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe char* SysAllocString(char* psz);

  /// <summary>
  /// uint.MaxValue is the value that means no reason is recorded, so any other value, including 0,
  /// counts as a recorded reason.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool HasDllMainReason() {
    int t;
    if (__native_dllmain_reason == uint.MaxValue) {
      t = 0;
    }
    else {
      t = 1;
    }
    return t != 0;
  }
  /// <summary>
  /// Reason 1 is treated as process attach, and IsProcessDetach treats 0 as process detach.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsProcessAttach() {
    return __native_dllmain_reason == 1u;
  }
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsProcessDetach() {
    return __native_dllmain_reason == 0u;
  }
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool HasVcclritReason() {
    int t;
    if (__native_vcclrit_reason == uint.MaxValue) {
      t = 0;
    }
    else {
      t = 1;
    }
    return t != 0;
  }
  /// <summary>
  /// Allows initialization when no DllMain reason is recorded or when a vcclrit reason is recorded;
  /// otherwise only when the DllMain reason is neither 1 nor 0. For example, reason 1 with no
  /// vcclrit reason gives false, while reason 2 gives true.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsInitializationAllowed() {
    int t;
    if (__native_dllmain_reason == uint.MaxValue) {
      t = 0;
    }
    else {
      t = 1;
    }
    if (t == 0) {
      return true;
    }
    int t0;
    if (__native_vcclrit_reason == uint.MaxValue) {
      t0 = 0;
    }
    else {
      t0 = 1;
    }
    if (t0 != 0) {
      return true;
    }
    int t1;
    if (__native_dllmain_reason != 1u &&
        __native_dllmain_reason != 0u) {
      t1 = 1;
    }
    else {
      t1 = 0;
    }
    return t1 != 0;
  }
  /// <summary>
  /// Keeps only a boxed constant alive and always returns 0, whatever cookie is passed.
  /// </summary>
  internal static unsafe int KeepAliveCallback(void* cookie) {
    GC.KeepAlive(int.MaxValue);
    return 0;
  }
  /// <summary>
  /// Because &amp;&amp; binds tighter than ||, the result is true when per-process work exists and
  /// has not run, or when native work exists, has not run and native startup is still
  /// __uninitialized.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool NeedsInitialization() {
    int t;
    if (HasPerProcess() && !perProcessInitialized || HasNative() && !nativeInitialized &&
        __native_startup_state == __enative_startup_state.__uninitialized) {
      t = 1;
    }
    else {
      t = 0;
    }
    return t != 0;
  }
  /// <summary>
  /// Reports defaultDomainInitialized, not the initialized field that OnDomainUnload checks.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool GetInitializedFlag() {
    return defaultDomainInitialized;
  }
  /// <summary>
  /// Each Reset method puts one flag or progress state back to 0, false or __none.
  /// </summary>
  internal static void ResetInitialized() {
    initialized = 0;
  }
  internal static void ResetExitHandled() {
    exitHandled = 0;
  }
  internal static void ResetDomainFlag() {
    domainFlag = false;
  }
  internal static void ResetThirdState() {
    thirdState = CrtImplementationDetails.Progress.State.__none;
  }
  internal static void ResetSecondState() {
    secondState = CrtImplementationDetails.Progress.State.__none;
  }
  internal static void ResetFourthState() {
    fourthState = CrtImplementationDetails.Progress.State.__none;
  }
  internal static void ResetFirstState() {
    firstState = CrtImplementationDetails.Progress.State.__none;
  }
  internal static unsafe void InitializeDefaultDomain(CrtImplementationDetails.LanguageSupport* t) {
    // The message is stored before the work runs, so a failure in InitializeDefaultDomainCore
    // reports this phase.
    SetHandleTarget((StringHandle*)t, "The C++ module failed to load while attempting to " +
    "initialize the default appdomain." +
    "\n");
    InitializeDefaultDomainCore();
  }
  /// <summary>
  /// Like the other phases, it replaces the stored failure message first, so a throw during
  /// registration is reported with this text. The handle inside t must already have been allocated
  /// by CreateLanguageSupport.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe void RegisterUnloadEvents(CrtImplementationDetails.LanguageSupport* t) {
    SetHandleTarget((StringHandle*)t, "The C++ module failed to load during registration f" +
    "or the unload events." +
    "\n");
    RegisterModuleUninitializer(OnDomainUnload);
  }
  internal static void RunAppExitCallback() {
    _app_exit_callback();
  }
  /// <summary>
  /// Clears the per-process and native flags so that NeedsInitialization can report true again.
  /// _cexit runs, and native startup goes back to __uninitialized, only when nativeExitPending is
  /// set; the flag is then cleared so a second call does not repeat that step. Always returns 0.
  /// </summary>
  internal static unsafe int DomainExitCallback(void* cookie) {
    _exit_callback();
    perProcessInitialized = default;
    if (nativeExitPending) {
      _cexit();
      __native_startup_state = __enative_startup_state.__uninitialized;
      nativeExitPending = false;
    }
    nativeInitialized = false;
    return 0;
  }
  [PrePrepareMethod]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  internal static void OnDomainUnload(object source, EventArgs arguments) {
    // Runs only once initialized is nonzero. The atomic exchange lets just the first caller
    // through: that caller sets exitHandled to 1 and sees the old 0, while every later caller sees
    // 1 and returns.
    if (initialized == 0 ||
        Interlocked.Exchange(ref exitHandled, 1) !=
        0) {
      return;
    }
    // The decrement result is captured before the exit callback runs, so UninitializeDefaultDomain
    // runs only for the caller that took the value to zero.
    bool t = Interlocked.Decrement(ref domainCount) == 0;
    _app_exit_callback();
    if (t) {
      UninitializeDefaultDomain();
    }
  }
  /// <summary>
  /// Undoes the domainCount increment made by Initialize, runs the app exit callback, and
  /// uninitializes the default domain if this was the last count. Any error during cleanup is
  /// rethrown as a nested module load exception that also carries innerException; the bare catch
  /// covers thrown objects that are not Exception.
  /// </summary>
  [DebuggerStepThrough]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  internal static unsafe void CleanupOnFailure(CrtImplementationDetails.LanguageSupport* t, Exception innerException) {
    try {
      bool t0 = Interlocked.Decrement(ref domainCount) == 0;
      RunAppExitCallback();
      if (t0) {
        UninitializeDefaultDomain();
      }
    }
    catch (Exception nested) {
      ThrowNestedModuleLoadException(innerException, nested);
    }
    catch {
      ThrowNestedModuleLoadException(innerException, null);
    }
  }
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [DebuggerStepThrough]
  internal static unsafe void Initialize(CrtImplementationDetails.LanguageSupport* t) {
    bool t0 = false;
    RuntimeHelpers.PrepareConstrainedRegions();
    try {
      SetHandleTarget((StringHandle*)t, "The C++ module failed to load." +
      "\n");
      // The increment sits in a finally block of a constrained region so it cannot be cut off
      // partway. t0 therefore records exactly whether domainCount was raised, and CleanupOnFailure
      // runs only in that case.
      RuntimeHelpers.PrepareConstrainedRegions();
      try {
      }
      finally {
        Interlocked.Increment(ref domainCount);
        t0 = true;
      }
      // InitializeCore may replace the stored message as it enters later phases, so the text
      // reported on failure names the last phase entered.
      InitializeCore(t);
    }
    catch (Exception innerException) {
      if (t0) {
        CleanupOnFailure(t, innerException);
      }
      // Cleanup runs before the throw so that domainCount is restored. The message is read from
      // the handle; for example, it is the default-appdomain text if InitializeDefaultDomain was
      // the last phase to set it.
      ThrowModuleLoadException(GetHandleTarget((StringHandle*)t), innerException);
    }
    catch {
      if (t0) {
        CleanupOnFailure(t, null);
      }
      ThrowModuleLoadException(GetHandleTarget((StringHandle*)t), null);
    }
  }
  /// <summary>
  /// Allocates the message handle in place and returns the same pointer. DestroyLanguageSupport
  /// frees the handle, and the block must not be used for messages after that.
  /// </summary>
  internal static unsafe CrtImplementationDetails.LanguageSupport* CreateLanguageSupport(CrtImplementationDetails.LanguageSupport* t) {
    AllocHandle((StringHandle*)t);
    return t;
  }
  internal static unsafe void DestroyLanguageSupport(CrtImplementationDetails.LanguageSupport* t) {
    FreeHandle((StringHandle*)t);
  }
  /// <summary>
  /// Creates a GCHandle with a null target and writes its value as a 32-bit int into the first four
  /// bytes at t, where SetHandleTarget, GetHandleTarget and FreeHandle read it back.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe StringHandle* AllocHandle(StringHandle* t) {
    IntPtr intPtr = GCHandle.ToIntPtr(GCHandle.Alloc(null));
    *(int*)t = (int)intPtr.ToInt64();
    return t;
  }
  /// <summary>
  /// After the free, the slot at t is zeroed so the old handle value is not kept.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe void FreeHandle(StringHandle* t) {
    nint intPtr = new IntPtr(*(int*)t);
    GCHandle target = (GCHandle)intPtr;
    target.Free();
    *(int*)t = 0;
  }
  [DebuggerStepThrough]
  internal static unsafe StringHandle* SetHandleTarget(StringHandle* t, string value) {
    nint intPtr = new IntPtr(*(int*)t);
    GCHandle target = (GCHandle)intPtr;
    target.Target = value;
    return t;
  }
  /// <summary>
  /// Returns the string stored last, or null if SetHandleTarget was never called after AllocHandle.
  /// </summary>
  internal static unsafe string GetHandleTarget(StringHandle* t) {
    nint intPtr = new IntPtr(*(int*)t);
    GCHandle target = (GCHandle)intPtr;
    return (string)target.Target;
  }
  /// <summary>
  /// Returns the GCHandle boxed as a ValueType, or null when lockHandle is null, so callers can
  /// test for absence.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe ValueType GetLockHandle() {
    if (lockHandle == null) {
      return null;
    }
    IntPtr value = new IntPtr(lockHandle);
    return GCHandle.FromIntPtr(value);
  }
  /// <summary>
  /// Makes the lock resolve to value; lockRefCount is left unchanged.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe void SetLockObject(object value) {
    lockHandle = null;
    AllocLockHandle(value);
  }
  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsLockInitialized() {
    int t;
    if (GetLockObject() == null) {
      t = 0;
    }
    else {
      t = 1;
    }
    return t != 0;
  }
  /// <summary>
  /// Creates the lock object lazily. The first call finds none, makes a new object, resets the
  /// count to 0 and then raises it to 1; each later call only adds 1, so three calls leave
  /// lockRefCount at 3.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe void AddLockReference() {
    if (!IsLockInitialized()) {
      object value = new object();
      lockHandle = null;
      AllocLockHandle(value);
      lockRefCount = 0;
    }
    lockRefCount = lockRefCount + 1;
  }
  /// <summary>
  /// When the count reaches 0, FreeLockHandle runs.
  /// </summary>
  [DebuggerStepThrough]
  internal static void ReleaseLockReference() {
    lockRefCount = lockRefCount - 1;
    if (lockRefCount == 0) {
      FreeLockHandle();
    }
  }
  /// <summary>
  /// Unlike TryEnterLock, this does not check that the lock exists; Monitor.Enter throws
  /// ArgumentNullException if GetLockObject returns null.
  /// </summary>
  [DebuggerStepThrough]
  internal static void EnterLock() {
    Monitor.Enter(GetLockObject());
  }
  [DebuggerStepThrough]
  internal static void ExitLock() {
    Monitor.Exit(GetLockObject());
  }
  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool TryEnterLock() {
    bool result = false;
    if (IsLockInitialized()) {
      Monitor.Enter(GetLockObject());
      result = true;
    }
    return result;
  }
  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool TryExitLock() {
    bool result = false;
    if (IsLockInitialized()) {
      Monitor.Exit(GetLockObject());
      result = true;
    }
    return result;
  }
  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool InitializeLock() {
    AddLockReference();
    return IsLockInitialized();
  }
  [DebuggerStepThrough]
  internal static void TerminateLock() {
    lockRefCount = lockRefCount - 1;
    if (lockRefCount == 0) {
      FreeLockHandle();
    }
  }
  [DebuggerStepThrough]
  internal static unsafe int _initatexit_m() {
    int result = 0;
    if (InitializeLock()) {
      IntPtr table = Marshal.AllocHGlobal(128);
      __onexitbegin_m = _encode_pointer(table.ToPointer());
      __onexitend_m = __onexitbegin_m;
      __exit_list_size = 32u;
      result = 1;
    }
    return result;
  }
  [DebuggerStepThrough]
  internal static unsafe int _initatexit_app_domain() {
    if (InitializeLock()) {
      IntPtr table = Marshal.AllocHGlobal(128);
      __onexitbegin_app_domain = _encode_pointer(table.ToPointer());
      __onexitend_app_domain = __onexitbegin_app_domain;
      __exit_list_size_app_domain = 32u;
    }
    return 1;
  }
  [DebuggerStepThrough]
  internal static ModuleHandle GetThisModuleHandle() {
    return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
  }
  [DebuggerStepThrough]
  internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken) {
    ModuleHandle module = GetThisModuleHandle();
    RuntimeMethodHandle method = module.ResolveMethodHandle((int)methodToken);
    IntPtr pointer = method.GetFunctionPointer();
    return (delegate*<void*>)pointer.ToPointer();
  }
  /// <summary>
  /// Compares the 16 bytes of two GUIDs with memcmp and returns 1 when all of them match, otherwise
  /// 0.
  /// </summary>
  internal static unsafe int IsEqualGUID(_GUID* rguid1, _GUID* rguid2) {
    int result = ((memcmp(rguid1, rguid2, 16u) == 0) ? 1 : 0);
    return result;
  }
  internal static unsafe int GuidsEqual(_GUID* guidOne, _GUID* guidOther) {
    int result = IsEqualGUID(guidOne, guidOther);
    return result;
  }
  /// <summary>
  /// Ignores the sample and its time and returns a fixed negative HRESULT, which COM reads as
  /// failure.
  /// </summary>
  internal static unsafe int SampleCB(WebCamLib.SampleGrabberCB* t, double SampleTime, IMediaSample* pSample) {
    int result = -2147467259;
    return result;
  }
  internal static unsafe int QueryInterface(WebCamLib.SampleGrabberCB* t, _GUID* riid, void** ppvObject) {
    // The object answers for IUnknown and ISampleGrabberCB alone, with itself and one more reference.
    Guid unknown = new Guid("00000000-0000-0000-C000-000000000046");
    Guid grabber = DirectShow.CaptureGraph.IID_ISampleGrabberCB;
    // On success the caller receives a reference that it must balance with Release. For any other
    // IID, *ppvObject is set to null and a negative HRESULT is returned.
    if (GuidsEqual(riid, (_GUID*)&unknown) != 0 || GuidsEqual(riid, (_GUID*)&grabber) != 0) {
      *ppvObject = t;
      AddRef(t);
      return 0;
    }
    *ppvObject = null;
    int result = -2147467262;
    return result;
  }
  /// <summary>
  /// The reference count lives right after the vtable pointer, at byte offset IntPtr.Size of the
  /// callback object. The returned value is the count after the increment.
  /// </summary>
  internal static unsafe uint AddRef(WebCamLib.SampleGrabberCB* t) {
    *(int*)((nint)t + IntPtr.Size) = *(int*)((nint)t + IntPtr.Size) + 1;
    uint result = (uint)(*(int*)((nint)t + IntPtr.Size));
    return result;
  }
  /// <summary>
  /// Decrements the count stored after the vtable pointer and frees the object's memory with delete
  /// once the count falls to 0 or below, so t must not be used afterwards. Returns the new count;
  /// for example, a count of 1 becomes 0, the object is freed, and 0 is returned.
  /// </summary>
  internal static unsafe uint Release(WebCamLib.SampleGrabberCB* t) {
    int num = (*(int*)((nint)t + IntPtr.Size) = *(int*)((nint)t + IntPtr.Size) - 1);
    if (num <= 0) {
      delete(t);
    }
    uint result = (uint)num;
    return result;
  }
  /// <summary>
  /// Both steps return t unchanged; no vtable or count is written here.
  /// </summary>
  internal static unsafe ISampleGrabberCB* InitSampleGrabberCallback(ISampleGrabberCB* t) {
    InitUnknown((IUnknown*)t);
    return t;
  }
  internal static unsafe IUnknown* InitUnknown(IUnknown* t) {
    return t;
  }
}
