// Stand-in for AutoCAD: command registration and runtime class names.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>
    /// Marks a method as the command named globalName; the host finds and runs it by that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    public class RXClass
    {
        internal RXClass(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
