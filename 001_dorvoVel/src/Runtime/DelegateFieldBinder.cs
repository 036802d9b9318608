using System;
using System.Diagnostics.Tracing;
using System.Diagnostics.Eventing;

using System.Windows.Forms;

namespace dorvoVel.Runtime
{
    internal class DelegateFieldBinder
    {
        internal delegate void FieldDelegate(object o);
        internal static System.Reflection.Module AssemblyModule;
        static DelegateFieldBinder()
        {
            AssemblyModule = typeof(DelegateFieldBinder).Assembly.ManifestModule;
        }

        /// <summary>
        /// The argument is a row index into the TypeDef table, whose tokens start at 0x02000000.
        /// </summary>
        internal static void BindDelegateFields(int typemdt)
        {
            Type tyyp = AssemblyModule.ResolveType(0x02000000 + typemdt);
            foreach (System.Reflection.FieldInfo fieldInfo in tyyp.GetFields())
            {
                System.Reflection.MethodInfo methodInfo;
                // Each field is paired with the MethodDef (0x06000000) that has the same row
                // number as the field's row. Field order must therefore match method order.
                methodInfo = (System.Reflection.MethodInfo)AssemblyModule.ResolveMethod(fieldInfo.MetadataToken + 0x06000000);
                // Fields are static, so the target is null. Each delegate has the resolved type.
                fieldInfo.SetValue(null, System.Delegate.CreateDelegate(tyyp, methodInfo));
            }
        }
    }
}
