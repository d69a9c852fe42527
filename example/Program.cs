// Does Grasshopper's part for the plug-in. With no arguments it lists the components
// it finds in the RenroVo assembly; with a component's nickname or class name it sets the inputs
// from the arguments, solves the component once and prints what came out; with --menu ITEM it
// clicks that item of the component's context menu.
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.Geometry;

internal static class Program
{
    private static int Main(string[] args)
    {
        // Every concrete GH_Component type in the plug-in's assembly is created through its
        // parameterless constructor, and Activator throws for a type that lacks one. Sorting by
        // category, then subcategory, then name fixes the order of both the listing and the name
        // lookup below.
        var components = typeof(RenroVo.AlignComponent).Assembly.GetTypes()
            .Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => (GH_Component)Activator.CreateInstance(t))
            .OrderBy(c => c.Category).ThenBy(c => c.SubCategory).ThenBy(c => c.Name)
            .ToList();
        if (args.Length == 0)
        {
            foreach (var c in components)
            {
                string inputs = string.Join(", ", c.Params.Input.Select(p => $"{p.NickName}:{p.TypeName}"));
                Console.WriteLine($"{c.Category}/{c.SubCategory}  {c.Name} ({c.NickName})  inputs: {inputs}");
            }
            return 0;
        }

        // The first argument is matched against either the nickname or the class name. If two
        // components share a name, the first one in the sorted list wins.
        var component = components.FirstOrDefault(c => c.NickName == args[0] || c.GetType().Name == args[0]);
        if (component == null)
        {
            Console.Error.WriteLine($"No component named {args[0]}.");
            return 1;
        }

        if (args.Length == 3 && args[1] == "--menu")
        {
            var menu = new ContextMenuStrip();
            component.AppendMenuItems(menu);
            // First throws when no top-level item has exactly this text, and submenus are not
            // searched.
            menu.Items.Cast<ToolStripItem>().First(item => item.Text == args[2]).PerformClick();
            Console.WriteLine("Press Enter to quit.");
            // Blocks until Enter is pressed, so the process stays alive after the click.
            Console.ReadLine();
            return 0;
        }

        // Argument i+1 feeds input i. Extra arguments are ignored, and inputs without an argument
        // keep their registration default. An empty argument skips its input too, so "Name '' 5"
        // sets only the second input.
        for (int i = 0; i < component.Params.Input.Count && i + 1 < args.Length; i++)
        {
            if (args[i + 1].Length == 0) continue;
            var input = component.Params.Input[i];
            // An item input takes the whole argument. List and tree inputs split it on ';', so
            // "1;2;3" gives three values.
            var texts = input.Access == GH_ParamAccess.item ? new[] { args[i + 1] } : args[i + 1].Split(';');
            // Clearing first makes the parsed values replace any registration default instead of
            // being added after it.
            input.Data.Clear();
            input.Data.AddRange(texts.Select(text => Parse(input.TypeName, text.Trim())));
        }

        component.Solve();

        foreach (var output in component.Params.Output)
            Console.WriteLine($"{output.NickName}: {string.Join("; ", output.Data)}");
        foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
            foreach (var message in component.RuntimeMessages(level))
                Console.WriteLine($"{level}: {message}");
        // The arrows are read from the fresh display that DrawViewportWires just drew into.
        var preview = new GH_PreviewArgs();
        component.DrawViewportWires(preview);
        foreach (var arrow in preview.Display.Arrows)
            Console.WriteLine($"arrow {arrow.Line.From} -> {arrow.Line.To} {arrow.Color.Name}");
        var doc = RhinoDoc.ActiveDoc;
        foreach (var obj in doc.Objects)
            Console.WriteLine($"object {obj.Id} on layer {doc.Layers[obj.Attributes.LayerIndex].Name}");
        return 0;
    }

    private static object Parse(string typeName, string text)
    {
        switch (typeName)
        {
            case "Number": return double.Parse(text, CultureInfo.InvariantCulture);
            case "Integer": return int.Parse(text, CultureInfo.InvariantCulture);
            case "Boolean": return bool.Parse(text);
            case "Text":
            case "Generic": return text;
        }
        // Any type name not handled above is read as points separated by spaces, each written
        // "x,y,z". For example, "0,0,0 1,0,0" gives two points.
        var points = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(ParsePoint).ToArray();
        switch (typeName)
        {
            // Only the first point is used, and any further points are ignored.
            case "Point": return points[0];
            case "Plane":
                // The plane keeps the world XY axes and only its origin moves.
                var plane = Plane.WorldXY;
                plane.Origin = points[0];
                return plane;
            case "Curve": return new Curve(points);
            // Surface and Brep need at least four points, and fewer throw an index error.
            case "Surface": return new Surface(points[0], points[1], points[2], points[3]);
            case "Brep": return new Surface(points[0], points[1], points[2], points[3]).ToBrep();
            // Other names, such as Geometry or Colour, give a Point when there is one point and a
            // polyline Curve when there are more.
            default: return points.Length == 1 ? (object)new Point(points[0]) : new Curve(points);
        }
    }

    private static Point3d ParsePoint(string text)
    {
        // Needs at least three numbers. Numbers after the third are ignored, and fewer throw.
        var xyz = text.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        return new Point3d(xyz[0], xyz[1], xyz[2]);
    }
}
