// Stand-in for AutoCAD's Autodesk.AutoCAD.Runtime: only the members this project calls.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    // The host registers the command under this name; here the example calls the method itself.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
        }
    }

    public sealed class RXClass
    {
        internal RXClass(string dxfName)
        {
            DxfName = dxfName;
        }

        public string DxfName { get; }
    }
}
