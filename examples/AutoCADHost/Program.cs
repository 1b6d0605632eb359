using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

namespace AutoCADHost
{
    /// <summary>
    /// Plays AutoCAD's part for the BrareRio plug-ins, on the AutoCAD stand-in. It runs a command
    /// found by its [CommandMethod] name, with the prompt answers on standard input, or builds a
    /// drawing, selects it and asks a contextual-tab rule whether its tab is shown.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length >= 3 && args[0] == "rule")
                return CallRule(args[1], args[2], args.Skip(3).ToArray());
            if (args.Length == 1)
                return RunCommand(args[0]);
            Console.Error.WriteLine("usage: AutoCADHost COMMAND   (prompt answers on standard input)\n" +
                "       AutoCADHost rule RULE ARGUMENT CLASS[:BLOCKNAME|:SUBTYPE]...");
            return 2;
        }

        static int RunCommand(string name)
        {
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*_BrareRio.dll"))
                foreach (Type type in Assembly.LoadFrom(file).GetTypes())
                    foreach (MethodInfo method in type.GetMethods())
                    {
                        var command = method.GetCustomAttribute<CommandMethodAttribute>();
                        if (command == null || !string.Equals(command.GlobalName, name, StringComparison.OrdinalIgnoreCase))
                            continue;
                        method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type), null);
                        return 0;
                    }
            Console.Error.WriteLine("Unknown command: " + name);
            return 1;
        }

        /// <summary>
        /// Each object is a class name, with ":" and the block name for AcDbBlockReference, or
        /// ":" and the SOFIBEM subtype (extended data) for any other class.
        /// </summary>
        static int CallRule(string rule, string argument, string[] objects)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            var ids = objects.Select(spec =>
            {
                string[] parts = spec.Split(new[] { ':' }, 2);
                if (parts[0] == "AcDbBlockReference")
                    return db.Add(new BlockReference(parts.Length > 1 ? parts[1] : ""));
                var obj = new DBObject(parts[0]);
                if (parts.Length > 1)
                    obj.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SOFIBEM"),
                        new TypedValue((int)DxfCode.ExtendedDataInteger16, short.Parse(parts[1])));
                return db.Add(obj);
            }).ToArray();
            MethodInfo method = typeof(BrareRio.ContextualUI).GetMethod(rule);
            Console.WriteLine(method.Invoke(null, new object[] { new Selection(ids), argument }));
            return 0;
        }
    }
}
