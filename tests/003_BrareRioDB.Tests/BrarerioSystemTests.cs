using System.Reflection;
using System.Reflection.Emit;
using BrareRio.Common.Geometry;
using Xunit;

namespace BrareRio.DB.Tests
{
  public unsafe class BrarerioSystemTests
  {
    delegate void StoreXform(BrarerioSystem system, Matrix3d* xform);

    [Fact]
    public void ConverterIsCreatedOnceAndXformReturnsTheStoredPointer()
    {
      var system = new BrarerioSystem();
      Assert.Same(system.getConverter(), system.getConverter());
      // Nothing in the project stores a matrix yet, so the test stores one as the native side would.
      var store = new DynamicMethod("store", null, new[] { typeof(BrarerioSystem), typeof(Matrix3d*) }, typeof(BrarerioSystem), true);
      var il = store.GetILGenerator();
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldarg_1);
      il.Emit(OpCodes.Stfld, typeof(BrarerioSystem).GetField("m_xform", BindingFlags.NonPublic | BindingFlags.Instance));
      il.Emit(OpCodes.Ret);
      Matrix3d matrix;
      ((StoreXform)store.CreateDelegate(typeof(StoreXform)))(system, &matrix);
      Assert.True(system.xform() == &matrix);
    }
  }
}
