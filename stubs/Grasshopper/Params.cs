// Plain stand-in for Grasshopper (the host program that loads this plug-in), written for this project.
using System.Collections.Generic;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>
    /// One input or output of a component: what it is called, what type it holds, and its data.
    /// A default given at registration is its data until the host sets other data.
    /// </summary>
    public class GH_Parameter
    {
        public string NickName { get; set; }
        public string TypeName { get; set; }
        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public List<object> Data { get; } = new List<object>();
    }
}

namespace Grasshopper.Kernel
{
    public abstract class GH_ParamManager
    {
        private readonly List<GH_Parameter> parameters;

        protected GH_ParamManager(List<GH_Parameter> parameters)
        {
            this.parameters = parameters;
        }

        public GH_Parameter this[int index] => parameters[index];

        private int Add(string typeName, string nickname, GH_ParamAccess access, object defaultValue)
        {
            var parameter = new GH_Parameter { NickName = nickname, TypeName = typeName, Access = access };
            if (defaultValue != null) parameter.Data.Add(defaultValue);
            parameters.Add(parameter);
            return parameters.Count - 1;
        }

        /// <summary>
        /// In this stub the name and description arguments are ignored and only the nickname is
        /// stored, unlike Grasshopper, which keeps all three on the parameter.
        /// </summary>
        public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Geometry", nickname, access, null);
        public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Point", nickname, access, null);
        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int? defaultValue = null) => Add("Integer", nickname, access, defaultValue);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double? defaultValue = null) => Add("Number", nickname, access, defaultValue);
        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string defaultValue = null) => Add("Text", nickname, access, defaultValue);
        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool? defaultValue = null) => Add("Boolean", nickname, access, defaultValue);
        public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Curve", nickname, access, null);
        public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane? defaultValue = null) => Add("Plane", nickname, access, defaultValue);
        public int AddSurfaceParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Surface", nickname, access, null);
        public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Brep", nickname, access, null);
        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Generic", nickname, access, null);
        public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Colour", nickname, access, null);
    }

    public class GH_InputParamManager : GH_ParamManager
    {
        public GH_InputParamManager(List<GH_Parameter> parameters) : base(parameters)
        {
        }
    }

    public class GH_OutputParamManager : GH_ParamManager
    {
        public GH_OutputParamManager(List<GH_Parameter> parameters) : base(parameters)
        {
        }
    }
}
