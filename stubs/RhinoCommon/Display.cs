// Plain stand-in for Rhino's RhinoCommon (the CAD host), written for this project: a display pipeline that records draws.
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class DisplayPipeline
    {
        // What has been drawn, for the host to read afterwards.
        public List<(Line Line, Color Color)> Arrows { get; } = new List<(Line Line, Color Color)>();

        public void DrawArrow(Line line, Color color) => Arrows.Add((line, color));
    }
}
