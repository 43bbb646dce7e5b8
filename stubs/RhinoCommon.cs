// Stand-in for RhinoCommon, the API of Rhino, a CAD host program: it is not served and runs only
// inside Rhino. A plain stand-in with only the members that the plug-in, its tests and the example
// call: a headless document holding meshes, its selection, meshing parameters and one viewport,
// settings kept in memory, and the command line written to standard output. Inside Rhino the real
// RhinoCommon is used.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Rhino
{
    public enum UnitSystem { None = 0, Millimeters = 2, Meters = 4 }

    public static class RhinoMath
    {
        public static double MetersPerUnit(UnitSystem units) => units switch
        {
            UnitSystem.Millimeters => 0.001,
            _ => 1.0
        };
    }

    public static class RhinoApp
    {
        public static void WriteLine(string message) => Console.WriteLine(message);
    }

    public class RhinoDoc
    {
        MeshingParameters _customMeshing = MeshingParameters.Default;

        /// <summary>No document is active in a host with no window.</summary>
        public static RhinoDoc ActiveDoc { get; }

        public static RhinoDoc CreateHeadless(string file3dmTemplatePath) => new();

        /// <summary>Null until the document is saved.</summary>
        public string Name { get; }
        public UnitSystem ModelUnitSystem { get; set; }
        public MeshingParameterStyle MeshingParameterStyle { get; set; } = MeshingParameterStyle.Fast;
        public ObjectTable Objects { get; } = new();
        public ViewTable Views { get; } = new();

        public void SetCustomMeshingParameters(MeshingParameters mp) => _customMeshing = mp;

        public MeshingParameters GetCurrentMeshingParameters() =>
            MeshingParameterStyle == MeshingParameterStyle.Custom ? _customMeshing : MeshingParameters.Default;
    }

    public class PersistentSettings
    {
        readonly Dictionary<string, string> _items = new();

        public bool TryGetString(string key, out string value) => _items.TryGetValue(key, out value);
        public string GetString(string key, string defaultValue) => _items.GetValueOrDefault(key, defaultValue);
        public void SetString(string key, string value) => _items[key] = value;
        public void DeleteItem(string key) => _items.Remove(key);
    }
}

namespace Rhino.Geometry
{
    public enum MeshingParameterStyle { Fast = 1, Custom = 9 }

    public enum MeshType { Render = 1 }

    public record struct Point3d(double X, double Y, double Z);
    public record struct Vector3d(double X, double Y, double Z);
    public record struct Point3f(float X, float Y, float Z);

    public record struct MeshFace(int A, int B, int C, int D)
    {
        public bool IsQuad => C != D;
    }

    public class MeshingParameters
    {
        public MeshingParameters(double density, double minimumEdgeLength) => MinimumEdgeLength = minimumEdgeLength;

        public static MeshingParameters Default => new(0, 0.0001);

        public double MinimumEdgeLength { get; set; }
        public double Tolerance { get; set; }
        public double GridAspectRatio { get; set; }
    }

    public class GeometryBase { }

    public class Mesh : GeometryBase
    {
        public MeshVertexList Vertices { get; } = new();
        public MeshFaceList Faces { get; } = new();
    }

    public class MeshVertexList : List<Point3f>
    {
        public int Add(double x, double y, double z)
        {
            Add(new Point3f((float)x, (float)y, (float)z));
            return Count - 1;
        }
    }

    public class MeshFaceList : List<MeshFace>
    {
        public int AddFace(int a, int b, int c) => AddFace(a, b, c, c);

        public int AddFace(int a, int b, int c, int d)
        {
            Add(new MeshFace(a, b, c, d));
            return Count - 1;
        }
    }
}

namespace Rhino.DocObjects
{
    public class RhinoObject
    {
        internal bool Selected;

        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; init; }

        /// <summary>Rhino meshes surfaces and solids for rendering; the stand-in holds only meshes, which have none.</summary>
        public Mesh[] GetMeshes(MeshType meshType) => Array.Empty<Mesh>();
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable
    {
        readonly List<RhinoObject> _objects = new();

        public Guid AddMesh(Mesh mesh)
        {
            var obj = new RhinoObject { Geometry = mesh };
            _objects.Add(obj);
            return obj.Id;
        }

        public bool Select(Guid objectId)
        {
            var obj = _objects.Find(o => o.Id == objectId);
            return obj != null && (obj.Selected = true);
        }

        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) =>
            _objects.Where(o => o.Selected);
    }

    public class ViewTable
    {
        public RhinoView ActiveView { get; } = new();

        /// <summary>There is no window to redraw.</summary>
        public void Redraw() { }
    }
}

namespace Rhino.Display
{
    public class RhinoView
    {
        public RhinoViewport ActiveViewport { get; } = new();
    }

    public class RhinoViewport
    {
        public Point3d CameraLocation { get; private set; } = new(0, -100, 50);
        public Point3d CameraTarget { get; private set; }
        public Vector3d CameraUp { get; } = new(0, 0, 1);
        public double Camera35mmLensLength { get; } = 50;

        public void SetCameraLocations(Point3d targetLocation, Point3d cameraLocation)
        {
            CameraTarget = targetLocation;
            CameraLocation = cameraLocation;
        }
    }
}

namespace Rhino.PlugIns
{
    public abstract class PlugIn
    {
        public PersistentSettings Settings { get; } = new();
    }
}

namespace Rhino.Commands
{
    public enum Result { Success }

    public enum RunMode { Interactive }

    public abstract class Command
    {
        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);
    }
}

namespace Rhino.UI
{
    /// <summary>Rhino docks and shows the panels; there is no window here to show them in.</summary>
    public static class Panels
    {
        public static void RegisterPanel(PlugIn plugIn, Type panelType, string caption, object icon) { }

        public static void OpenPanel(Guid panelId) { }
    }
}
