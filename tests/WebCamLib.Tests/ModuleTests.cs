/*
 * Checks that first use ran the module start, with initialized at 1 and the lock set up. It also
 * checks that a native callback object answers IUnknown and ISampleGrabberCB with itself. Any
 * other interface gets E_NOINTERFACE (-2147467262) and a null answer, and the object counts its
 * references.
 */
using System;
using Xunit;

namespace WebCamLib.Tests;

public unsafe class ModuleTests
{
  [Fact]
  public void FirstUseStartsTheModule()
  {
    Assert.Equal(1, Module1.initialized);
    Assert.True(Module1.IsLockInitialized());
  }

  [Fact]
  public void CallbackObjectAnswersItsInterfacesAndFreesItselfOnLastRelease()
  {
    // A zero capture callback is enough, as no frame is delivered here.
    SampleGrabberCB* t = Module1.InitSampleGrabberCB((SampleGrabberCB*)Module1.@new((uint)sizeof(SampleGrabberCB)), IntPtr.Zero);
    Guid unknown = new Guid("00000000-0000-0000-C000-000000000046");
    Guid grabber = new Guid("0579154A-2B53-4994-B0D0-E773148EFF85");
    Guid other = new Guid("56A86899-0AD4-11CE-B03A-0020AF0BA770");
    void* answer;

    Assert.Equal(0, Module1.QueryInterface(t, (_GUID*)&unknown, &answer));
    Assert.True(answer == t);
    Assert.Equal(0, Module1.QueryInterface(t, (_GUID*)&grabber, &answer));
    Assert.True(answer == t);
    Assert.Equal(-2147467262, Module1.QueryInterface(t, (_GUID*)&other, &answer));
    Assert.True(answer == null);
    // The three releases undo the count that AddRef reports, and the last one reaches zero.
    Assert.Equal(3u, Module1.AddRef(t));
    Assert.Equal(2u, Module1.Release(t));
    Assert.Equal(1u, Module1.Release(t));
    Assert.Equal(0u, Module1.Release(t));
  }
}
