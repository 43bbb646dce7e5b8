using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;

using Rhino;
using Rhino.Geometry;

using glTFLoader;
using Schema = glTFLoader.Schema;

namespace Torsaria.Rhino
{
    /// <summary>
    /// Turns the document's selected objects into binary glTF (GLB), in metres and Y-up, with a
    /// camera where the active viewport's is.
    /// </summary>
    class GltfConverter
    {
        readonly RhinoDoc _doc;
        readonly SettingsProps _settings;
        readonly double _scale;
        readonly MemoryStream _buffer = new();
        readonly List<Schema.BufferView> _bufferViews = new();
        readonly List<Schema.Accessor> _accessors = new();
        readonly List<Schema.Mesh> _meshes = new();
        readonly List<Schema.Node> _nodes = new();

        public GltfConverter(RhinoDoc doc, SettingsProps settings)
        {
            _doc = doc;
            _settings = settings;
            _scale = RhinoMath.MetersPerUnit(doc.ModelUnitSystem);
        }

        public byte[] GetGltf()
        {
            // A mesh object is taken as it is; other objects by their render meshes, which follow
            // the document's meshing parameters.
            var objects = _doc.Objects.GetSelectedObjects(false, false)
                .Select(o => o.Geometry is Mesh mesh ? new[] { mesh } : o.GetMeshes(MeshType.Render));
            // Combine puts every selected mesh in one glTF mesh and node; otherwise each object has its own.
            IEnumerable<IEnumerable<Mesh>> groups = _settings.Combine ? new[] { objects.SelectMany(m => m) } : objects;
            foreach (var group in groups)
                AddMesh(group);
            var camera = AddCamera();
            var model = new Schema.Gltf
            {
                Asset = new Schema.Asset { Version = "2.0" },
                Scene = 0,
                Scenes = new[] { new Schema.Scene { Nodes = Enumerable.Range(0, _nodes.Count).ToArray() } },
                Nodes = _nodes.ToArray(),
                Cameras = new[] { camera },
                // glTF allows no empty arrays, so a file with nothing selected has none of these.
                Meshes = OrNull(_meshes),
                Accessors = OrNull(_accessors),
                BufferViews = OrNull(_bufferViews),
                Buffers = _buffer.Length == 0 ? null : new[] { new Schema.Buffer { ByteLength = (int)_buffer.Length } }
            };
            using var stream = new MemoryStream();
            Interface.SaveBinaryModel(model, _buffer.ToArray(), stream);
            return stream.ToArray();
        }

        void AddMesh(IEnumerable<Mesh> meshes)
        {
            var positions = new List<Vector3>();
            var indices = new List<int>();
            foreach (var mesh in meshes)
            {
                var offset = positions.Count;
                positions.AddRange(mesh.Vertices.Select(v => ToGltf(v.X, v.Y, v.Z)));
                foreach (var face in mesh.Faces)
                {
                    indices.AddRange(new[] { face.A + offset, face.B + offset, face.C + offset });
                    // A quad is split along its A-C diagonal.
                    if (face.IsQuad)
                        indices.AddRange(new[] { face.A + offset, face.C + offset, face.D + offset });
                }
            }
            if (indices.Count == 0)
                return;
            var min = positions.Aggregate(Vector3.Min);
            var max = positions.Aggregate(Vector3.Max);
            _accessors.Add(new Schema.Accessor
            {
                BufferView = AddBufferView(positions, Schema.BufferView.TargetEnum.ARRAY_BUFFER),
                ComponentType = Schema.Accessor.ComponentTypeEnum.FLOAT,
                Count = positions.Count,
                Type = Schema.Accessor.TypeEnum.VEC3,
                Min = new[] { min.X, min.Y, min.Z },
                Max = new[] { max.X, max.Y, max.Z }
            });
            _accessors.Add(new Schema.Accessor
            {
                BufferView = AddBufferView(indices, Schema.BufferView.TargetEnum.ELEMENT_ARRAY_BUFFER),
                ComponentType = Schema.Accessor.ComponentTypeEnum.UNSIGNED_INT,
                Count = indices.Count,
                Type = Schema.Accessor.TypeEnum.SCALAR
            });
            var primitive = new Schema.MeshPrimitive
            {
                Attributes = new() { ["POSITION"] = _accessors.Count - 2 },
                Indices = _accessors.Count - 1
            };
            _meshes.Add(new Schema.Mesh { Primitives = new[] { primitive } });
            _nodes.Add(new Schema.Node { Mesh = _meshes.Count - 1 });
        }

        Schema.Camera AddCamera()
        {
            var viewport = _doc.Views.ActiveView.ActiveViewport;
            var location = ToGltf(viewport.CameraLocation.X, viewport.CameraLocation.Y, viewport.CameraLocation.Z);
            var target = ToGltf(viewport.CameraTarget.X, viewport.CameraTarget.Y, viewport.CameraTarget.Z);
            var up = new Vector3((float)viewport.CameraUp.X, (float)viewport.CameraUp.Z, (float)-viewport.CameraUp.Y);
            // The look-at matrix turns the world into the camera's view; its inverse turns the
            // camera, which looks down -Z, to the target.
            var rotation = Quaternion.Conjugate(Quaternion.CreateFromRotationMatrix(Matrix4x4.CreateLookAt(location, target, up)));
            _nodes.Add(new Schema.Node
            {
                Camera = 0,
                Translation = new[] { location.X, location.Y, location.Z },
                Rotation = new[] { rotation.X, rotation.Y, rotation.Z, rotation.W },
                Extras = new CameraMetadata { Target = new double[] { target.X, target.Y, target.Z } }
            });
            // The lens length is that of a 35 mm camera, whose frame is 24 mm high.
            var yfov = 2 * Math.Atan(12 / viewport.Camera35mmLensLength);
            return new Schema.Camera
            {
                Type = Schema.Camera.TypeEnum.perspective,
                Perspective = new Schema.CameraPerspective { Yfov = (float)yfov, Znear = 0.01f }
            };
        }

        int AddBufferView<T>(List<T> items, Schema.BufferView.TargetEnum target) where T : struct
        {
            var bytes = MemoryMarshal.AsBytes(CollectionsMarshal.AsSpan(items));
            _bufferViews.Add(new Schema.BufferView { ByteOffset = (int)_buffer.Length, ByteLength = bytes.Length, Target = target });
            _buffer.Write(bytes);
            return _bufferViews.Count - 1;
        }

        /// <summary>
        /// Metres, and Rhino's Z-up turned to glTF's Y-up.
        /// </summary>
        Vector3 ToGltf(double x, double y, double z) =>
            new((float)(x * _scale), (float)(z * _scale), (float)(-y * _scale));

        static T[] OrNull<T>(List<T> items) => items.Count == 0 ? null : items.ToArray();
    }
}
